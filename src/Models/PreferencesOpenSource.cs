/*
 * Records which UI element opened the preferences window.
 */
namespace Brirelor.Models
{
	public enum PreferencesOpenSource
	{
		ThreeDotMenu,
		RightClickMenu,
		EcoIcon,
		BvcDefaultIcon,
		BvcSuccessIcon,
		BvcQuestionmarkIcon,
		BvcWarningIcon,
		BrirelorIsOnNotification
	}
}
