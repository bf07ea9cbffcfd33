/*
 * Checks, against the back end that BackendFixture runs, that switching a notification family off
 * reaches the message hub as a families-state message, stops that family's notifications from
 * being selected, and survives a reopen of the program on the same folder. The constructor
 * installs a RecordingHub as DataModelFactory.MessageHub and clears the stored installation and
 * session. Each check counts the messages already sent and then asks NextFamilyState for the first
 * family state sent after that count. The second Open on the same folder shows what the first run
 * stored.
 */
using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.Properties;
using Brirelor.Tests.BackEnd;
using DryIoc;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.AppHelper
{
    /// <summary>
    /// The notifications manager from the composition root, on a database in a temp folder, with the
    /// notification configs of the back-end stand-in. (Showing one needs the WebView2 host: Windows only.)
    /// </summary>
    [Collection("Static services")]
    public class NotificationsManagerTests : IClassFixture<BackendFixture>, IDisposable
    {
        /// <summary>
        /// A new folder for each test instance gives every test its own database, and Dispose
        /// deletes the whole folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-notifications-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingHub _hub = new RecordingHub();

        public NotificationsManagerTests(BackendFixture backend)
        {
            Directory.CreateDirectory(_folder);
            // The hub is a static slot, so it is set here and cleared in Dispose.
            DataModelFactory.MessageHub = _hub;
            Settings.Default.BackEndUrl = backend.Url;
            // With an empty installation id, secret and session token, each test starts
            // unregistered, whatever an earlier test left in the shared settings.
            Settings.Default.InstallationId = Settings.Default.InstallationSecret = Settings.Default.SessionToken = string.Empty;
        }

        public void Dispose()
        {
            // Cleared so that later tests do not send into this test's recorder.
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        private IContainer Open() => ProgramContainer.Open(_folder);

        /// <summary>
        /// The state of the family in the latest families message sent after the first sentBefore.
        /// </summary>
        private NotificationsFamiliesStatesMessage.NotificationsFamilyState NextFamilyState(int sentBefore, NotificationsFamilyType family)
        {
            NotificationsFamiliesStatesMessage.NotificationsFamilyState state = null;
            // The lambda assigns state while it tests it, so the value found by the last
            // successful check is the one returned. Skip(sentBefore) ignores messages older than
            // the caller's count, and LastOrDefault takes the newest state of the family among the
            // rest.
            BackendFixture.WaitUntil(() => (state = _hub.Sent<NotificationsFamiliesStatesMessage>().Skip(sentBefore)
                .SelectMany(x => x.NotificationsFamilyStateList).LastOrDefault(x => x.FamilyType == family)) != null);
            return state;
        }

        [Fact]
        public async Task FamilySwitchedOff_IsKeptForTheUser_ShownInPreferences_AndHoldsBackItsNotifications()
        {
            using (var run = Open())
            {
                // The cast gives the concrete manager, on which the test calls SelectNotification
                // and ChangeNotificationsFamilySetting.
                var manager = (NotificationsManager)run.Resolve<INotificationsManager>();
                await BackendFixture.SignInAsync(run.Resolve<IAccountManager>(), "eve@example.com");
                // A count of 0 accepts every families message since the hub was installed,
                // including the ones that sign-in triggers.
                var callSummary = NextFamilyState(0, NotificationsFamilyType.CallSummary);
                Assert.True(callSummary.IsEnabled && callSummary.IsAvailable);
                Assert.NotNull(manager.SelectNotification(NotificationType.CallSummary));

                // Counted before the change, so the next lookup only accepts a message sent in
                // reaction to it.
                var sent = _hub.Sent<NotificationsFamiliesStatesMessage>().Count;
                manager.ChangeNotificationsFamilySetting(NotificationsFamilyType.CallSummary, false);

                callSummary = NextFamilyState(sent, NotificationsFamilyType.CallSummary);
                Assert.False(callSummary.IsEnabled);
                Assert.True(callSummary.IsAvailable);
                // Switching the family off leaves it available but disabled, and only its own
                // notifications stop being selectable; BrirelorIsOn is still returned.
                Assert.Null(manager.SelectNotification(NotificationType.CallSummary));
                Assert.NotNull(manager.SelectNotification(NotificationType.BrirelorIsOn));
            }

            // A second run on the same folder, where the disabled family has to come back from
            // what the first run stored.
            using (var run = Open())
            {
                run.Resolve<INotificationsManager>();
                var sent = _hub.Sent<NotificationsFamiliesStatesMessage>().Count;
                // Settings are not reset between the two runs, so this profile fetch goes out with
                // the session token of the first run, and the families message that follows it is
                // checked.
                await run.Resolve<IAccountManager>().FetchUserProfileInfoAsync();
                Assert.False(NextFamilyState(sent, NotificationsFamilyType.CallSummary).IsEnabled);
                Assert.True(NextFamilyState(sent, NotificationsFamilyType.BrirelorIsOn).IsEnabled);
            }
        }
    }
}
