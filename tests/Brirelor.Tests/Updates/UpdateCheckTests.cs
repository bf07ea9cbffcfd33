using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.Tests.BackEnd;
using Brirelor.UI.Models.UpdateInfo;
using DryIoc;
using Shared.Helpers;
using Shared.Interops;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.Updates
{
    /// <summary>
    /// The update check of the account manager (composition root) against the back-end stand-in, and
    /// the signature check of the package it offers. UpdateManager and AppUpdater, which take a WPF
    /// Dispatcher, run on Windows only.
    /// </summary>
    [Collection("Static services")]
    public class UpdateCheckTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture _backend;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-updates-" + Guid.NewGuid().ToString("N"));

        public UpdateCheckTests(BackendFixture backend)
        {
            _backend = backend;
            Directory.CreateDirectory(_folder);
            Settings.Default.BackEndUrl = backend.Url;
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
            accountManager.UpdateVersionInfoChanged += (sender, e) => offered = e.VersionInfo;

            // The newest release offered to everyone: newer than this build, default strategy.
            await accountManager.CheckForUpdateAsync(false);
            var info = new UpdateInfo(offered, ResultCode.UpdateAvailable);
            Assert.Equal(Strategy.Default, offered.update_strategy.GetStrategy());
            Assert.True(EnvHelper.BrirelorVersion < new Version(info.Version));
            Assert.Equal($"{_backend.Url}/packages/Brirelor-1.1.0-{(Environment.Is64BitOperatingSystem ? "x64" : "x86")}.msi", info.Package);
            using (var http = new HttpClient())
            {
                Assert.Contains("1.1.0", await http.GetStringAsync(info.ReleaseNotes));
            }

            // A check the user asks for also sees the release not yet offered to everyone.
            await accountManager.CheckForUpdateAsync(true);
            Assert.Equal("1.2.0", offered.version);

            // A forced release: the prompt may be put off remind_count times.
            await _backend.PostAsync("/test/releases", """
                {"releases": [{"version": "2.0.0", "is_update": true, "release_channel": "stable", "strategy": "force", "remind_count": 2, "notes": "Required."}]}
                """);
            await accountManager.CheckForUpdateAsync(false);
            Assert.Equal(Strategy.Force, offered.update_strategy.GetStrategy());
            Assert.Equal(2u, offered.update_strategy.remind_count);
            await _backend.PostAsync("/test/releases");
        }

        [Fact]
        public async Task SignatureCheck_RefusesTheStandInsUnsignedPackage()
        {
            var url = _backend.Url + "/packages/Brirelor-1.1.0-x64.msi";
            var path = Path.Combine(_folder, Path.GetFileName(url));
            using (var http = new HttpClient())
            {
                File.WriteAllBytes(path, await http.GetByteArrayAsync(url));
            }

            // The publisher check: a file with no signature has no publisher.
            Assert.False(UpdateHelper.IsSignedByPublisher(path, out var message));
            Assert.NotEmpty(message);

            // The Authenticode check (WinVerifyTrust) runs on Windows only.
            if (OperatingSystem.IsWindows())
            {
                Assert.False(UpdateHelper.CheckForBrirelorSign(path, null, out var criticalResult, out var hr));
                Assert.NotEqual(HRESULT.S_OK, hr);
                Assert.NotEmpty(criticalResult);
            }
        }
    }
}
