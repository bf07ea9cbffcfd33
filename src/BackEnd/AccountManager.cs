namespace Brirelor.BackEnd
{
    using System;
    using System.Buffers.Text;
    using System.Globalization;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;

    using Brirelor.AppHelper;
    using Brirelor.Common.Abstractions;
    using Brirelor.Models;
    using Brirelor.Properties;

    using Newtonsoft.Json;

    using RestSharp;

    using Shared.Helpers;

    /// <summary>
    /// The account of this installation on the back end.
    /// Start: without a secret <see cref="CreateInstallation"/> registers the installation (LoggedOut
    /// until the user signs in); with one, <see cref="FetchUserProfileInfoAsync"/> reads the profile
    /// (LoggedIn). Sign-in: <see cref="RequestLogin"/> opens the server's sign-in page, which returns
    /// the session token through the link scheme (<see cref="HandleLinkAsync"/>). The installation id,
    /// its secret and the session token are kept in the user settings between runs; the profile is
    /// fetched again every <see cref="BrirelorConstants.FetchIntervalMilliSeconds"/> while signed in.
    /// A failed request leads to NoInternetConnection (no reply), LoggedOut (installation or session
    /// refused) or GeneralError (<see cref="MapFailure"/>). StateChanged is raised when the state
    /// changes, and on the first state reported.
    /// </summary>
    public class AccountManager : IAccountManager, IDisposable
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(AccountManager));

        private readonly IBrirelorWebClient _webClient;

        private readonly TimerHelper _profileTimer = new TimerHelper((int)BrirelorConstants.FetchIntervalMilliSeconds);

        private readonly object _stateLock = new object();

        private bool _stateReported;

        public AccountManager(IBrirelorWebClient webClient)
        {
            _webClient = webClient;
            _profileTimer.Elapsed += (sender, e) => _ = FetchUserProfileInfoAsync();
        }

        #region properties

        public AccountManagerState State { get; private set; }

        public bool IsLoggedIn => State == AccountManagerState.LoggedIn;

        public bool HasSecret => !string.IsNullOrEmpty(Settings.Default.InstallationSecret);

        public UserProfileInfo UserProfileInfo { get; private set; }

        /// <summary>
        /// The reply of the last successful update check; null before one.
        /// </summary>
        public VersionInfo UpdateVersionInfo { get; private set; }

        public bool ContactSupportAvailable => IsLoggedIn;

        public bool ReportProblemAvailable => IsLoggedIn;

        #endregion

        #region methods

        /// <summary>
        /// Blocks until the server answers; callers run it on a task.
        /// </summary>
        public void CreateInstallation()
        {
            var response = _webClient.DoRequest<InstallationResponse>(new CreateInstallationRequestInfo(new
            {
                link_scheme = BrirelorSchemeConstants.Scheme,
                install_id = InstallationID.ID,
                version = EnvHelper.BrirelorVersion.ToString(),
                os = "win"
            }));
            if (!Succeeded(response))
            {
                OnRequestFailed(response, true);
                return;
            }

            Settings.Default.InstallationId = response.Data.data.id;
            Settings.Default.InstallationSecret = response.Data.data.secret;
            Settings.Default.SessionToken = string.Empty;
            AppConfigHelper.SettingsDefaultSave(nameof(CreateInstallation));
            _logger.LogInfo("Installation created.");
            SetState(new AccountManagerStateChangedEventArgs(AccountManagerState.LoggedOut, StateChangeReason.Uninitialized, AccountManagerErrorCode.None));
        }

        /// <summary>
        /// Creates the installation first when there is none, then opens the sign-in page of the server.
        /// </summary>
        public void RequestLogin(Action<string> openUrl)
        {
            if (!HasSecret)
            {
                CreateInstallation();
            }
            if (HasSecret)
            {
                openUrl($"{ServerInfoLoader.Instance.BackEndUrl}/signin?installation_id={Uri.EscapeDataString(Settings.Default.InstallationId)}");
            }
        }

        /// <summary>
        /// Takes a link of the program's scheme, &lt;Scheme&gt;://login?token=… or
        /// &lt;Scheme&gt;://refresh?token=…: keeps the token and signs in with it. Other links are ignored.
        /// </summary>
        public Task HandleLinkAsync(string link)
        {
            var token = GetLinkToken(link);
            if (token == null)
            {
                _logger.LogWarning("Link ignored: not a sign-in link.");
                return Task.CompletedTask;
            }

            Settings.Default.SessionToken = token;
            AppConfigHelper.SettingsDefaultSave(nameof(HandleLinkAsync));
            return LoginAsync();
        }

        /// <summary>
        /// Signs in with the session token received last, by reading the profile with it.
        /// </summary>
        public Task LoginAsync()
        {
            return FetchUserProfileInfoAsync();
        }

        public async Task FetchUserProfileInfoAsync()
        {
            if (string.IsNullOrEmpty(Settings.Default.SessionToken))
            {
                SetState(new AccountManagerStateChangedEventArgs(AccountManagerState.LoggedOut, StateChangeReason.LoggedOutMissingAppToken, AccountManagerErrorCode.None));
                return;
            }

            var response = await SendAsync<UserProfileInfo>(new FetchUserProfileInfoRequestInfo());
            if (!Succeeded(response))
            {
                OnRequestFailed(response, true);
                return;
            }

            // Set before the state changes, so that the handlers of LoggedIn read the new profile.
            UserProfileInfo = response.Data.data;
            UserProfileInfoChanged?.Invoke(this, UserProfileInfo);
            if (SetState(new AccountManagerStateChangedEventArgs(AccountManagerState.LoggedIn)))
            {
                await FetchOnboardingInfoAsync();
            }
        }

        public async Task CheckForUpdateAsync(bool latest)
        {
            var response = await SendAsync<VersionInfo>(new CheckForUpdateRequestInfo(latest));
            var succeeded = Succeeded(response);
            if (succeeded)
            {
                UpdateVersionInfo = response.Data.data;
            }
            else
            {
                OnRequestFailed(response, false);
            }

            UpdateVersionInfoChanged?.Invoke(this, new UpdateVersionInfoChangedArgs(succeeded ? UpdateVersionInfo : null, succeeded));
        }

        public async Task AdminListsAsync()
        {
            var response = await SendAsync<HeadsetVCLists>(new AdminListsRequestInfo());
            if (!Succeeded(response))
            {
                OnRequestFailed(response, false);
                return;
            }

            AdminListsChanged?.Invoke(this, response.Data.data);
        }

        /// <summary>
        /// Ends the session on the server (a failure there is only logged), forgets the token and the
        /// profile and reports LoggedOut (LoggedOutManual).
        /// </summary>
        public async Task LogoutAsync()
        {
            await SendAsync<object>(new SignOutRequestInfo());
            ForgetSession(false);
            SetState(new AccountManagerStateChangedEventArgs(AccountManagerState.LoggedOut, StateChangeReason.LoggedOutManual, AccountManagerErrorCode.None));
        }

        /// <summary>
        /// A JSON web token (HS256, signed with the installation secret) naming this installation and
        /// the signed-in user, valid for an hour.
        /// </summary>
        public string GenerateJwt()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { alg = "HS256", typ = "JWT" })));
            var payload = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                sub = UserProfileInfo?.id,
                email = UserProfileInfo?.email,
                iid = Settings.Default.InstallationId,
                iat = now,
                exp = now + 3600
            })));
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Settings.Default.InstallationSecret ?? string.Empty));
            var signature = Base64Url.EncodeToString(hmac.ComputeHash(Encoding.ASCII.GetBytes($"{header}.{payload}")));
            return $"{header}.{payload}.{signature}";
        }

        public void Dispose()
        {
            _profileTimer.Dispose();
        }

        /// <summary>
        /// The token of a login or refresh link of the program's scheme; null for any other link.
        /// </summary>
        internal static string GetLinkToken(string link)
        {
            if (!Uri.TryCreate(link, UriKind.Absolute, out var uri) ||
                !uri.Scheme.Equals(BrirelorSchemeConstants.Scheme, StringComparison.OrdinalIgnoreCase) ||
                !(uri.Host.Equals(BrirelorSchemeConstants.Login, StringComparison.OrdinalIgnoreCase) ||
                  uri.Host.Equals(BrirelorSchemeConstants.Refresh, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            var token = HttpUtility.ParseQueryString(uri.Query)[BrirelorSchemeConstants.Token];
            return string.IsNullOrEmpty(token) ? null : token;
        }

        /// <summary>
        /// No reply (refused, unreachable, timed out) gives NoInternetConnection; a refused installation
        /// or session (HTTP 401) LoggedOut; any other failure GeneralError.
        /// </summary>
        internal static AccountManagerStateChangedEventArgs MapFailure(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                return new AccountManagerStateChangedEventArgs(AccountManagerState.NoInternetConnection);
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new AccountManagerStateChangedEventArgs(AccountManagerState.LoggedOut, StateChangeReason.LoggedOutAuto, AccountManagerErrorCode.None);
            }

            return new AccountManagerStateChangedEventArgs(AccountManagerState.GeneralError);
        }

        private static bool Succeeded<T>(IRestResponse<BrirelorWebClientResponse<T>> response)
        {
            return response.IsSuccessful && response.Data != null && response.Data.data != null;
        }

        private Task<IRestResponse<BrirelorWebClientResponse<T>>> SendAsync<T>(RequestInfo requestInfo)
        {
            return Task.Run(() => _webClient.DoRequest<T>(requestInfo));
        }

        /// <summary>
        /// A refused session or installation is forgotten and always reported (LoggedOut); the other
        /// failures change the state only for the requests that decide it (installation, profile).
        /// </summary>
        private void OnRequestFailed<T>(IRestResponse<BrirelorWebClientResponse<T>> response, bool decidesState)
        {
            var args = MapFailure(response);
            if (args.State == AccountManagerState.LoggedOut)
            {
                ForgetSession(response.Data?.error_code == "invalid_installation");
            }
            if (decidesState || args.State == AccountManagerState.LoggedOut)
            {
                SetState(args);
            }
        }

        private void ForgetSession(bool installationToo)
        {
            Settings.Default.SessionToken = string.Empty;
            if (installationToo)
            {
                Settings.Default.InstallationId = string.Empty;
                Settings.Default.InstallationSecret = string.Empty;
            }
            AppConfigHelper.SettingsDefaultSave(nameof(ForgetSession));
            UserProfileInfo = null;
        }

        private async Task FetchOnboardingInfoAsync()
        {
            var response = await SendAsync<OnboardingInfoResponse>(new OnboardingInfoRequestInfo(CultureInfo.CurrentUICulture.Name));
            var succeeded = Succeeded(response);
            OnboardingInfoReceived?.Invoke(this, new OnboardingInfoEventArgs(succeeded, succeeded ? response.Data.data.content : null));
        }

        /// <summary>
        /// True when the state changed (or was reported for the first time) and StateChanged was raised.
        /// </summary>
        private bool SetState(AccountManagerStateChangedEventArgs args)
        {
            lock (_stateLock)
            {
                if (_stateReported && State == args.State)
                {
                    return false;
                }

                _stateReported = true;
                State = args.State;
            }

            if (args.State == AccountManagerState.LoggedIn)
            {
                _profileTimer.Start();
            }
            else
            {
                _profileTimer.Stop();
            }

            _logger.LogInfo($"Account state: {args.State} ({args.Reason})");
            StateChanged?.Invoke(this, args);
            return true;
        }

        #endregion

        #region events

        public event EventHandler<AccountManagerStateChangedEventArgs> StateChanged;

        public event EventHandler<UserProfileInfo> UserProfileInfoChanged;

        public event EventHandler<UpdateVersionInfoChangedArgs> UpdateVersionInfoChanged;

        public event EventHandler<OnboardingInfoEventArgs> OnboardingInfoReceived;

        public event EventHandler<HeadsetVCLists> AdminListsChanged;

        #endregion
    }
}
