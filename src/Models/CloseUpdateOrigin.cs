/*
 * Records which action closed the update window, such as installing, skipping a version, reminding
 * later or signing out.
 */
namespace Brirelor.Models
{
    public enum CloseUpdateOrigin
    {
        Exit,
        RemindMeLater,
        Install,
        SkipThisVersion,
        NewVersion,
        SignOut,
        UpdateFromApp
    }
}
