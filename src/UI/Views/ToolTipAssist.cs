/*
 * Places tooltips centred horizontally under their target, 14 units below its bottom edge, through
 * a callback that XAML can bind.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Brirelor.UI.Views
{
    public static class ToolTipAssist
    {
        public static CustomPopupPlacementCallback CustomPopupPlacementCallback
        {
            get
            {
                return CustomPopupPlacementCallbackImpl;
            }
        }
        public static CustomPopupPlacement[] CustomPopupPlacementCallbackImpl(Size popupSize, Size targetSize, Point offset)
        {
            // For example, a 100x30 target with a 60-wide popup gives (20,44).
            return new[] {new CustomPopupPlacement(new Point(targetSize.Width / 2 - popupSize.Width / 2, targetSize.Height + 14), PopupPrimaryAxis.Horizontal)};
        }
    }
}
