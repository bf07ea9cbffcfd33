/*
 * Drives the account manager and the web client, both resolved from
 * ServiceContainer.CreateContainer, against the HTTP back end of BackendFixture. The tests cover
 * installation, sign-in through a scheme link, update checks, sign-out, the mapping of failures to
 * states, proxy authentication and link-token parsing. NewProgram points Settings.Default at a
 * back end, clears the stored installation and session, builds a fresh container and records every
 * StateChanged event into _states, which the tests read in order. SignedIn builds on NewProgram to
 * return a manager that already has a session. Settings are process-wide, so each test writes what
 * it needs just before the step that uses it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.Services;
using DryIoc;
using RestSharp;
using Xunit;

namespace Brirelor.Tests.BackEnd
{
    /// <summary>
    /// The account manager and the web client, built by the composition root, against the back-end
    /// stand-in.
    /// </summary>
    [Collection("Static services")]
    public class AccountManagerTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture _backend;
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so this list holds only the
        /// current test's state changes.
        /// </summary>
        private readonly List<AccountManagerStateChangedEventArgs> _states = new List<AccountManagerStateChangedEventArgs>();

        public AccountManagerTests(BackendFixture backend)
        {
            _backend = backend;
        }

        private IContainer NewProgram(string backEndUrl)
        {
            // The settings are written before the container is built, and the handler is attached
            // right after resolving, so the very first state change is recorded.
            Settings.Default.BackEndUrl = backEndUrl;
            Settings.Default.InstallationId = Settings.Default.InstallationSecret = Settings.Default.SessionToken = string.Empty;
            var container = ServiceContainer.CreateContainer();
            container.Resolve<IAccountManager>().StateChanged += (sender, e) => _states.Add(e);
            return container;
        }

        private async Task<IAccountManager> SignedIn(string email)
        {
            var accountManager = NewProgram(_backend.Url).Resolve<IAccountManager>();
            await BackendFixture.SignInAsync(accountManager, email);
            return accountManager;
        }

        [Fact]
        public async Task Installation_ThenSignInThroughTheLink_ThenProfileOfTheFreePlan()
        {
            var accountManager = NewProgram(_backend.Url).Resolve<IAccountManager>();
            UserProfileInfo changed = null;
            OnboardingInfoEventArgs onboarding = null;
            accountManager.UserProfileInfoChanged += (sender, profile) => changed = profile;
            accountManager.OnboardingInfoReceived += (sender, e) => onboarding = e;

            // CreateInstallation must leave a secret behind. RequestLogin then hands the sign-in
            // URL to the callback, which here only captures it.
            accountManager.CreateInstallation();
            Assert.True(accountManager.HasSecret);
            string signInUrl = null;
            accountManager.RequestLogin(url => signInUrl = url);
            Assert.StartsWith(_backend.Url + "/signin?installation_id=", signInUrl);

            // SignInInBrowser stands in for the user's browser step. It returns the link the
            // manager is given next, checked to be a login link of the program's scheme that
            // carries a token.
            var link = await BackendFixture.SignInInBrowser(signInUrl, "ann@example.com");
            Assert.StartsWith(Scheme + "://login?token=", link);
            await accountManager.HandleLinkAsync(link);

            // The sequence must be exactly LoggedOut then LoggedIn; any extra state change fails
            // the test.
            Assert.Equal(new[] { AccountManagerState.LoggedOut, AccountManagerState.LoggedIn }, _states.ConvertAll(e => e.State));
            Assert.True(accountManager.IsLoggedIn);
            // Assert.Same rather than Equal: the event must carry the very object the manager
            // keeps as UserProfileInfo.
            Assert.Same(changed, accountManager.UserProfileInfo);
            Assert.Equal("ann@example.com", changed.email);
            Assert.Equal(0, changed.mode.plan_type);
            Assert.Equal(3600, changed.settings.nc_out.minutes_settings.balance);
            // The onboarding event must report success and show the signed-in user's address.
            Assert.True(onboarding.Success);
            Assert.Contains("ann@example.com", onboarding.Content);
        }

        [Fact]
        public async Task UpdateCheck_RaisesUpdateVersionInfoChanged()
        {
            var accountManager = await SignedIn("bob@example.com");
            UpdateVersionInfoChangedArgs args = null;
            // Attached after sign-in, so only the update check below can set args.
            accountManager.UpdateVersionInfoChanged += (sender, e) => args = e;

            await accountManager.CheckForUpdateAsync(false);

            Assert.True(args.Succeeded);
            Assert.Equal("1.1.0", args.VersionInfo.version);
            Assert.Equal("default", args.VersionInfo.update_strategy.name);
        }

        [Fact]
        public void UnreachableServer_GivesNoInternetConnection_ReportedOnce()
        {
            // FreePort on the loopback address is used so that no server answers, and every
            // request fails to connect.
            var accountManager = NewProgram($"http://127.0.0.1:{BackendFixture.FreePort()}").Resolve<IAccountManager>();

            accountManager.CreateInstallation();
            accountManager.CreateInstallation();

            // CreateInstallation runs twice, yet Assert.Single demands one recorded state, so a
            // repeated NoInternetConnection must not raise StateChanged again.
            Assert.Equal(AccountManagerState.NoInternetConnection, Assert.Single(_states).State);
            // A failed installation request must leave no secret stored.
            Assert.False(accountManager.HasSecret);
        }

        [Fact]
        public async Task SignOut_EndsTheSessionOnTheServer()
        {
            var accountManager = await SignedIn("cid@example.com");
            // The token is saved so it can be put back after logout. Fetching the profile with it
            // afterwards must fail on the server and empty the stored token, which shows the
            // session ended on the server and not only locally.
            var token = Settings.Default.SessionToken;

            await accountManager.LogoutAsync();

            Assert.Equal(AccountManagerState.LoggedOut, accountManager.State);
            // LoggedOutManual marks a sign-out the user asked for, as opposed to the LoggedOutAuto
            // of a refused session below.
            Assert.Equal(StateChangeReason.LoggedOutManual, _states[^1].Reason);
            Assert.Null(accountManager.UserProfileInfo);
            Settings.Default.SessionToken = token;
            await accountManager.FetchUserProfileInfoAsync();
            Assert.Equal(string.Empty, Settings.Default.SessionToken);
        }

        [Fact]
        public async Task Failures_MapToStates()
        {
            var accountManager = await SignedIn("dee@example.com");
            UpdateVersionInfoChangedArgs update = null;
            accountManager.UpdateVersionInfoChanged += (sender, e) => update = e;

            // A server fault: a background request keeps the state, the profile request decides it.
            Settings.Default.BackEndUrl = _backend.Url + "/missing";
            // The update check reports its failure through the UpdateVersionInfoChanged handler
            // attached above, with Succeeded false.
            await accountManager.CheckForUpdateAsync(true);
            Assert.False(update.Succeeded);
            Assert.Equal(AccountManagerState.LoggedIn, accountManager.State);
            await accountManager.FetchUserProfileInfoAsync();
            Assert.Equal(AccountManagerState.GeneralError, accountManager.State);

            // A refused session: signed out, the installation stays.
            Settings.Default.BackEndUrl = _backend.Url;
            // The back end never issued this token, so the profile request is refused.
            Settings.Default.SessionToken = "ended";
            await accountManager.FetchUserProfileInfoAsync();
            // _states[^1] is the last StateChanged raised.
            Assert.Equal(StateChangeReason.LoggedOutAuto, _states[^1].Reason);
            Assert.True(accountManager.HasSecret);

            // A refused installation: forgotten, so the next start creates one.
            Settings.Default.SessionToken = "ended";
            // The secret is wrong as well, and now the same call must leave HasSecret false and
            // the state LoggedOut.
            Settings.Default.InstallationSecret = "wrong";
            await accountManager.FetchUserProfileInfoAsync();
            Assert.Equal(AccountManagerState.LoggedOut, accountManager.State);
            Assert.False(accountManager.HasSecret);
        }

        [Fact]
        public async Task ProxyAuthentication_AsksThePromptOneAtATime_AndRetriesOnlyOnOK()
        {
            var container = NewProgram(_backend.Url);
            container.Resolve<IAccountManager>().CreateInstallation();
            var prompt = new RecordingPrompt();
            var webClient = container.Resolve<IBrirelorWebClient>();
            // The recording prompt replaces the web client's ProxyCredentialsPrompt, so each proxy
            // challenge is answered with Result and counted in Asked.
            webClient.ProxyCredentialsPrompt = prompt;

            prompt.Result = PromptResult.Cancel;
            // After this POST, the back end refuses the next request with 407 Proxy Authentication
            // Required, as the assert below checks.
            await _backend.PostAsync("/test/proxy-challenge");
            var refused = await RequestListInfo(webClient);
            // When the prompt answers Cancel, the request is not retried, and err is the REST
            // response that carries the 407 status.
            Assert.Equal(System.Net.HttpStatusCode.ProxyAuthenticationRequired, Assert.IsAssignableFrom<IRestResponse>(refused.err).StatusCode);

            prompt.Result = PromptResult.OK;
            await _backend.PostAsync("/test/proxy-challenge");
            var retried = await RequestListInfo(webClient);
            Assert.Null(retried.err);
            Assert.Equal(_backend.Url + "/files/headset_vc_lists.json", retried.response.data.url);
            // Two prompts in all: one for the cancelled request and one for the request that was
            // retried.
            Assert.Equal(2, prompt.Asked);

            // Two requests refused at once: one prompt, whose answer serves both.
            await _backend.PostAsync("/test/proxy-challenge");
            await _backend.PostAsync("/test/proxy-challenge");
            var both = await Task.WhenAll(RequestListInfo(webClient), RequestListInfo(webClient));
            Assert.All(both, r => Assert.Null(r.err));
            // Asked rises from 2 to 3, not 4, so the second refused request waited for the prompt
            // already running (slowed by its 500 ms sleep) and reused its answer.
            Assert.Equal(3, prompt.Asked);
        }

        private static string Scheme => BrirelorSchemeConstants.Scheme;

        [Fact]
        public void LinkToken_OnlyFromLoginAndRefreshLinksOfTheScheme()
        {
            // GetLinkToken matches the scheme without regard to case and accepts the hosts login
            // and Refresh, with or without a trailing slash. It URL-decodes the value, so a%20b
            // gives "a b". Another host, another scheme, or a query without token gives null.
            Assert.Equal("a b", AccountManager.GetLinkToken(Scheme + "://login?token=a%20b"));
            Assert.Equal("t", AccountManager.GetLinkToken(Scheme.ToUpperInvariant() + "://Refresh/?token=t"));
            Assert.Null(AccountManager.GetLinkToken(Scheme + "://logout?token=t"));
            Assert.Null(AccountManager.GetLinkToken("https://login?token=t"));
            Assert.Null(AccountManager.GetLinkToken(Scheme + "://login?code=t"));
        }

        /// <summary>
        /// Turns the callback-based DoAsyncRequest into a task: the callback completes the
        /// TaskCompletionSource with the response and error, so tests can await a request or run
        /// several at once with Task.WhenAll.
        /// </summary>
        private static Task<(BrirelorWebClientResponse<HeadsetVCListInfo> response, object err)> RequestListInfo(IBrirelorWebClient webClient)
        {
            var done = new TaskCompletionSource<(BrirelorWebClientResponse<HeadsetVCListInfo>, object)>();
            webClient.DoAsyncRequest<HeadsetVCListInfo>(new FetchHeadsetVCListInfoRequestInfo(), (response, err) => done.SetResult((response, err)));
            return done.Task;
        }

        private class RecordingPrompt : ICredentialsPrompt
        {
            public PromptResult Result;
            public int Asked;

            public PromptResult Prompt(CredentialPromptData data)
            {
                // Counted on entry, before the sleep.
                Asked++;
                // Answers late, as a user does, so that a request refused meanwhile waits.
                System.Threading.Thread.Sleep(500);
                Assert.False(string.IsNullOrEmpty(data.Title));
                // Credentials are filled in for every answer, Cancel included, so whether the
                // client retries depends only on the returned result.
                data.Credentials = new System.Net.NetworkCredential("proxy-user", "proxy-password");
                return Result;
            }
        }
    }
}
