using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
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
            _logger.LogInfo("Brirelor started");

            ServiceContainer.Instance = ServiceContainer.CreateContainer();

            // Opens and migrates the database (throws CriticalException when it cannot).
            ServiceContainer.Instance.Resolve<IKLiteDB>();
            // Settings rows are per user: load them now and after each sign-in or sign-out.
            LoadUserSpecificSettings();
            ServiceContainer.Instance.Resolve<IAccountManager>().StateChanged += AccountManager_StateChanged;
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
            ServiceContainer.Instance.Dispose();
            DataModelFactory.MessageHub.Dispose();
            base.OnExit(e);
        }
    }
}
