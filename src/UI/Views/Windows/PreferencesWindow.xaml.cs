/*
 * Code-behind for the preferences window. It binds to the shared preferences view model and shows
 * the voice section only when an account is logged in. Callers can select a tab or briefly flash
 * one bordered section. HighlightSection maps the open source to a section and fades its
 * background to the BlueTint2 resource color after a short delay. A one-shot timer then fades it
 * back to transparent. Both animation steps start on worker or timer threads, so each is
 * marshalled to the window dispatcher.
 */
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Brirelor.UI.Views.Windows
{
    public partial class PreferencesWindow : Window
    {
        private readonly ILogger _logger = LogWrapper.GetLogger("PreferencesWindow");
        private PreferencesViewModel _viewModel;

        public PreferencesWindow()
        {
            _logger.LogInfo("Preferences window opened.");

            InitializeComponent();
            DataContext = _viewModel = PreferencesViewModel.Instance;
            // Constructed only for the effect it has on this window; no reference to it is kept.
            new CloseOnLoginLogoutBehavior(this);
            // The voice section's visibility is decided once, from the login state when the window
            // is constructed.
            VoiceSettingsSection.Visibility = ServiceContainer.Instance.Resolve<IAccountManager>().IsLoggedIn ? Visibility.Visible : Visibility.Collapsed;
            LanguagesCombo.DataContext = TranslationSourceViewModel.Instance;
        }

        public void SwitchToSection(PreferencesSection section)
        {
            // A section value without an entry makes the indexer throw KeyNotFoundException, which
            // nothing in this method catches.
            new Dictionary<PreferencesSection, TabItem>
            {
                {PreferencesSection.General, GeneralSettingsSection},
                {PreferencesSection.Audio, VoiceSettingsSection},
                {PreferencesSection.Notifications, NotificationsSection }
            }[section].IsSelected = true;
        }

        public void HighlightSection(PreferencesOpenSource openSource)
        {
            try
            {
                // Sources without an entry return with no highlight; the four icon sources all map
                // to the same section.
                if (!new Dictionary<PreferencesOpenSource, Border>()
                      {
                          { PreferencesOpenSource.BvcDefaultIcon, HvcSection },
                          { PreferencesOpenSource.BvcSuccessIcon, HvcSection },
                          { PreferencesOpenSource.BvcQuestionmarkIcon, HvcSection },
                          { PreferencesOpenSource.BvcWarningIcon, HvcSection },
                          { PreferencesOpenSource.BrirelorIsOnNotification, UnrecognizedBvcDevicesSection }
                      }.TryGetValue(openSource, out var section))
                    return;

                // The fade-in starts 100 ms from now and lasts 200 ms. The continuation runs off
                // the UI thread, hence the dispatcher call.
                Task.Delay(100).ContinueWith(t =>
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        var tint = Resources[@"BlueTint2"] as SolidColorBrush;

                        DoAnimation(
                           section,
                           Colors.Transparent,
                           tint.Color,
                           TimeSpan.FromMilliseconds(200));
                    });
                });


                // With AutoReset false, Elapsed fires once, 2600 ms after start. The fade-in ends
                // at 300 ms, so the tint holds for about 2300 ms before the 100 ms fade-out.
                var aTimer = new System.Timers.Timer();
                aTimer.Interval = 2600;
                aTimer.Enabled = true;
                aTimer.AutoReset = false;
                aTimer.Elapsed += (sender, e) => OnTimerEvent(sender, section);
                aTimer.Start();
            }
            catch (Exception e)
            {
                // Failures are reported through the assert helper instead of propagating to the
                // caller.
                ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, e.Message);
            }
        }

        private void DoAnimation(Border section, Color from, Color to, TimeSpan duration)
        {
            try
            {
                // The animation runs on a newly assigned brush rather than on whatever brush the
                // border already had.
                section.Background = new SolidColorBrush(from);
                section.Background.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation
                    {
                        From = from,
                        To = to,
                        Duration = duration
                    });
            }
            catch (Exception e)
            {
                ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, e.Message);
            }
        }
        private void OnTimerEvent(object sender,
            Border section)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                var tint = Resources[@"BlueTint2"] as SolidColorBrush;

                DoAnimation(
                   section,
                   tint.Color,
                   Colors.Transparent,
                   TimeSpan.FromMilliseconds(100));
            });
        }
    }
}
