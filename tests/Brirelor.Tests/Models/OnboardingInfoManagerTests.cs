/*
 * Checks that the onboarding content follows the account state. After a sign-in against the
 * back-end fixture, the content is the server's, and when the back-end does not reply it is the
 * no-internet resource page. The test uses a fresh container as ServiceContainer.Instance and
 * settings cleared of stored credentials.
 */
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.Tests.BackEnd;
using DryIoc;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.Models
{
    /// <summary>
    /// The onboarding content, from the composition root and attached as the program does at start,
    /// against the back-end stand-in.
    /// </summary>
    [Collection("Static services")]
    public class OnboardingInfoManagerTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly IContainer _program = ServiceContainer.CreateContainer();

        public OnboardingInfoManagerTests(BackendFixture backend)
        {
            ServiceContainer.Instance = _program;
            Settings.Default.BackEndUrl = backend.Url;
            // Clearing the stored id, secret and token makes the sign-in start from scratch rather
            // than reuse an earlier test's session.
            Settings.Default.InstallationId = Settings.Default.InstallationSecret = Settings.Default.SessionToken = string.Empty;
        }

        public void Dispose()
        {
            // Dispose leaves an empty container behind rather than the one that was there before.
            ServiceContainer.Instance = new Container();
            _program.Dispose();
        }

        [Fact]
        public async Task Content_IsTheServersAfterSignIn_AndTheNoInternetPageWithoutAReply()
        {
            var onboarding = _program.Resolve<IOnboardingInfoManager>();
            // Attached before the sign-in, so the manager sees the account changes that follow.
            onboarding.AttachHandlers();
            var account = _program.Resolve<IAccountManager>();

            await BackendFixture.SignInAsync(account, "fay@example.com");

            Assert.True(onboarding.IsInfoReceived);
            Assert.Contains("fay@example.com", onboarding.Content);

            // The URL points at a free port with nothing listening, so the profile fetch gets no
            // reply.
            Settings.Default.BackEndUrl = $"http://127.0.0.1:{BackendFixture.FreePort()}";
            await account.FetchUserProfileInfoAsync();

            Assert.Equal(AccountManagerState.NoInternetConnection, account.State);
            Assert.Equal(Resources.OnboardingNoInternetContent, onboarding.Content);
        }
    }
}
