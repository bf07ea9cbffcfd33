using Brirelor.AppHelper;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.TestBrirelor;
using Brirelor.TestBrirelor.ViewModels;
using Brirelor.Tests.Engine;
using DryIoc;
using Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Brirelor.Tests.Diagnose
{
    /// <summary>
    /// The level meter of the Test NC window: the aggregator's peaks of each block of samples.
    /// </summary>
    public class SampleAggregatorTests
    {
        [Fact]
        public void Aggregator_RaisesThePeaksOfEachBlock_WhichGiveTheLevel()
        {
            var aggregator = new SampleAggregator { NotificationCount = 3 };
            var levels = new List<int>();
            aggregator.MaximumCalculated += (sender, e) => levels.Add(TestBrirelorViewModel.ToLevel(e));

            // The louder side counts; each block starts afresh; a full-scale sample is 100; the
            // last, unfinished block raises nothing.
            foreach (var sample in new[] { 0.25f, -0.5f, 0.1f, 0.2f, 0f, 0f, -1f, 0.5f, 0f, 0.9f })
            {
                aggregator.Add(sample);
            }

            Assert.Equal(new[] { 50, 20, 100 }, levels);
        }
    }

    /// <summary>
    /// The diagnose recorder as the diagnose control makes it, on the program's services (the
    /// engine stand-in) with a database and the recordings in a temp folder. The speaker controller
    /// of DataModelFactory is the process's, so these tests share the static-services collection.
    /// </summary>
    [Collection("Static services")]
    public class DiagnoseRecorderTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-diagnose-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _previous = ServiceContainer.Instance;
        private readonly IContainer _program;

        public DiagnoseRecorderTests()
        {
            Directory.CreateDirectory(_folder);
            // The free space is read on the drive of the app's folder, which the program makes at start.
            Directory.CreateDirectory(EnvHelper.BrirelorAppLocalFolder);
            DataModelFactory.MessageHub = new RecordingHub { Deliver = true };
            _program = EngineTestServices.Program(_folder, new RecordingAnalytics(), new RecordingAsserts());
            ServiceContainer.Instance = _program;
        }

        public void Dispose()
        {
            _program.Dispose();
            ServiceContainer.Instance = _previous;
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        private DiagnoseRecorderConfig Config(DiagnoseMode mode) =>
            new DiagnoseRecorderConfig { Folder = Path.Combine(_folder, "Diagnose"), Mode = mode, MinDiskFreeSpaceInGB = -1 };

        [Fact]
        public void SpeakerMode_RecordsASegmentFolderWhileTheStreamIsActive_AndStopsOnceAnIssueIsFlagged()
        {
            var config = Config(DiagnoseMode.Speaker);
            var recorder = new DiagnoseRecorder(config);
            int stopped = 0;
            recorder.DiagnoseRecorderStopped += (sender, e) => stopped++;
            var status = ((BrirelorController)DataModelFactory.BrirelorController(AudioDeviceKind.Speaker)).Status;
            recorder.StartProcessing();

            status.SetStreamActivity(true);
            var segment = Assert.Single(Directory.GetDirectories(config.Folder));
            Assert.Matches(@"^\d{14}Spkr$", Path.GetFileName(segment));

            // A flagged issue waits for the running segment to end.
            recorder.FlagAnIssue();
            Assert.Equal(0, stopped);
            status.SetStreamActivity(false);
            Assert.Equal(1, stopped);

            // "All" is a flag of its own: it records no direction, so a flag stops at once.
            var all = new DiagnoseRecorder(Config(DiagnoseMode.All));
            all.DiagnoseRecorderStopped += (sender, e) => stopped++;
            all.StartProcessing();
            all.FlagAnIssue();
            Assert.Equal(2, stopped);
        }

        [Fact]
        public void CheckDiskAndDirectories_KeepsTheNewestTenFoldersAndZip_AndNeedsMoreThanTheMinimumFree()
        {
            var config = Config(DiagnoseMode.Mic);
            for (int i = 0; i < 12; i++)
            {
                Directory.CreateDirectory(Path.Combine(config.Folder, $"segment{i:00}"));
                Thread.Sleep(15);
            }
            File.WriteAllText(Path.Combine(config.Folder, "1Diagnose.zip"), "");
            Thread.Sleep(15);
            File.WriteAllText(Path.Combine(config.Folder, "2Diagnose.zip"), "");

            Assert.True(new DiagnoseRecorder(config).CheckDiskAndDirectories());
            Assert.Equal(Enumerable.Range(2, 10).Select(i => $"segment{i:00}"),
                Directory.GetDirectories(config.Folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("2Diagnose.zip", Path.GetFileName(Assert.Single(Directory.GetFiles(config.Folder))));

            config.MinDiskFreeSpaceInGB = int.MaxValue;
            Assert.False(new DiagnoseRecorder(config).CheckDisk());
        }
    }
}
