/*
 * Shows a small draggable widget window whose position persists between runs in the application
 * settings. The constructor restores the saved position, or uses a default one when none was
 * saved. After load it moves the window back on screen if it lies on no monitor, and it saves the
 * position on close. A VisibilityStats object records how the widget was opened and closed and how
 * long it stayed open. The minus handler may, once only, ask the user whether to show the widget
 * automatically before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Services;
using static Shared.Interops.SafeNativeMethods;
using Brirelor.UI.ViewModels;
using DryIoc;
using Sentry;

namespace Brirelor.UI.Views.Windows
{
    public partial class BrirelorWidget : Window
    {
        private const uint MONITOR_DEFAULTTONULL = 0;

        public enum OriginOfOpen
        {
            Button,
            Auto,
            Onboarding
        }

        public enum OriginOfClose
        {
            Button,
            Window,
            Auto
        }

        /// <summary>
        /// Made once per widget in the constructor, so OpenTime counts from window creation.
        /// </summary>
        public class VisibilityStats
        {
            private int _openTime;
            public VisibilityStats(OriginOfOpen origin)
            {
                OriginOfOpen = origin;
                _openTime = Environment.TickCount;
            }
            public OriginOfOpen OriginOfOpen { get; private set; }
            public OriginOfClose OriginOfClose { get; set; }
            /// <summary>
            /// Whole seconds since creation; integer division drops the remainder, e.g. 2500 ms
            /// elapsed gives 2.
            /// </summary>
            public uint OpenTime { get => Convert.ToUInt32((Environment.TickCount - _openTime) / 1000);  }
            public int? StreamStartTime { get; set; }
        }

        public VisibilityStats Stats { get; private set; }
        public BrirelorWidget(OriginOfOpen source)
        {
            InitializeComponent();
            new CloseOnLoginLogoutBehavior(this);
            // The speaker toggle is collapsed, taking no layout space, unless the resolved
            // IWidgetInfo reports it as available.
            SpeakerSwitch.Visibility = ServiceContainer.Instance.Resolve<IWidgetInfo>().ShowSpeakerToggleAvailable ? Visibility.Visible : Visibility.Collapsed;

            Stats = new VisibilityStats(source);

            // Double.NaN.Equals(x) is true when x is NaN, unlike x == NaN, which is always false;
            // a NaN top is treated as no saved position.
            if (Double.NaN.Equals(Properties.Settings.Default.WidgetPositionTop))
            {
                FixPosition();
            }
            else
            {
                this.Top = Properties.Settings.Default.WidgetPositionTop;
                this.Left = Properties.Settings.Default.WidgetPositionLeft;
            }

            // Any exception from saving the position is swallowed, so closing never fails on a
            // settings error.
            Closed += (sender, e) =>
            {
                try
                {
                    Properties.Settings.Default.WidgetPositionTop = Top;
                    Properties.Settings.Default.WidgetPositionLeft = Left;
                    AppConfigHelper.SettingsDefaultSave();
                }
                catch (Exception)
                {
                }
            };

            Loaded += BrirelorWidget_Loaded;
        }

        private void BrirelorWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // Checking if widget out of screen
            IntPtr monitor = User32.MonitorFromWindow(new WindowInteropHelper(this).EnsureHandle(), MONITOR_DEFAULTTONULL);

            if (IntPtr.Zero == monitor)
            {
               FixPosition();
            }
        }

        /// <summary>
        /// Places the widget near the right edge of the primary screen, e.g. width 1920 gives Left
        /// 1660, Top 100.
        /// </summary>
        private void FixPosition()
        {
            Left = SystemParameters.PrimaryScreenWidth - 260;
            Top = 100;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                // DragMove throws InvalidOperationException when the left button isn't down, as on
                // a right click; such errors are reported to Sentry instead of propagating.
                this.DragMove();
            }
            catch(Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        private void MinusPressed(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;
            // The flag is cleared and saved before the prompt, so the question is asked only on
            // the first close by this button.
            if (Properties.Settings.Default.ShowWidgetAutomaticallyMessageBox)
            {
                Properties.Settings.Default.ShowWidgetAutomaticallyMessageBox = false;
                AppConfigHelper.SettingsDefaultSave();
                // InvokeAsync queues the prompt to run after this handler, so the widget closes
                // first; closing the dialog any other way leaves the preference unchanged.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var result = MessageBox.ShowYesNo(TranslationSourceViewModel.Instance["ShowWidgetAutomaticallyMessage"]);
                    if (result == MessageBoxResult.Yes)
                    {
                        PreferencesViewModel.Instance.ShowWidgetOnCallStart = true;
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        PreferencesViewModel.Instance.ShowWidgetOnCallStart = false;
                    }
                });
            }
            this.Stats.OriginOfClose = OriginOfClose.Window;
            this.Close();
        }
    }
}
