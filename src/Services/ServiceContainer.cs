using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.CallSummary;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.UI;
using Brirelor.Models.Update;
using Brirelor.UI.ViewModels;
using DryIoc;
using Shared.Helpers;
using System;
using System.IO;
using System.Windows;

namespace Brirelor.Services
{
    /// <summary>
    /// Holds the application's service container, which <see cref="CreateContainer"/> fills.
    /// </summary>
    public static class ServiceContainer
    {
        public static IContainer Instance { get; set; } = new Container();

        /// <summary>
        /// The composition root: registers every service that the program resolves. Registrations are
        /// lazy and touch no WPF type, so tests build the container the way the program does.
        /// </summary>
        public static IContainer CreateContainer()
        {
            var container = new Container();

            // Failed assertions are logged; in an internal mode they also open a window (the helper
            // takes the dispatcher of the WPF application when it is first resolved; tests register
            // their own).
            container.Register<IAssertHelper, AssertHelper>(Reuse.Singleton);

            // Storage and per-user settings: one database file in the app's local folder (its log
            // file is Brirelor-log.db beside it), opened and migrated on first resolve.
            container.RegisterDelegate<IKLiteDB>(r =>
            {
                var liteDB = new LiteDBWrapper(Path.Combine(EnvHelper.BrirelorAppLocalFolder, "Brirelor.db"));
                liteDB.Startup();
                return liteDB;
            }, Reuse.Singleton);
            container.Register<ISettingsStorage, SettingsStorage>(Reuse.Singleton);
            container.Register<ICallSummaryDataStorage, CallSummaryDataStorage>(Reuse.Singleton);
            container.Register<IEchoCancellationInfo, EchoCancellationInfo>(Reuse.Singleton);
            container.Register<IMicVolumeMappingInfo, MicVolumeMappingInfo>(Reuse.Singleton);
            container.Register<IWidgetInfo, WidgetInfo>(Reuse.Singleton);
            container.Register<IModelSelectionSettingsManager, ModelSelectionSettingsManager>(Reuse.Singleton);

            // Page data of the notification and onboarding views.
            container.Register<IBrirelorDataHelper, BrirelorDataHelper>(Reuse.Singleton);

            // Back end: the web client and the account behind it.
            container.Register<IBrirelorWebClient, BrirelorWebClient>(Reuse.Singleton);
            container.Register<IAccountManager, AccountManager>(Reuse.Singleton);
            container.Register<ILoginHelper, LoginHelper>(Reuse.Singleton);
            container.Register<IInternalConfigHelper, InternalConfigHelper>(Reuse.Singleton);

            // Audio devices: the virtual-device driver (a stand-in) and the headset grouping of the
            // device lists. The controllers, one per kind, come from DataModelFactory.BrirelorController.
            container.Register<Core.Internals.IBrirelorFDevice, BrirelorFDevice>(Reuse.Singleton);
            container.Register<IDeviceProfileCollection, DeviceProfileCollection>(Reuse.Singleton);
            // Device statistics reported at each microphone stream start (analytics).
            container.Register<IDeviceCollectionCache, DeviceCollectionCache>(Reuse.Singleton);

            // Headset lists, notifications and onboarding content, kept from the back end.
            container.Register<IHeadsetListManager, HeadsetListManager>(Reuse.Singleton);
            container.Register<INotificationsManager, NotificationsManager>(Reuse.Singleton);
            container.Register<IOnboardingInfoManager, OnboardingInfoManager>(Reuse.Singleton);
            // Web views: the values their pages keep (database), and the notification host (resolve it
            // on the UI thread once the application exists: it takes that dispatcher).
            container.Register<IWebViewStorage, WebViewStorage>(Reuse.Singleton);
            container.Register<IWebViewEnvironment, WebViewEnvironment>(Reuse.Singleton);
            // Analytics: events are cached in the database and sent in batches to <BackEndUrl>/store.
            // Nothing in the program gives the batching and timing values, so they are fixed here
            // (seconds).
            container.RegisterInstance(new AnalyticsConfig
            {
                BatchCount = 100,
                MaxCacheCount = 1000,
                FirstLaunch = 30,
                Interval = 300,
                QuickInterval = 10,
                RetryIntervals = new[] { 60, 300, 900 },
                QuickRetryIntervals = new[] { 10, 30, 60 }
            });
            container.RegisterDelegate<IAnalyticEventsSender>(r => new AnayticEventsSender(ServerInfoLoader.Instance.AnalyticsInfo), Reuse.Singleton);
            container.Register<TrafficEventsManager>(Reuse.Singleton);
            container.Register<IBrirelorAnalytics, AnalyticsManager>(Reuse.Singleton);

            // Updates: the package downloader (packages in <local app folder>\PKG) and the update
            // checks and prompts, both on the UI thread's dispatcher. Nothing in the program gives the
            // downloader's retry count and the window over which a background download starts at
            // random, so they are fixed here.
            container.RegisterDelegate<IAppUpdater>(r => new AppUpdater(3, TimeSpan.FromSeconds(600), Application.Current.Dispatcher), Reuse.Singleton);
            container.RegisterDelegate<IUpdateManager>(r => new UpdateManager(
                Application.Current.Dispatcher,
                r.Resolve<IAccountManager>(),
                r.Resolve<ISettingsStorage>(),
                r.Resolve<IAppUpdater>()), Reuse.Singleton);

            // Tray icon promotion (HKCU\Control Panel\NotifyIconSettings): the main window calls it once
            // its tray icon is added.
            container.Register<IRegistryEditor, RegistryEditor>(Reuse.Singleton);
            container.Register<IRegistryEditorFacade, RegistryEditorFacade>(Reuse.Singleton);

            // The engine (a stand-in) and its stream processor: the model configuration is the Models
            // folder beside the program (no model is downloaded); the energies of the engine's frames
            // go to one accumulator per direction, which every call of that direction follows.
            container.Register<ISPEngine, SPEngine>(Reuse.Singleton);
            container.RegisterDelegate(r => new SDKModelReader(new FileInfo(Path.Combine(AppContext.BaseDirectory, "Models", "models.json")),
                Path.Combine(AppContext.BaseDirectory, "Models"), null), Reuse.Singleton);
            container.Register<MicEnergyAccumulator>(Reuse.Singleton);
            container.Register<SpeakerEnergyAccumulator>(Reuse.Singleton);
            container.Register<StreamProcessor>(Reuse.Singleton);

            // Call monitoring: one monitor per kind over the device list of that kind (the device view
            // models capture the dispatcher of the thread that first resolves them: the UI thread).
            container.RegisterDelegate(r => new MicCallMonior(MicrophoneDevicesViewModel.Instance.AllDevices), Reuse.Singleton);
            container.RegisterDelegate(r => new SpeakerCallMonior(SpeakerDevicesViewModel.Instance.AllDevices), Reuse.Singleton);
            container.Register<CallSessionsWatcher>(Reuse.Singleton);
            return container;
        }
    }
}
