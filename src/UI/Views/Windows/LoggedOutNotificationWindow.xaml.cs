/*
 * Code-behind for a notification window offering two choices: close, or sign in. Both buttons are
 * wired in the constructor. Sign-in reports an analytics event tagged with this window as origin,
 * asks the account manager to start login with Helpers.OpenUrl as the opener, then closes.
 */
using Brirelor.Analytics;
using Brirelor.Models;
using Brirelor.Services;
using Shared.Analytics;
using Shared.Helpers;
using System.Windows;
using DryIoc;
using SystemWindow = System.Windows.Window;

namespace Brirelor.UI.Views.Windows
{
    public partial class LoggedOutNotificationWindow : SystemWindow
    {
        public LoggedOutNotificationWindow()
        {
            InitializeComponent();

            // Shown with Show(), where IsCancel closes nothing.
            CloseButton.Click += (sender, e) => Close();
            SignInButton.Click += (sender, e) =>
            {
                AnalyticsFactory.Instance.Report(AnalyticEventComposer.SigninAttemptEvent(SigninOrigin.LogoutNotificationWindow));
                // The account manager is resolved from the container on each click rather than
                // held in a field.
                ServiceContainer.Instance.Resolve<IAccountManager>().RequestLogin(Helpers.OpenUrl);
                Close();
            };
        }
    }
}
