/*
 * Provides a popup placement callback that centres the popup over its target, on both axes.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Brirelor.UI.Views
{
    public static class CustomPopupPlacementCallbackHelper
    {
        public static readonly CustomPopupPlacementCallback CenterPopupCallback = (popupSize, targetSize, offset) =>
        {
            // For example, a 200x100 target and an 80x40 popup give (60,30), relative to the
            // target's top-left corner.
            var placementPoint = new Point((targetSize.Width - popupSize.Width) / 2, (targetSize.Height - popupSize.Height) / 2);
            return new CustomPopupPlacement[] {new CustomPopupPlacement(placementPoint, PopupPrimaryAxis.None)};
        };
    }
}
