/*
 * Distinguishes user-level from system-level installation, as IAppUpdater's InstallationLevel uses
 * it.
 */
namespace Brirelor.AppHelper
{
    public enum InstallationLevelType
    {
        User,
        System
    }
}
