using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Brirelor.App
{
    /// <summary>
    /// The start of the program: builds the services, starts them and ends them on exit.
    /// </summary>
    public partial class BrirelorApp : Application
    {
        private ILogger _logger;

        public static DiagnoseMode DiagnoseMode { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _logger = LogWrapper.GetLogger(nameof(BrirelorApp));

            // A start with a link of the program's scheme (the browser after sign-in) hands the link
            // to the running instance, if there is one, and ends.
            var link = e.Args.FirstOrDefault(arg => arg.StartsWith(BrirelorSchemeConstants.Scheme + ":", StringComparison.OrdinalIgnoreCase));
            if (ForwardLink(link))
            {
                _logger.LogInfo("Link handed to the running Brirelor");
                Shutdown();
                return;
            }

            _logger.LogInfo("Brirelor started");

            ServiceContainer.Instance = ServiceContainer.CreateContainer();

            // Opens and migrates the database (throws CriticalException when it cannot).
            ServiceContainer.Instance.Resolve<IKLiteDB>();
            // Settings rows are per user: load them now and after each sign-in or sign-out.
            LoadUserSpecificSettings();
            var accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            accountManager.StateChanged += AccountManager_StateChanged;
            // Starts the batch sending of the cached analytics events (needs the database and the
            // account manager).
            ServiceContainer.Instance.Resolve<IBrirelorAnalytics>();
            JoinProxyCredentialsPrompt();
            ReceiveLinks();

            if (link != null)
            {
                accountManager.HandleLinkAsync(link);
            }
            else if (!accountManager.HasSecret)
            {
                new Task(accountManager.CreateInstallation).Start();
            }
            else
            {
                accountManager.FetchUserProfileInfoAsync();
            }
        }

        private void AccountManager_StateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            if (e.State == AccountManagerState.LoggedIn || e.State == AccountManagerState.LoggedOut)
            {
                LoadUserSpecificSettings();
            }
        }

        private static void LoadUserSpecificSettings()
        {
            ServiceContainer.Instance.Resolve<IEchoCancellationInfo>().ReloadUserChoiceStateFromSettings();
            ServiceContainer.Instance.Resolve<IMicVolumeMappingInfo>().LoadUserSpecificSettings();
            ServiceContainer.Instance.Resolve<IModelSelectionSettingsManager>().LoadFromSettingsStorage();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _logger.LogInfo("Brirelor exits");
            // The events cached so far are sent once more; disposing the container then stops the
            // analytics manager before it closes the database.
            if (ServiceContainer.Instance.IsRegistered<IBrirelorAnalytics>())
            {
                ServiceContainer.Instance.Resolve<IBrirelorAnalytics>().SubmitCachedEvents(force: true);
            }
            ServiceContainer.Instance.Dispose();
            DataModelFactory.MessageHub.Dispose();
            base.OnExit(e);
        }
    }
}
