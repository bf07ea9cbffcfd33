/*
 * Header bar code-behind: it exposes two bindable bool flags, passes visibility changes to
 * HeaderViewModel, and keeps the latest-call-summary popup positioned while it is open. A share
 * button switches between plain, hovered and clicked icons, and a one-shot timer reverts it to
 * plain three seconds after a click. A static helper supplies a placement callback that centres
 * the popup's anchor point under its target.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Controls
{
    public partial class HeaderControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered without metadata, so the default value is false and there is no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty OpenWidgetToggleAvailableProperty =
            DependencyProperty.Register("OpenWidgetToggleAvailable", typeof(bool), typeof(HeaderControl));

        public bool OpenWidgetToggleAvailable
        {
            get { return (bool)GetValue(OpenWidgetToggleAvailableProperty); }
            set { SetValue(OpenWidgetToggleAvailableProperty, value); }
        }

        public static readonly DependencyProperty LatestCallSummaryAvailableProperty =
            DependencyProperty.Register("LatestCallSummaryAvailable", typeof(bool), typeof(HeaderControl));

        public bool LatestCallSummaryAvailable
        {
            get { return (bool)GetValue(LatestCallSummaryAvailableProperty); }
            set { SetValue(LatestCallSummaryAvailableProperty, value); }
        }


        /// <summary>
        /// Raised for IsShareBrirelorClicked, a plain auto-property rather than a dependency
        /// property, so bindings learn of its changes only through this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public HeaderControl()
        {
            InitializeComponent();
            // The Opened and Closed handlers pair up, so the LayoutUpdated handler is attached
            // only while the popup is open.
            LatestCallSummaryPopup.Opened += LatestCallSummaryPopup_Opened;
            LatestCallSummaryPopup.Closed += LatestCallSummaryPopup_Closed;
            this.IsVisibleChanged += HeaderControl_IsVisibleChanged;
        }

        /// <summary>
        /// The null-conditional cast skips forwarding when DataContext is not a HeaderViewModel.
        /// </summary>
        private void HeaderControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as HeaderViewModel)?.OnVisibilityChange((bool)e.NewValue);
        }

        private void LatestCallSummaryPopup_Closed(object sender, EventArgs e)
        {
            //Unsubscribe
            LatestCallSummaryPopup.LayoutUpdated -= OnLayoutUpdated;
        }

        private void LatestCallSummaryPopup_Opened(object sender, EventArgs e)
        {
            //Subscribe to PopupRoot.LayoutUpdated
            LatestCallSummaryPopup.LayoutUpdated += OnLayoutUpdated;
        }

        /// <summary>
        /// Moving each offset by 0.01 and back makes the popup recompute its position after every
        /// layout pass while leaving the net offsets unchanged; for example, 0 becomes 0.01 and
        /// then 0 again.
        /// </summary>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            //This fixes Popup position flickering issue
            double horizontal = LatestCallSummaryPopup.HorizontalOffset;
            LatestCallSummaryPopup.HorizontalOffset = horizontal + 0.01;
            LatestCallSummaryPopup.HorizontalOffset = horizontal;

            double vertical = LatestCallSummaryPopup.VerticalOffset;
            LatestCallSummaryPopup.VerticalOffset = vertical + 0.01;
            LatestCallSummaryPopup.VerticalOffset = vertical;
        }

        private void ShareBrirelorButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before anything else, so mouse enter and leave events in the next
            // three seconds keep showing the clicked icon.
            IsShareBrirelorClicked = true;
            OnPropertyChanged(nameof(IsShareBrirelorClicked));
            SetShareBrirelorClickedIcon();

            var viewModel = DataContext as HeaderViewModel;
            // The command runs only when CanExecute(null) allows it, but the icon still switches
            // to the clicked state either way.
            if (viewModel.ShareBrirelorCommand.CanExecute(null))
            {
                viewModel.ShareBrirelorCommand.Execute(null);
            }

            // With AutoReset false, Elapsed fires once, 3000 ms after the click; each click
            // creates its own timer, so rapid clicks each schedule a separate reset.
            var timer = new System.Timers.Timer()
            {
                Interval = 3000,
                Enabled = true,
                AutoReset = false
            };

            timer.Elapsed += OnTimerEvent;
            timer.Start();
        }

        /// <summary>
        /// The hover icon appears only when the button is not in the clicked state.
        /// </summary>
        private void ShareBrirelorButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsShareBrirelorClicked)
            {
                SetShareBrirelorHoveredIcon();
            }
        }

        private void ShareBrirelorButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsShareBrirelorClicked)
            {
                SetShareBrirelorClickedIcon();
            } 
            else
            {
                SetShareBrirelorIcon();
            }
        }

        /// <summary>
        /// Elapsed runs on a timer thread, so the icon change is sent to the dispatcher, while the
        /// flag and PropertyChanged are set from the timer thread itself.
        /// </summary>
        private void OnTimerEvent(object sender, EventArgs e)
        {
            IsShareBrirelorClicked = false;
            OnPropertyChanged(nameof(IsShareBrirelorClicked));
            this.Dispatcher.Invoke(() => SetShareBrirelorIcon());
        }

        /// <summary>
        /// The clicked and hovered icons are Border resources shown 81 wide, with the transform
        /// origin at the bottom-right corner; the plain icon is a Canvas shown 24 wide.
        /// </summary>
        private void SetShareBrirelorClickedIcon()
        {
            ShareBrirelorButton.Content = (Resources["ShareBrirelorClickedIcon"] as Border);
            ShareBrirelorButton.RenderTransformOrigin = new Point(1, 1);
            ShareBrirelorButton.Width = 81;
        }

        private void SetShareBrirelorHoveredIcon()
        {
            ShareBrirelorButton.Content = (Resources["ShareBrirelorHoveredIcon"] as Border);
            ShareBrirelorButton.RenderTransformOrigin = new Point(1, 1);
            ShareBrirelorButton.Width = 81;
        }

        private void SetShareBrirelorIcon()
        {
            ShareBrirelorButton.Content = (Resources["ShareBrirelorIcon"] as Canvas);
            ShareBrirelorButton.Width = 24;
        }

        public bool IsShareBrirelorClicked { get; set; }
    }

    public static class LatestCallSummaryPopupPlacementCallbackHelper
    {
        /// <summary>
        /// A single shared callback that ignores its offset argument and returns one placement with
        /// no primary axis.
        /// </summary>
        public static readonly CustomPopupPlacementCallback PopupCallback;
        static LatestCallSummaryPopupPlacementCallbackHelper()
        {
            PopupCallback = (popupSize, targetSize, offset) =>
            {
                // The target's horizontal centre lands 13/19 of the popup width from the popup's
                // left edge, and the y value puts the popup just below the target; for example, a
                // 100-wide target and a 190-wide popup give x = 50 − 130 = −80.
                var ratio = 13 / 19.0;
                 
                return new[]
                {
                    new CustomPopupPlacement(new Point(targetSize.Width / 2 - ratio * popupSize.Width, targetSize.Height),
                        PopupPrimaryAxis.None)
                };
            };
        }
    }
}
