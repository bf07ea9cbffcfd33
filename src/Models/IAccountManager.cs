using System;
using System.Threading.Tasks;
using Brirelor.BackEnd;

namespace Brirelor.Models
{
    /// <summary>
    /// The signed-in account: its state, profile and the server requests made for it. Results of
    /// the requests arrive through the events.
    /// </summary>
    public interface IAccountManager
    {
        #region properties

        AccountManagerState State { get; }

        bool IsLoggedIn { get; }

        /// <summary>
        /// False until an installation has been created on the server.
        /// </summary>
        bool HasSecret { get; }

        /// <summary>
        /// Null until a profile has been fetched.
        /// </summary>
        UserProfileInfo UserProfileInfo { get; }

        bool ContactSupportAvailable { get; }

        bool ReportProblemAvailable { get; }

        #endregion

        #region methods

        /// <summary>
        /// Opens the sign-in page through openUrl.
        /// </summary>
        void RequestLogin(Action<string> openUrl);

        Task LoginAsync();

        /// <summary>
        /// Signs in with the token of a login or refresh link of the program's scheme; other links
        /// are ignored.
        /// </summary>
        Task HandleLinkAsync(string link);

        /// <summary>
        /// Signs out (the menu's Sign out): StateChanged reports LoggedOut with LoggedOutManual.
        /// </summary>
        Task LogoutAsync();

        void CreateInstallation();

        Task FetchUserProfileInfoAsync();

        /// <summary>
        /// Raises UpdateVersionInfoChanged with the result.
        /// </summary>
        Task CheckForUpdateAsync(bool latest);

        /// <summary>
        /// Raises AdminListsChanged with the lists received.
        /// </summary>
        Task AdminListsAsync();

        string GenerateJwt();

        #endregion

        #region events

        event EventHandler<AccountManagerStateChangedEventArgs> StateChanged;

        event EventHandler<UserProfileInfo> UserProfileInfoChanged;

        event EventHandler<UpdateVersionInfoChangedArgs> UpdateVersionInfoChanged;

        event EventHandler<OnboardingInfoEventArgs> OnboardingInfoReceived;

        event EventHandler<HeadsetVCLists> AdminListsChanged;

        #endregion
    }
}
