/*
 * Groups notifications into families, with the same names as NotificationType except
 * HeadsetDeviceTypeChanged.
 */
namespace Brirelor.Models.Notification
{
    public enum NotificationsFamilyType
    {
        Undefined,
        BrirelorIsOn,
        /// <summary>
        /// BrirelorIsOff is 2 here but 3 in NotificationType, so the two enums must be mapped by
        /// name and not by integer value.
        /// </summary>
        BrirelorIsOff,
        CallSummary,
        FreeMinutesExpired,
        FreeMinutesRenewed,
        MicUsedOutsideBrirelor,
        MicUsedWithoutSpeaker,
        LatestCallSummary
    }
}
