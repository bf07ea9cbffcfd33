/*
 * Code-behind for an indicator control that passes its visibility changes to the PNCViewModel of
 * its controller DataContext and keeps its intro popup placed correctly while open. A shared
 * placement callback puts a popup just below its target, shifted left by a fixed fraction of the
 * popup's width.
 */
using Brirelor.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Brirelor.UI.Views.Controls
{
    /// <summary>
    /// Interaction logic for PncIndicator.xaml
    /// </summary>
    public partial class PncIndicator : UserControl
    {
        public PncIndicator()
        {
            InitializeComponent();

            // The layout handler is attached only while the popup is open, so a closed popup does
            // no work on each layout pass.
            IntroPopup.Opened += IntroPopup_Opened;
            IntroPopup.Closed += IntroPopup_Closed;
            IsVisibleChanged += PncIndicator_IsVisibleChanged;
        }

        private void PncIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type means the change is ignored.
            if (DataContext is BrirelorControllerViewModel vm)
            {
                vm.PNCViewModel.OnVisibilityChange((bool)e.NewValue);
            }
        }

        private void IntroPopup_Closed(object sender, System.EventArgs e)
        {
            IntroPopup.LayoutUpdated -= OnLayoutUpdated;
        }

        private void IntroPopup_Opened(object sender, System.EventArgs e)
        {
            IntroPopup.LayoutUpdated += OnLayoutUpdated;
        }

        private void OnLayoutUpdated(object sender, System.EventArgs e)
        {
            // Nudging and then restoring the offset makes the popup recompute its placement, so it
            // follows the target as layout moves it.
            var offset = IntroPopup.HorizontalOffset;
            IntroPopup.HorizontalOffset = offset + .01;
            IntroPopup.HorizontalOffset = offset;
        }
    }

    public static class CustomPncPopupPlacementCallbackHelper
    {
        public static readonly CustomPopupPlacementCallback PncPopupCallback = (popupSize, targetSize, offset) =>
        {
            // Example: a target 200 wide and a popup 100 wide give x = 100 - 88.24 = 11.76 and y =
            // the target's height.
            double zeroOffsetCenterPercantage = 0.8823529411764706;
            const int popupVerticalOffset = 0;
            return new[]
            {
                new CustomPopupPlacement(new Point(targetSize.Width / 2 - zeroOffsetCenterPercantage * popupSize.Width, targetSize.Height + popupVerticalOffset), PopupPrimaryAxis.None)
            };
        };
    }
}
