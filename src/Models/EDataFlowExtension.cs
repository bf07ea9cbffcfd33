/*
 * Converts between the Core Audio data-flow enum and the app's device kind, mapping capture to
 * Microphone and render to Speaker.
 */
using Shared.Interops;

namespace Brirelor.Models
{
    public static class EDataFlowExtension
    {
        /// <summary>
        /// Any other flow, such as eAll, becomes Unspecifyed.
        /// </summary>
        public static AudioDeviceKind toDeviceKind(this EDataFlow @this)
        {
            switch (@this)
            {
                case EDataFlow.eCapture: return AudioDeviceKind.Microphone;
                case EDataFlow.eRender: return AudioDeviceKind.Speaker;
                default: return AudioDeviceKind.Unspecifyed;
            }
        }
        /// <summary>
        /// Any other kind falls back to eAll, so Unspecifyed converts to eAll and back to
        /// Unspecifyed.
        /// </summary>
        public static EDataFlow toEDataFlow(this AudioDeviceKind @this)
        {
            switch (@this)
            {
                case AudioDeviceKind.Microphone:return EDataFlow.eCapture;
                case AudioDeviceKind.Speaker:   return EDataFlow.eRender;
                default:                        return EDataFlow.eAll;
            }
        }
    }
}
