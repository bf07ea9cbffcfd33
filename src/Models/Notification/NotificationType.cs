/*
 * Lists the kinds of notification the application can show.
 */
namespace Brirelor.Models.Notification
{
	public enum NotificationType
	{
		Undefined,
		BrirelorIsOn,
		/// <summary>
		/// HeadsetDeviceTypeChanged has no member in NotificationsFamilyType, so the later values
		/// differ between the two enums.
		/// </summary>
		HeadsetDeviceTypeChanged,
		BrirelorIsOff,
		CallSummary,
		FreeMinutesExpired,
		FreeMinutesRenewed,
		MicUsedOutsideBrirelor,
		MicUsedWithoutSpeaker,
		LatestCallSummary
	}
}
