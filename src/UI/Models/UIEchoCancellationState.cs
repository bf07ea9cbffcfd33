/*
 * Lists the UI states for echo cancellation: not in use, enabled or disabled.
 */
namespace Brirelor.UI.Models
{
    public enum UIEchoCancellationState
    {
        NoUsage,
        Enabled,
        Disabled
    }
}
