/*
 * Gives view models a shared set of commands for the app's menu actions: opening the About and
 * bug-report windows, showing the how-it-works window, opening web pages, and shutting down. Each
 * command is built on the first read of its property and cached in a backing field, so every
 * binding gets the same instance. The About and bug-report commands keep at most one window per
 * view model: a field holds the open window, and its Closed handler clears the field so that a
 * later run opens a new window instead of focusing the old one.
 */
using MVVMFoundation;
using Brirelor.Analytics;
using Shared.Analytics;
using Shared.Helpers;
using System.Windows;
using System.Windows.Input;
using Brirelor.AppHelper;
using Brirelor.UI.Views;
using Brirelor.UI.Views.Windows;

namespace Brirelor.UI.ViewModels
{
    public class ViewModelBase : BindableBase
    {
        #region Properties

        /// <summary>
        /// Holds the open About window, or null when none is open; AboutCommand reads it to choose
        /// between creating a window and focusing the existing one.
        /// </summary>
        private Window AboutWindow;

        #endregion

        #region Commads

        private RelayCommand _aboutCommand;

        private Window ReportBugWindow;
        private RelayCommand _reportBugCommand;

        private RelayCommand _howItWorksCommand;

        private RelayCommand _chatWithUsCommand;

        private RelayCommand _privacyPolicyCommand;

        private RelayCommand _termOfUseCommand;

        private RelayCommand _quitCommand;

        #endregion

        #region Constructor (Register to all notifications)

        public ViewModelBase()
        {
            // Every derived view model runs this constructor, so each instance is registered with
            // the one Mediator returned by Mediator.Instance.
            Mediator.Register(this);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Static, so all view models reach the same Mediator.
        /// </summary>
        public static Mediator Mediator => Mediator.Instance;
        #endregion

        #region Commands get logic
        public ICommand AboutCommand
        {
            get
            {
                // The ?? with assignment builds the RelayCommand once per view model; later reads
                // return the cached command.
                return _aboutCommand ?? (_aboutCommand = new RelayCommand(param =>
                {
                    if (AboutWindow == null)
                    {
                        AboutWindow = new AboutWindow();
                        // Clearing the field on Closed is what lets the next run create a new
                        // window; without it the command would try to bring an already closed
                        // window to the top.
                        AboutWindow.Closed += (s, e1) =>
                        {
                            AboutWindow = null;
                        };
                        AboutWindow.Show();

						// The About event is reported only when a new window opens, not when an
						// open one is brought forward.
						AnalyticsFactory.Instance.Report(AnalyticEventComposer.AboutEvent());
					}
                    else
                    {
                        AboutWindow.BringWindowToTop();
                    }
                }));
            }
        }

        public ICommand ReportBugCommand
        {
            get
            {
                return _reportBugCommand ?? (_reportBugCommand = new RelayCommand(param =>
                {
                    // Same single-window pattern as AboutCommand, but no analytics event is
                    // reported here.
                    if (ReportBugWindow == null)
                    {
                        ReportBugWindow = new ReportBugWindow();
                        ReportBugWindow.Closed += (s, e) =>
                        {
                            ReportBugWindow = null;
                        };
                        ReportBugWindow.Show();
                    }
                    else
                    {
                        ReportBugWindow.BringWindowToTop();
                    }
                }));
            }
        }

        public ICommand HowItWorksCommand
        {
            get
            {
                return _howItWorksCommand ?? (_howItWorksCommand = new RelayCommand(param =>
                {
                    // Passes true only when the parameter is a string equal to
                    // Helpers.SKIP_FIRST_PAGE; any other value, including null, passes false.
                    Helpers.ShowHowItWorksWindow(param is string s && s == Helpers.SKIP_FIRST_PAGE);
                }));
            }
        }

        public ICommand ChatWithUsCommand
        {
            get
            {
                return _chatWithUsCommand ?? (_chatWithUsCommand = new RelayCommand(param =>
                {
                    AnalyticsFactory.Instance.Report(AnalyticEventComposer.ChatEvent());
                    // The installation ID is added as the user_id query value, so the chat page
                    // receives it.
                    Helpers.OpenUrl("https://www.vendor.example/chat-with-us?user_id=" + InstallationID.ID);
                }));
            }
        }

        public ICommand PrivacyPolicyCommand
        {
            get
            {
                return _privacyPolicyCommand ?? (_privacyPolicyCommand = new RelayCommand(param =>
                {
                    Helpers.OpenUrl("https://www.vendor.example/privacy-policy/");
                }));
            }
        }

        public ICommand TermOfUseCommand
        {
            get
            {
                return _termOfUseCommand ?? (_termOfUseCommand = new RelayCommand(param =>
                {
                    Helpers.OpenUrl("https://www.vendor.example/terms-of-use/");
                }));
            }
        }

        public ICommand QuitCommand
        {
            get
            {
                return _quitCommand ?? (_quitCommand = new RelayCommand(param =>
                {
                    // Shuts down the whole WPF application, not just the window that ran the
                    // command.
                    Application.Current.Shutdown();
                }));
            }
        }
        #endregion
    }
}
