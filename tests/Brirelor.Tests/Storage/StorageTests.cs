/*
 * Tests persistence through the program's own services and through the database classes directly.
 * Each test has its own temp folder. Open builds a container as ProgramContainer does and
 * registers the fake account; disposing the container closes the database, so a second Open reads
 * what the first wrote. The tests that use LiteDBWrapper and DBMigration directly cover moving a
 * line-per-event cache file into the database, converting version-one events, recreating a corrupt
 * file, failing on a locked file and repairing events that no longer map.
 */
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common;
using Brirelor.Models;
using Brirelor.Models.Update;
using DryIoc;
using LiteDB;
using Shared.Analytics.Models;
using Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Brirelor.Tests.Storage
{
    /// <summary>
    /// The database, its migration and the per-user settings, on a database file in a temp folder of
    /// each test. The services come from the program's composition root; only the database file is
    /// pointed at the temp folder (through the file-path constructor the root itself uses) and a
    /// signed-in user is given.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, and xUnit makes a new instance for each test, so no two tests
        /// share a database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-storage-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The same file name ProgramContainer uses, so tests that open LiteDBWrapper directly work
        /// on the file a container would open.
        /// </summary>
        private string DBPath => Path.Combine(_folder, "Brirelor.db");

        /// <summary>
        /// One run of the program: its container, with the database in the temp folder. Disposing
        /// it closes the database.
        /// </summary>
        private IContainer Open(IAccountManager account)
        {
            // A fresh container per call. The database is a singleton in it, so everything
            // resolved from one run shares one open database until the container is disposed.
            var container = ProgramContainer.Open(_folder);
            container.RegisterInstance(account);
            return container;
        }

        [Fact]
        public void SettingsOfEachKind_WrittenInOneRun_AreReadInTheNext_PerUser()
        {
            // DateTime equality ignores Kind, so the Utc kind is asserted separately below. The
            // milliseconds check that the stored time is not truncated.
            var nextShow = new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc);
            var account = new FakeAccountManager(7);
            // The first run must be disposed before the second opens, so the writes are closed
            // into the file.
            using (var run = Open(account))
            {
                var settings = run.Resolve<ISettingsStorage>();
                settings.HeadsetVcState = HeadsetVcState.Off;
                settings.NeverShowUpdatePopup = true;
                settings.UpdateRemindedCount = 3;
                settings.UpdatePopupNextShowTime = nextShow;
                settings.HeadsetVcLocalAllowedDevices = new List<string> { "Headset A", "Headset B" };
            }

            using (var run = Open(account))
            {
                var settings = run.Resolve<ISettingsStorage>();
                Assert.Equal(HeadsetVcState.Off, settings.HeadsetVcState);
                Assert.True(settings.NeverShowUpdatePopup);
                Assert.Equal(3u, settings.UpdateRemindedCount);
                Assert.Equal(nextShow, settings.UpdatePopupNextShowTime);
                Assert.Equal(DateTimeKind.Utc, settings.UpdatePopupNextShowTime.Value.Kind);
                Assert.Equal(new[] { "Headset A", "Headset B" }, settings.HeadsetVcLocalAllowedDevices);

                // Switches to user 8 on the same settings object. The values read are user 8's
                // defaults (Auto, 0, an empty list), so stored values are looked up by the current
                // user id at each read.
                account.UserProfileInfo = new UserProfileInfo { id = 8 };
                Assert.Equal(HeadsetVcState.Auto, settings.HeadsetVcState);
                Assert.Equal(0u, settings.UpdateRemindedCount);
                Assert.Empty(settings.HeadsetVcLocalAllowedDevices);
            }
        }

        [Fact]
        public void UnsetSettings_ReadTheProgramDefaults_AndAClearedDateReadsNull()
        {
            using var run = Open(new FakeAccountManager(7));
            var settings = run.Resolve<ISettingsStorage>();

            // An unset LastAvailableVersion reads as the running program's own version.
            Assert.Equal(EnvHelper.BrirelorVersion.ToString(), settings.LastAvailableVersion);
            Assert.Equal(Strategy.Default, settings.LastAvailableVersionStrategy);
            Assert.Equal(PNCFeatureState.NotSetup, settings.PNCFeatureState);
            Assert.Equal(HeadsetVcState.Auto, settings.HeadsetVcState);
            Assert.Equal(UIModelSelStrategy.Auto, settings.ModelSelStrategy);
            Assert.False(settings.FirstLatestCallSummaryShown);
            Assert.False(settings.NeverShowUpdatePopup);
            Assert.True(settings.EchoCancellationState);
            Assert.Equal(MicVolumeMappingType.OptimalLevel, settings.MicVolumeMappingType);
            Assert.Null(settings.UpdatePopupNextShowTime);

            // Setting a date and then null checks that null is stored as a clear rather than
            // leaving the earlier date in place.
            settings.UpdatePopupNextShowTime = DateTime.UtcNow;
            settings.UpdatePopupNextShowTime = null;
            Assert.Null(settings.UpdatePopupNextShowTime);
        }

        [Fact]
        public void EchoAndMicVolumeChoices_SavedInOneRun_AreLoadedInTheNext()
        {
            var account = new FakeAccountManager(7);
            using (var run = Open(account))
            {
                // Assigning UserChoiceState and SelectedOption is all it takes to save them; no
                // separate save call is made.
                run.Resolve<IEchoCancellationInfo>().UserChoiceState = false;
                var mic = run.Resolve<IMicVolumeMappingInfo>();
                mic.SelectedOption = mic.Options.Single(o => o.Type == MicVolumeMappingType.Manual);
            }

            using (var run = Open(account))
            {
                var echo = run.Resolve<IEchoCancellationInfo>();
                var mic = run.Resolve<IMicVolumeMappingInfo>();
                // In the second run both choices are loaded explicitly, as the program does. The
                // saved false then shows in CurrentState.
                echo.ReloadUserChoiceStateFromSettings();
                mic.LoadUserSpecificSettings();

                Assert.False(echo.CurrentState);
                Assert.Equal(MicVolumeMappingType.Manual, mic.VolumeMappingType);
            }
        }

        [Fact]
        public void StoredProxyMicVolumeMapping_IsReplacedWithOptimalLevel()
        {
            using var run = Open(new FakeAccountManager(7));
            var settings = run.Resolve<ISettingsStorage>();
            // Proxy is written straight into storage. Loading replaces it with OptimalLevel, both
            // in the mic info and back in storage.
            settings.MicVolumeMappingType = MicVolumeMappingType.Proxy;

            var mic = run.Resolve<IMicVolumeMappingInfo>();
            mic.LoadUserSpecificSettings();

            Assert.Equal(MicVolumeMappingType.OptimalLevel, mic.VolumeMappingType);
            Assert.Equal(MicVolumeMappingType.OptimalLevel, settings.MicVolumeMappingType);
        }

        [Fact]
        public void CallSummary_IsKeptOnePerUser()
        {
            using var run = Open(new FakeAccountManager(7));
            var storage = run.Resolve<ICallSummaryDataStorage>();
            // Before any save, a read for the user gives null.
            Assert.Null(storage.GetCallSummaryDataById(7));

            // Two saves for user 7 and one for user 8 leave two documents, so a save replaces the
            // user's earlier summary instead of adding a second one.
            Assert.True(storage.SetCallSummaryData(new CallSummaryData { UserId = 7 }));
            Assert.True(storage.SetCallSummaryData(new CallSummaryData { UserId = 7 }));
            Assert.True(storage.SetCallSummaryData(new CallSummaryData { UserId = 8 }));

            Assert.Equal(7u, storage.GetCallSummaryDataById(7).UserId);
            Assert.Equal(2, run.Resolve<IKLiteDB>().GetCollection<CallSummaryData>().Count());
        }

        [Fact]
        public void AnalyticsCacheFile_IsMovedIntoTheDatabase()
        {
            // A cache file in the test's folder, given to DBMigration by path.
            string cache = Path.Combine(_folder, "iqf847t4v.tmp");
            // One valid event, a blank line, a line that is not JSON and an event with a large
            // field and its own version. Only the two events end up in the database, so blank and
            // unparsable lines are skipped.
            File.WriteAllLines(cache, new[]
            {
                "{\"name\":\"app_start\",\"value1\":5}",
                "",
                "not json",
                "{\"name\":\"mic_model_stats\",\"brirelor_version\":\"2.0.0\",\"value7\":9}",
            });
            using var db = new LiteDBWrapper(DBPath);
            var migration = new DBMigration(db, cache);

            Assert.True(migration.MigrationNeeded());
            migration.Migrate();

            var events = db.GetCollection<AnalyticEvent2>().FindAll().OrderBy(e => e.name).ToList();
            Assert.Equal(new[] { "app_start", "mic_model_stats" }, events.Select(e => e.name));
            // The app_start line had no brirelor_version and is stored with 1.20.4.
            Assert.Equal("1.20.4", events[0].brirelor_version);
            Assert.Equal(5, events[0].value1);
            // The mic_model_stats event reads back as the AnalyticEventLarge subtype with its
            // value7 kept.
            Assert.Equal(9, Assert.IsType<AnalyticEventLarge>(events[1]).value7);
            // After the move the cache file is deleted and the user version is set to
            // DBUserVersion, so MigrationNeeded turns false and migration does not run again.
            Assert.False(File.Exists(cache));
            Assert.Equal(DBMigration.DBUserVersion, db.UserVersion);
            Assert.False(migration.MigrationNeeded());
        }

        [Fact]
        public void LegacyEvents_AreConvertedFromVersionOne_AndTheirCollectionDropped()
        {
            using var db = new LiteDBWrapper(DBPath);
            // Builds a version-one database: user version 1 and one event in the old AnalyticEvent
            // collection, written as a raw BsonDocument. The cache path names a file that does not
            // exist.
            db.UserVersion = 1;
            db.GetCollection("AnalyticEvent").Insert(new BsonDocument
            {
                ["name"] = "call_stats",
                ["value2"] = 4,
                ["label1"] = "zoom",
                ["user_id"] = -2,
                ["brirelor_version"] = "1.30.0",
            });
            var migration = new DBMigration(db, Path.Combine(_folder, "absent.tmp"));

            Assert.True(migration.MigrationNeeded());
            migration.Migrate();

            var converted = Assert.Single(db.GetCollection<AnalyticEvent2>().FindAll());
            // The stored user_id -2 comes back as uint.MaxValue - 1 (4294967294), the same 32 bits
            // read as unsigned.
            Assert.Equal(("call_stats", 4, "zoom", uint.MaxValue - 1, "1.30.0"),
                (converted.name, converted.value2, converted.label1, converted.user_id.Value, converted.brirelor_version));
            // After conversion the old collection is dropped and the user version is 2.
            Assert.False(db.CollectionExists("AnalyticEvent"));
            Assert.Equal(2, db.UserVersion);
        }

        [Fact]
        public void CorruptDatabaseFile_IsRecreated_AndTryRecreateEmptiesALiveOne()
        {
            // A 16384-byte file of one repeated byte is not a LiteDB file. Opening it still
            // succeeds and gives an empty collection, so the wrapper recreates a file it cannot
            // read.
            File.WriteAllBytes(DBPath, Enumerable.Repeat((byte)0x5A, 16384).ToArray());

            using var db = new LiteDBWrapper(DBPath);
            var collection = db.GetCollection<CallSummaryData>();
            Assert.Equal(0, collection.Count());
            collection.Insert(new CallSummaryData { UserId = 1 });

            // TryRecreate on an open database empties it: the row inserted before is gone, and the
            // new file still accepts inserts.
            db.TryRecreate("test");

            Assert.Equal(0, db.GetCollection<CallSummaryData>().Count());
            db.GetCollection<CallSummaryData>().Insert(new CallSummaryData { UserId = 2 });
            Assert.Equal(1, db.GetCollection<CallSummaryData>().Count());
        }

        [Fact]
        public void DatabaseFileHeldByAnotherProgram_FailsToOpen_AndKeepsItsData()
        {
            using (var db = new LiteDBWrapper(DBPath))
            {
                db.GetCollection<CallSummaryData>().Insert(new CallSummaryData { UserId = 1 });
            }

            // FileShare.None holds the file exclusively while the stream is open, so the wrapper's
            // open throws an IOException or a subtype. Once the stream is closed, the file opens
            // with its row intact, so the failed open did not recreate it.
            using (new FileStream(DBPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.ThrowsAny<IOException>(() => new LiteDBWrapper(DBPath));
            }

            using var reopened = new LiteDBWrapper(DBPath);
            Assert.Equal(1, reopened.GetCollection<CallSummaryData>().Count());
        }

        [Fact]
        public void Repair_DeletesOnlyTheEventsThatNoLongerMap()
        {
            using var db = new LiteDBWrapper(DBPath);
            var events = db.GetCollection("AnalyticEvent2");
            events.Insert(new BsonDocument { ["name"] = "good", ["value1"] = 1 });
            // Raw documents bypass the typed mapping. A string in value1 cannot map to the event
            // type, so Repair deletes that document and leaves the good one.
            events.Insert(new BsonDocument { ["name"] = "bad", ["value1"] = "not a number" });

            DBMigration.Repair(db);

            Assert.Equal("good", Assert.Single(db.GetCollection<AnalyticEvent2>().FindAll()).name);
        }
    }
}
