/*
 * Names the sections of the preferences window.
 */
namespace Brirelor.UI.Views.Windows
{
	public enum PreferencesSection
	{
		General,
		Audio,
		Notifications
	}
}
