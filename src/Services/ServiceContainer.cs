using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Core.Internals;
using Brirelor.Models;
using DryIoc;
using Shared.Helpers;
using System.IO;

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

            // Headset lists, notifications and onboarding content, kept from the back end.
            container.Register<IHeadsetListManager, HeadsetListManager>(Reuse.Singleton);
            container.Register<INotificationsManager, NotificationsManager>(Reuse.Singleton);
            container.Register<IOnboardingInfoManager, OnboardingInfoManager>(Reuse.Singleton);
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
            return container;
        }
    }
}
