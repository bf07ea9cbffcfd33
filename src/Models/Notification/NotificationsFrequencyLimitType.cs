/*
 * Sets how often a notification may be shown: no limit or a daily limit.
 */
namespace Brirelor.Models.Notification
{
	public enum NotificationsFrequencyLimitType
	{
		None,
		Daily
	}
}
