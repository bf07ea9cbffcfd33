/*
 * An IAccountManager fixed in the signed-in state whose only data is a settable profile carrying a
 * user id. Tests switch user by assigning UserProfileInfo. Every operation throws
 * NotSupportedException, so a test fails at once if the code under test calls one. The events
 * accept and drop handlers, so no change is ever announced.
 */
using Brirelor.BackEnd;
using Brirelor.Models;
using System;
using System.Threading.Tasks;

namespace Brirelor.Tests.Storage
{
    /// <summary>
    /// An account manager that only says who is signed in; SettingsStorage reads nothing else.
    /// </summary>
    internal class FakeAccountManager : IAccountManager
    {
        public FakeAccountManager(uint userId)
        {
            // Only id is set; every other profile field keeps its default.
            UserProfileInfo = new UserProfileInfo { id = userId };
        }

        /// <summary>
        /// Settable so a test can switch user in the middle of a run. Code under test sees the new
        /// id only when it reads this property again, since UserProfileInfoChanged is never raised.
        /// </summary>
        public UserProfileInfo UserProfileInfo { get; set; }

        public AccountManagerState State => AccountManagerState.LoggedIn;
        public bool IsLoggedIn => true;
        public bool HasSecret => true;
        public bool ContactSupportAvailable => false;
        public bool ReportProblemAvailable => false;

        public void RequestLogin(Action<string> openUrl) => throw new NotSupportedException();
        public Task LoginAsync() => throw new NotSupportedException();
        public void CreateInstallation() => throw new NotSupportedException();
        public Task FetchUserProfileInfoAsync() => throw new NotSupportedException();
        public Task CheckForUpdateAsync(bool latest) => throw new NotSupportedException();
        public Task AdminListsAsync() => throw new NotSupportedException();
        public string GenerateJwt() => throw new NotSupportedException();
        public Task HandleLinkAsync(string link) => throw new NotSupportedException();
        public Task LogoutAsync() => throw new NotSupportedException();

        /// <summary>
        /// Empty accessors: subscribing and unsubscribing do nothing, and no event is ever raised.
        /// </summary>
        public event EventHandler<AccountManagerStateChangedEventArgs> StateChanged { add { } remove { } }
        public event EventHandler<UserProfileInfo> UserProfileInfoChanged { add { } remove { } }
        public event EventHandler<UpdateVersionInfoChangedArgs> UpdateVersionInfoChanged { add { } remove { } }
        public event EventHandler<OnboardingInfoEventArgs> OnboardingInfoReceived { add { } remove { } }
        public event EventHandler<HeadsetVCLists> AdminListsChanged { add { } remove { } }
    }
}
