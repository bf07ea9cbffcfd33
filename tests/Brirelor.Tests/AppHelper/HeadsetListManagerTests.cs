/*
 * Exercises the headset list manager through ProgramContainer.Open on a temp folder. The tests
 * cover downloading the system allow and block lists, fetching the admin lists named by a
 * signed-in user's profile, and the verdict that GetHeadsetVcDeviceType gives for a device name
 * and sample rate when all lists are combined. The constructor points the settings at the back-end
 * fixture and clears the installation, session, checksum and last-update stamp. Refreshes finish
 * off the calling thread, so the tests wait on the manager's in-progress flag or poll with
 * WaitUntil before asserting.
 */
using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.Tests.BackEnd;
using Brirelor.Tests.Storage;
using DryIoc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.AppHelper
{
    /// <summary>
    /// The headset lists manager from the composition root, on a database in a temp folder, against
    /// the back-end stand-in.
    /// </summary>
    [Collection("Static services")]
    public class HeadsetListManagerTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture _backend;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-headsets-" + Guid.NewGuid().ToString("N"));

        public HeadsetListManagerTests(BackendFixture backend)
        {
            _backend = backend;
            Directory.CreateDirectory(_folder);
            Settings.Default.BackEndUrl = backend.Url;
            // Cleared so that a run starts with no installation or session. Tests that reach the
            // back end create an installation or sign in first.
            Settings.Default.InstallationId = Settings.Default.InstallationSecret = Settings.Default.SessionToken = string.Empty;
            // Cleared so that the checksum and stamp a test reads come only from its own
            // refreshes.
            Settings.Default.HeadsetListChecksum = string.Empty;
            Settings.Default.HeadsetListLastUpdated = DateTime.MinValue;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Every Open builds a new container on the same folder, so a later Open sees what an
        /// earlier one stored.
        /// </summary>
        private IContainer Open() => ProgramContainer.Open(_folder);

        /// <summary>
        /// Refreshes the system lists and waits until the refresh has ended.
        /// </summary>
        private static void RefreshSystemLists(IHeadsetListManager manager, bool force)
        {
            manager.RefreshSystemLists(force);
            // The private _systemListsRefreshInProgress flag is read by reflection and polled
            // until it turns false. Renaming that field breaks this helper.
            var inProgress = typeof(HeadsetListManager).GetField("_systemListsRefreshInProgress", BindingFlags.NonPublic | BindingFlags.Instance);
            BackendFixture.WaitUntil(() => !(bool)inProgress.GetValue(manager));
        }

        [Fact]
        public void SystemLists_DownloadedAndStored_NotDownloadedAgainWithAnEqualChecksum()
        {
            using (var run = Open())
            {
                run.Resolve<IAccountManager>().CreateInstallation();
                var manager = run.Resolve<IHeadsetListManager>();
                var changes = 0;
                manager.ListsChanged += (sender, e) => changes++;

                RefreshSystemLists(manager, false);

                // One download raises ListsChanged once and stores a checksum. Names match list
                // entries whatever their case and position, so "Desk USB Headset (2)" is allowed
                // while a conference speaker is blocked.
                Assert.Equal(1, changes);
                Assert.NotEmpty(Settings.Default.HeadsetListChecksum);
                Assert.Equal(HeadsetVcDeviceType.SystemAllowed, manager.GetHeadsetVcDeviceType("Desk USB Headset (2)", 48000));
                Assert.Equal(HeadsetVcDeviceType.SystemBlocked, manager.GetHeadsetVcDeviceType("Conference Speaker", 48000));
            }

            using (var run = Open())
            {
                // This container gets the verdict from the lists the first one stored, before any
                // refresh.
                var manager = run.Resolve<IHeadsetListManager>();
                Assert.Equal(HeadsetVcDeviceType.SystemAllowed, manager.GetHeadsetVcDeviceType("Desk USB Headset (2)", 48000));
                var changes = 0;
                manager.ListsChanged += (sender, e) => changes++;
                var stamped = Settings.Default.HeadsetListLastUpdated;

                // The forced refresh finds the same checksum, so it raises no ListsChanged but
                // still moves the stamp forward.
                RefreshSystemLists(manager, true);

                Assert.Equal(0, changes);
                Assert.True(Settings.Default.HeadsetListLastUpdated > stamped);
            }
        }

        [Fact]
        public async Task AdminLists_FetchedForTheProfileStamp_MatchWhateverTheirCase_AndForTheNextUser()
        {
            using var run = Open();
            var account = run.Resolve<IAccountManager>();
            await BackendFixture.SignInAsync(account, "dana@example.com");
            var manager = run.Resolve<IHeadsetListManager>();
            var changes = 0;
            manager.ListsChanged += (sender, e) => changes++;

            // The team_devices stamp from the signed-in profile is passed to the admin lists
            // fetch.
            manager.RefreshAdminLists(account.UserProfileInfo.settings.nc_out.headset_vc.team_devices.last_updated);

            BackendFixture.WaitUntil(() => changes == 1);
            // The stored entry "desk headset" still matches a name that has it in upper case
            // inside a longer name.
            Assert.Equal(new[] { "desk headset" }, run.Resolve<ISettingsStorage>().HeadsetVcAdminAllowedDevices);
            Assert.Equal(HeadsetVcDeviceType.AdminAllowed, manager.GetHeadsetVcDeviceType("Jabra DESK HEADSET Pro", 48000));
            Assert.Equal(HeadsetVcDeviceType.AdminBlocked, manager.GetHeadsetVcDeviceType("Room Microphone (USB Headset)", 48000));

            // A sign-out empties the lists; the next user's profile, with the same stamp, fetches them.
            await account.LogoutAsync();
            // The second user's fetch uses the same stamp as the first. The wait ends only when
            // the blocked list is back, so the stamp is not treated as already fetched after a
            // sign-out.
            await BackendFixture.SignInAsync(account, "eli@example.com");
            manager.RefreshAdminLists(account.UserProfileInfo.settings.nc_out.headset_vc.team_devices.last_updated);

            BackendFixture.WaitUntil(() => manager.GetHeadsetVcDeviceType("Room Microphone (USB Headset)", 48000) == HeadsetVcDeviceType.AdminBlocked);
        }

        [Fact]
        public void Verdict_FollowsThePrecedenceOfRateAdminSystemAndLocalLists()
        {
            using var run = Open();
            // A fake account with user id 7 is registered before the manager is resolved.
            run.RegisterInstance<IAccountManager>(new FakeAccountManager(7));
            var settings = run.Resolve<ISettingsStorage>();
            settings.HeadsetVcAdminBlockedDevices = new List<string> { "blocked" };
            settings.HeadsetVcAdminAllowedDevices = new List<string> { "team" };
            settings.HeadsetVcAdminManualDevices = new List<string> { "manual" };
            settings.HeadsetVcLocalAllowedDevices = new List<string> { "Manual Mine", "Mine Speakerphone", "Mine" };
            var db = run.Resolve<IKLiteDB>();
            // The system lists live in these two named collections and are written directly here,
            // not downloaded.
            db.GetCollection<HeadsetListType>("HeadsetSystemAllowed").Insert(new HeadsetListType { InterfaceName = "headset" });
            db.GetCollection<HeadsetListType>("HeadsetSystemBlocked").Insert(new HeadsetListType { InterfaceName = "speakerphone" });
            var manager = run.Resolve<IHeadsetListManager>();

            // At 8000 Hz the verdict is SystemBlocked, even though the name matches an
            // admin-allowed entry and a system-allowed entry.
            Assert.Equal(HeadsetVcDeviceType.SystemBlocked, manager.GetHeadsetVcDeviceType("Team Headset", 8000));
            // An admin-blocked entry wins over an admin-allowed one in the same name.
            Assert.Equal(HeadsetVcDeviceType.AdminBlocked, manager.GetHeadsetVcDeviceType("Team Blocked Headset", 16000));
            // An admin-allowed entry wins over the system-blocked "speakerphone".
            Assert.Equal(HeadsetVcDeviceType.AdminAllowed, manager.GetHeadsetVcDeviceType("Team Speakerphone", 16000));
            // An admin manual entry gives Undefined, even though "headset" is system allowed.
            Assert.Equal(HeadsetVcDeviceType.Undefined, manager.GetHeadsetVcDeviceType("Manual Headset", 16000));
            // The exact local entry "Manual Mine" wins over the admin manual entry "manual".
            Assert.Equal(HeadsetVcDeviceType.LocalAllowed, manager.GetHeadsetVcDeviceType("Manual Mine", 16000));
            // A system-blocked entry wins over a system-allowed one. It also wins over a local
            // entry, as "Mine Speakerphone" below shows.
            Assert.Equal(HeadsetVcDeviceType.SystemBlocked, manager.GetHeadsetVcDeviceType("Headset Speakerphone", 16000));
            Assert.Equal(HeadsetVcDeviceType.SystemAllowed, manager.GetHeadsetVcDeviceType("USB Headset", 16000));
            Assert.Equal(HeadsetVcDeviceType.SystemBlocked, manager.GetHeadsetVcDeviceType("Mine Speakerphone", 16000));
            // Local entries match only the exact name: "Mine" is allowed but "Mine (2)" is not.
            Assert.Equal(HeadsetVcDeviceType.LocalAllowed, manager.GetHeadsetVcDeviceType("Mine", 16000));
            Assert.Equal(HeadsetVcDeviceType.Undefined, manager.GetHeadsetVcDeviceType("Mine (2)", 16000));
            // A LocalAllowed verdict counts as compatible; an Undefined one does not.
            Assert.True(manager.IsHeadsetVcCompatible("Mine", 16000));
            Assert.False(manager.IsHeadsetVcCompatible("Manual Headset", 16000));
        }

        [Fact]
        public async Task SystemListsFile_WithANamelessEntry_IsRejectedWhole()
        {
            using var run = Open();
            run.Resolve<IAccountManager>().CreateInstallation();
            var manager = run.Resolve<IHeadsetListManager>();
            RefreshSystemLists(manager, false);
            // This is the checksum of the good lists, which the bad file must leave unchanged.
            var checksum = Settings.Default.HeadsetListChecksum;

            try
            {
                // One allow entry has a null name. The test expects the whole file to be refused,
                // so its valid entries are not stored either.
                await _backend.PostAsync("/test/headset-lists", "{\"allow_list\":[{\"name\":\"Bad Headset\"},{\"name\":null}],\"block_list\":[{\"name\":\"usb\"}]}");
                RefreshSystemLists(manager, true);
            }
            finally
            {
                // The fixture's lists are reset in finally, so other tests that share the fixture
                // see the usual file even if the refresh throws.
                await _backend.PostAsync("/test/headset-lists");
            }

            // The checksum and the stored lists are still the earlier ones: "Desk USB Headset"
            // stays allowed and "Bad Headset" stays unknown.
            Assert.Equal(checksum, Settings.Default.HeadsetListChecksum);
            Assert.Equal(HeadsetVcDeviceType.SystemAllowed, manager.GetHeadsetVcDeviceType("Desk USB Headset", 48000));
            Assert.Equal(HeadsetVcDeviceType.Undefined, manager.GetHeadsetVcDeviceType("Bad Headset", 48000));
        }
    }
}
