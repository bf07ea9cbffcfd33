/*
 * Tests the update check end to end through the composition root and the back-end fixture, the
 * signature checks on the offered package, and two UpdateManager paths that need no dispatcher.
 * The constructor points the shared static Settings.Default at the fixture and clears the stored
 * installation and session values, so each test starts signed out. Manager builds an UpdateManager
 * with GetUninitializedObject and sets by reflection only the fields and view models the tested
 * private methods read. Those private methods are then invoked by reflection. IdleAppUpdater
 * stands in for the real updater and does nothing.
 */
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.Tests.BackEnd;
using Brirelor.Tests.Storage;
using Brirelor.UI.Models.UpdateInfo;
using Brirelor.UI.ViewModels;
using DryIoc;
using Shared.Helpers;
using Shared.Interops;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.Updates
{
    /// <summary>
    /// The update check of the account manager (composition root) against the back-end stand-in, and
    /// the signature check of the package it offers. UpdateManager and AppUpdater take a WPF
    /// Dispatcher and run on Windows only; the update manager's paths that touch no dispatcher (the
    /// reminder state of a new version, the sign-out) run here on a manager built without its
    /// constructor.
    /// </summary>
    [Collection("Static services")]
    public class UpdateCheckTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture _backend;
        /// <summary>
        /// Unique temp folder for each test instance. It holds the downloaded package and serves as
        /// the data folder for ProgramContainer.Open.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-updates-" + Guid.NewGuid().ToString("N"));

        public UpdateCheckTests(BackendFixture backend)
        {
            _backend = backend;
            Directory.CreateDirectory(_folder);
            // Settings.Default is static, so each test rewrites the back-end URL before it runs
            // rather than relying on what an earlier test left.
            Settings.Default.BackEndUrl = backend.Url;
            // The chained assignment sets all three identity values to the same empty string.
            Settings.Default.InstallationId = Settings.Default.InstallationSecret = Settings.Default.SessionToken = string.Empty;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task UpdateCheck_TheOfferedReleaseGivesTheStrategy_ThePackageAndTheReleaseNotes()
        {
            var accountManager = ServiceContainer.CreateContainer().Resolve<IAccountManager>();
            await BackendFixture.SignInAsync(accountManager, "uma@example.com");
            VersionInfo offered = null;
            // Keeps the most recent VersionInfo raised, so each assertion below reads what the
            // check just before it offered.
            accountManager.UpdateVersionInfoChanged += (sender, e) => offered = e.VersionInfo;

            // The newest release offered to everyone: newer than this build, default strategy.
            await accountManager.CheckForUpdateAsync(false);
            // UpdateInfo derives the version, package URL and release-notes URL from the offered
            // VersionInfo.
            var info = new UpdateInfo(offered, ResultCode.UpdateAvailable);
            Assert.Equal(Strategy.Default, offered.update_strategy.GetStrategy());
            Assert.True(EnvHelper.BrirelorVersion < new Version(info.Version));
            // The package name takes its architecture from the OS bitness, for example
            // Brirelor-1.1.0-x64.msi on a 64-bit system.
            Assert.Equal($"{_backend.Url}/packages/Brirelor-1.1.0-{(Environment.Is64BitOperatingSystem ? "x64" : "x86")}.msi", info.Package);
            using (var http = new HttpClient())
            {
                Assert.Contains("1.1.0", await http.GetStringAsync(info.ReleaseNotes));
            }

            // A check the user asks for also sees the release not yet offered to everyone.
            await accountManager.CheckForUpdateAsync(true);
            // The user-requested check replaces the 1.1.0 offer with the newer 1.2.0.
            Assert.Equal("1.2.0", offered.version);

            // A forced release: the prompt may be put off remind_count times.
            await _backend.PostAsync("/test/releases", """
                {"releases": [{"version": "2.0.0", "is_update": true, "release_channel": "stable", "strategy": "force", "remind_count": 2, "notes": "Required."}]}
                """);
            await accountManager.CheckForUpdateAsync(false);
            Assert.Equal(Strategy.Force, offered.update_strategy.GetStrategy());
            Assert.Equal(2u, offered.update_strategy.remind_count);
            // Posts again with no body once the forced release has been checked. The fixture is
            // shared by every test in this class.
            await _backend.PostAsync("/test/releases");
        }

        [Fact]
        public async Task SignatureCheck_RefusesTheStandInsUnsignedPackage()
        {
            var url = _backend.Url + "/packages/Brirelor-1.1.0-x64.msi";
            var path = Path.Combine(_folder, Path.GetFileName(url));
            using (var http = new HttpClient())
            {
                // Writes the fixture's package to disk so both checks read a real file.
                File.WriteAllBytes(path, await http.GetByteArrayAsync(url));
            }

            // The publisher check: a file with no signature has no publisher.
            Assert.False(UpdateHelper.IsSignedByPublisher(path, out var message));
            // A refusal must still explain itself through the out message.
            Assert.NotEmpty(message);

            // The Authenticode check (WinVerifyTrust) runs on Windows only.
            if (OperatingSystem.IsWindows())
            {
                // With null as the second argument, the call must return false with a failing
                // HRESULT and a non-empty message.
                Assert.False(UpdateHelper.CheckForBrirelorSign(path, null, out var criticalResult, out var hr));
                Assert.NotEqual(HRESULT.S_OK, hr);
                Assert.NotEmpty(criticalResult);
            }
        }

        [Fact]
        public void NewForceVersion_AfterADefaultOne_StartsItsRemindersAfresh_ANextForceOneKeepsThem()
        {
            // Opens the program container on the temp folder, so the settings storage resolved
            // below is backed by that folder.
            using var run = ProgramContainer.Open(_folder);
            // Registers the FakeAccountManager before anything is resolved from the container.
            run.RegisterInstance<IAccountManager>(new FakeAccountManager(7));
            var settings = run.Resolve<ISettingsStorage>();
            // The user put off the default release 1.1.0 twice.
            settings.LastAvailableVersion = "1.1.0";
            settings.LastAvailableVersionStrategy = Strategy.Default;
            settings.UpdateRemindedCount = 2;
            settings.UpdatePopupNextShowTime = DateTime.UtcNow.AddHours(1);
            // The manager gets the real settings storage and Force as its current strategy.
            var manager = Manager(settings, Strategy.Force);

            // Moving from default 1.1.0 to forced 2.0.0 resets the reminded count from 2 to 0 in
            // both the settings and the force view model. It also clears the next popup time and
            // stores Force as the last strategy.
            ChangeVersionSpecificSettings(manager, "1.1.0", "2.0.0");
            Assert.Equal(0u, settings.UpdateRemindedCount);
            Assert.Equal(0u, manager.ForceUpdateViewModel.UpdateRemindedCount);
            Assert.Null(settings.UpdatePopupNextShowTime);
            Assert.Equal(Strategy.Force, settings.LastAvailableVersionStrategy);

            settings.UpdateRemindedCount = 1;
            // Moving from forced 2.0.0 to forced 2.1.0 with a count of 1 leaves the count at 1.
            ChangeVersionSpecificSettings(manager, "2.0.0", "2.1.0");
            Assert.Equal(1u, settings.UpdateRemindedCount);
        }

        [Fact]
        public void SignOut_LiftsTheForcedBlock_WithTheEvent()
        {
            // Null settings are passed because the sign-out path is expected not to read them.
            var manager = Manager(null, Strategy.Force);
            // Puts the manager straight into the forced-block state, since no update check runs
            // here.
            typeof(UpdateManager).GetField("_isAppForcelyDisabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, true);
            ForceDisableAppArgs raised = null;
            manager.ForceDisableApp += (sender, e) => raised = e;

            // Calls the private account-state handler as the account manager's event would, with a
            // null sender and the LoggedOut state.
            typeof(UpdateManager).GetMethod("HandleAccountStateChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(manager, new object[] { null, new AccountManagerStateChangedEventArgs(AccountManagerState.LoggedOut) });

            Assert.NotNull(raised);
            // The event must carry IsDisabled false, which lifts the block.
            Assert.False(raised.IsDisabled);
        }

        /// <summary>
        /// An update manager whose constructor, which takes the WPF dispatcher, did not run: it has
        /// only what the dispatcher-free paths read.
        /// </summary>
        private static UpdateManager Manager(ISettingsStorage settings, Strategy strategy)
        {
            // GetUninitializedObject runs no constructor and no field initializer, so every field
            // stays at its default until it is set below.
            var manager = (UpdateManager)RuntimeHelpers.GetUninitializedObject(typeof(UpdateManager));
            // The names must match the private fields exactly. GetField returns null for a name it
            // cannot find, and the SetValue call below then throws.
            var fields = new (string, object)[]
            {
                ("_logger", LogWrapper.GetLogger("UpdateManager")), ("_settingsStorage", settings), ("_strategy", strategy),
                ("_appUpdater", new IdleAppUpdater()), ("_globalCancellationTokenSource", new CancellationTokenSource()),
            };
            foreach (var (name, value) in fields)
            {
                typeof(UpdateManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, value);
            }
            // Each view model is built with the strategy its property name implies.
            typeof(UpdateManager).GetProperty(nameof(UpdateManager.DefaultUpdateViewModel)).SetValue(manager, new DefaultUpdateViewModel(Strategy.Default));
            typeof(UpdateManager).GetProperty(nameof(UpdateManager.ForceUpdateViewModel)).SetValue(manager, new ForceUpdateViewModel(Strategy.Force));
            return manager;
        }

        private static void ChangeVersionSpecificSettings(UpdateManager manager, string lastAvailableVersion, string latestVersion)
        {
            // Parses both strings as Version before invoking the private method, so "1.1.0"
            // becomes Version 1.1.0.
            typeof(UpdateManager).GetMethod("ChangeVersionSpecificSettings", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(manager, new object[] { new Version(lastAvailableVersion), new Version(latestVersion) });
        }

        /// <summary>
        /// An updater that stays idle: its event keeps no handlers, its download and update calls
        /// do nothing, and PrepareUpdate returns false.
        /// </summary>
        private class IdleAppUpdater : IAppUpdater
        {
            public event EventHandler<AppUpdaterArgs> DownloadFinished { add { } remove { } }
            public UpdaterState State => UpdaterState.Idle;
            public InstallationLevelType InstallationLevel { get; set; }
            public void StartDownload(string pkgUrl, bool manual) { }
            public void CancelDownload() { }
            public bool PrepareUpdate() => false;
            public void Update() { }
            public void Dispose() { }
        }
    }
}
