/*
 * Records which menu, the three-dot menu or the right-click menu, a click came from.
 */
namespace Brirelor.Models
{
    public enum MenuItemClickSource
    {
        ThreeDotMenu,
        RightClickMenu
    }
}
