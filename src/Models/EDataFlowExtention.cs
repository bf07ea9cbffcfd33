/*
 * Maps between the interop data-flow enum and the app's audio device kind in both directions; the
 * two mappings round-trip for speaker and microphone only.
 */
using Shared.Interops;

namespace Brirelor.Models
{
    public static class EDataFlowExtention
    {
        /// <summary>
        /// Render maps to Speaker and capture to Microphone; eAll, or any other value, falls
        /// through to Unspecifyed.
        /// </summary>
        public static AudioDeviceKind toDeviceKind(this EDataFlow @this)
        {
            switch (@this)
            {
                case EDataFlow.eRender:
                    return AudioDeviceKind.Speaker;
                case EDataFlow.eCapture:
                    return AudioDeviceKind.Microphone;
            }
            return AudioDeviceKind.Unspecifyed;
        }

        public static EDataFlow toEDataFlow(this AudioDeviceKind @this)
        {
            switch (@this)
            {
                case AudioDeviceKind.Microphone:
                    return EDataFlow.eCapture;
                case AudioDeviceKind.Speaker:
                    return EDataFlow.eRender;
                case AudioDeviceKind.Unspecifyed:
                    // Fall back to more general eAll
                    return EDataFlow.eAll;
            }

            // Reached only by values outside the three named kinds, such as an out-of-range cast
            // integer.
            return EDataFlow.eAll;
        }

    }
}
