/*
 * Lists the triggers that internal device handling reacts to: composite reset, plug and unplug
 * events, and audio endpoint states such as active, disabled, not present or unplugged. The enum
 * has no access modifier, so it is internal to its assembly.
 */
namespace Brirelor.Core.Internals
{
    enum KFDeviceTrigger
    {
        /// <summary>
        /// Members number from 0, so ResetComposit is 0 and AudioUnplugged is 6;
        /// default(KFDeviceTrigger) is ResetComposit.
        /// </summary>
        ResetComposit,
        CompositePlugged,
        CompositeUnPlugged,
        AudioActive,
        AudioDisabled,
        AudioNotpresent,
        AudioUnplugged
    }
}
