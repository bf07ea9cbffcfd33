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
