using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.CallSummary;
using Brirelor.Common.Abstractions;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Services;
using Brirelor.UI;
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Windows;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        private readonly List<BrirelorController> _controllers = new List<BrirelorController>();
        private IHeadsetListManager _headsetListManager;
        private IOnboardingInfoManager _onboardingInfoManager;
        private INotificationsManager _notificationsManager;
        private IWebViewEnvironment _webViewEnvironment;
        private IUpdateManager _updateManager;
        private PreferencesViewModel _preferencesViewModel;
        private StreamProcessor _streamProcessor;
        private CallSessionsWatcher _callSessionsWatcher;
        private bool _relaunch;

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
            // A second start without a link ends; the running instance keeps going.
            if (!TakeInstance())
            {
                _logger.LogInfo("Brirelor is running already");
                Shutdown();
                return;
            }

            DiagnoseMode = ReadDiagnoseMode(e.Args);
            _logger.LogInfo($"Brirelor started (diagnose mode: {DiagnoseMode})");

            ServiceContainer.Instance = ServiceContainer.CreateContainer();

            // Opens and migrates the database (throws when it cannot).
            ServiceContainer.Instance.Resolve<IKLiteDB>();
            StartPlatform();
            // Settings rows are per user: load them now and after each sign-in or sign-out.
            LoadUserSpecificSettings();
            var accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            accountManager.StateChanged += AccountManager_StateChanged;
            // Headset lists: the system lists now (within their refresh interval nothing is fetched)
            // and both kinds after each profile fetch (at sign-in and every 6 hours).
            _headsetListManager = ServiceContainer.Instance.Resolve<IHeadsetListManager>();
            accountManager.UserProfileInfoChanged += AccountManager_UserProfileInfoChanged;
            if (accountManager.HasSecret)
            {
                _headsetListManager.RefreshSystemLists();
            }
            // Before the first sign-in, which fetches the onboarding content and the notification configs.
            _onboardingInfoManager = ServiceContainer.Instance.Resolve<IOnboardingInfoManager>();
            _onboardingInfoManager.AttachHandlers();
            _notificationsManager = ServiceContainer.Instance.Resolve<INotificationsManager>();
            // The notification host: the hidden warm-up window starts the WebView2 runtime.
            _webViewEnvironment = ServiceContainer.Instance.Resolve<IWebViewEnvironment>();
            _webViewEnvironment.InitAsync();
            // Starts the batch sending of the cached analytics events (needs the database and the
            // account manager).
            ServiceContainer.Instance.Resolve<IBrirelorAnalytics>();
            // Update checks: each profile fetch gives the update settings and starts a check, whose
            // answer the handlers take.
            _updateManager = ServiceContainer.Instance.Resolve<IUpdateManager>();
            _updateManager.AttachHandlers();
            JoinProxyCredentialsPrompt();
            ReceiveLinks();
            ReceiveTestNCRequests();
            StartAudioDevices();
            StartStreamAndCalls();
            // Preferences follows the notification families, the devices and the settings from now
            // on, whether or not its window is open (needs the device lists attached).
            _preferencesViewModel = PreferencesViewModel.Instance;
            _preferencesViewModel.AttachHandlers();

            // Before the account requests below, so that the window sees their first state.
            MainWindow = new MainWindow();
            MainWindow.Show();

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

        /// <summary>
        /// The diagnose recording switch: "--diagnose=mic", "--diagnose=speaker" or
        /// "--diagnose=mic,speaker"; without it, None.
        /// </summary>
        private static DiagnoseMode ReadDiagnoseMode(string[] args)
        {
            const string diagnoseSwitch = "--diagnose=";
            var value = args.FirstOrDefault(arg => arg.StartsWith(diagnoseSwitch, StringComparison.OrdinalIgnoreCase))?.Substring(diagnoseSwitch.Length);
            return Enum.TryParse(value, true, out DiagnoseMode mode) ? mode : DiagnoseMode.None;
        }

        /// <summary>
        /// Ends the program and starts it again once the database is closed (the menu's Relaunch).
        /// </summary>
        public void Relaunch()
        {
            _relaunch = true;
            Shutdown();
        }

        /// <summary>
        /// One device controller per kind, started on this (the UI) thread, which receives the
        /// changes of the devices and their sessions; their lists are grouped into headsets.
        /// </summary>
        private void StartAudioDevices()
        {
            var deviceProfiles = ServiceContainer.Instance.Resolve<IDeviceProfileCollection>();
            var deviceCollectionCache = ServiceContainer.Instance.Resolve<IDeviceCollectionCache>();
            // The device lists follow the controllers from their first working device on.
            MicrophoneDevicesViewModel.Instance.AttachHandlers();
            SpeakerDevicesViewModel.Instance.AttachHandlers();
            foreach (var kind in new[] { AudioDeviceKind.Microphone, AudioDeviceKind.Speaker })
            {
                var controller = (BrirelorController)DataModelFactory.BrirelorController(kind);
                controller.Start(Dispatcher);
                deviceProfiles.RegisterDeviceCollection(controller.AllDevices);
                deviceCollectionCache.Init(kind, controller.AllDevices);
                _controllers.Add(controller);
            }
        }

        /// <summary>
        /// The stream processor follows the controllers' streams; the call monitors follow the
        /// sessions that the device lists (attached before the controllers start) raise.
        /// </summary>
        private void StartStreamAndCalls()
        {
            _streamProcessor = ServiceContainer.Instance.Resolve<StreamProcessor>();
            _streamProcessor.Start();
            _callSessionsWatcher = ServiceContainer.Instance.Resolve<CallSessionsWatcher>();
            _callSessionsWatcher.Attach(MicrophoneDevicesViewModel.Instance, SpeakerDevicesViewModel.Instance);
        }

        private void AccountManager_StateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            if (e.State == AccountManagerState.LoggedIn || e.State == AccountManagerState.LoggedOut)
            {
                LoadUserSpecificSettings();
            }
            // Signed out by the program (the server refused the session): the user is told, and
            // may sign in again from there.
            if (e.State == AccountManagerState.LoggedOut && e.Reason == StateChangeReason.LoggedOutAuto)
            {
                Dispatcher.InvokeAsync(() => new LoggedOutNotificationWindow().Show());
            }
        }

        private void AccountManager_UserProfileInfoChanged(object sender, UserProfileInfo profile)
        {
            _headsetListManager.RefreshAdminLists(profile?.settings?.nc_out?.headset_vc?.team_devices?.last_updated);
            _headsetListManager.RefreshSystemLists();
            _updateManager.OnUserProfileUpdateSettingsChanged(profile?.settings?.update);
            ServiceContainer.Instance.Resolve<IModelSelectionSettingsManager>().IsHeadsetVcDisabled = profile?.settings?.nc_out?.headset_vc?.available != true;
            ServiceContainer.Instance.Resolve<IWidgetInfo>().FeatureAvailable = profile?.settings?.widget?.available == true;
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
            _appSignalMonitor?.Dispose();
            _linkReceiver?.Dispose();
            // The calls end (their summaries are stored) before the streams and the devices.
            _callSessionsWatcher?.Dispose();
            _streamProcessor?.Dispose();
            // The device lists leave the controllers before these end.
            MicrophoneDevicesViewModel.Instance.DeAttachHandlers();
            SpeakerDevicesViewModel.Instance.DeAttachHandlers();
            _controllers.ForEach(controller => controller.Dispose());
            _onboardingInfoManager?.DeAttachHandlers();
            _notificationsManager?.DetachHandlers();
            _webViewEnvironment?.ShutDown();
            _updateManager?.DetachHandlers();
            _preferencesViewModel?.DeAttachHandlers();
            // The events cached so far are sent once more; disposing the container then stops the
            // analytics manager before it closes the database.
            if (ServiceContainer.Instance.IsRegistered<IBrirelorAnalytics>())
            {
                ServiceContainer.Instance.Resolve<IBrirelorAnalytics>().SubmitCachedEvents(force: true);
            }
            ServiceContainer.Instance.Dispose();
            DataModelFactory.MessageHub.Dispose();
            // Let go before a relaunch starts the new instance.
            _instanceMutex?.ReleaseMutex();
            _instanceMutex?.Dispose();
            if (_relaunch)
            {
                Process.Start(Environment.ProcessPath);
            }
            base.OnExit(e);
        }
    }
}
