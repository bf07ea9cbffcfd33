/*
 * Checks that the outbound noise-cancelling model follows the strategy, the sample rate and the
 * incident triggers, and that the model reader filters its configuration. Each test gets a fresh
 * container from EngineTestServices over its own temp folder, installed as
 * ServiceContainer.Instance, with a delivering RecordingHub as DataModelFactory.MessageHub.
 * Dispose restores the previous container, clears the hub and deletes the folder. These are
 * process-wide statics, so the class sits in the "Static services" collection, and xUnit does not
 * run it in parallel with other classes that swap them. The assertions read the last message of
 * each type that the hub received.
 */
using Brirelor.AppHelper;
using ModelSelStrategy = Brirelor.Common.ModelSelStrategy;
using ModelState = Brirelor.Common.ModelState;
using UIModelSelStrategy = Brirelor.Common.UIModelSelStrategy;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using Shared.Interops;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Brirelor.Tests.Engine
{
    /// <summary>
    /// The engine's model configuration, the outbound model state machine and the stream processor
    /// with its model selector, as the program joins them (the shipped model configuration, the
    /// engine stand-in, a hub that delivers).
    /// </summary>
    [Collection("Static services")]
    public class ModelSelectionTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, database and
        /// model files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-engine-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingHub _hub = new RecordingHub { Deliver = true };
        /// <summary>
        /// Captured before the constructor replaces it, so that Dispose can put it back.
        /// </summary>
        private readonly IContainer _previous = ServiceContainer.Instance;
        private readonly IContainer _program;

        public ModelSelectionTests()
        {
            Directory.CreateDirectory(_folder);
            // The tests read the services' messages from this hub through its Last method.
            DataModelFactory.MessageHub = _hub;
            _program = EngineTestServices.Program(_folder, new RecordingAnalytics(), new RecordingAsserts());
            ServiceContainer.Instance = _program;
        }

        public void Dispose()
        {
            // Disposing the container first releases its singletons, including the database over
            // the folder's file, before the folder is deleted.
            _program.Dispose();
            ServiceContainer.Instance = _previous;
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void MicrophoneStream_RunsTheModelOfTheStrategy_AndFollowsItsMessagesAndTheNcSwitch()
        {
            // Resolved from the program container, so it shares the singletons (settings manager,
            // database) that later lines resolve.
            var processor = _program.Resolve<StreamProcessor>();

            // The default strategy is headset VC with best NC; this microphone is on no headset list.
            processor.StreamStarted(AudioDeviceKind.Microphone, new TestMicrophone(48000));
            // 48000 Hz under the default strategy gives fullband. Because the microphone is on no
            // headset list, nc_headset (see 331) is not chosen.
            Assert.Equal("nc_fullband", processor.ModelSelector.OutboundSession.SDKModelName);
            Assert.Equal("nc_fullband", _hub.Last<MicModelNameChangedEventArgs>().ModelName);
            Assert.True(_hub.Last<StreamInfoEventArgs>().IsStarted);

            // Changing the UI strategy switches the running session's model without restarting the
            // stream; LowPower gives nc_eco.
            _program.Resolve<IModelSelectionSettingsManager>().UIModelSelStrategy = UIModelSelStrategy.LowPower;
            Assert.Equal("nc_eco", _hub.Last<MicModelNameChangedEventArgs>().ModelName);

            processor.SetNcState(AudioDeviceKind.Microphone, true);
            // The state is a flag set: turning NC on with eco running reports ActiveStream
            // together with EcoMode.
            Assert.Equal(ModelState.ActiveStream | ModelState.EcoMode, _hub.Last<ModelStateChangedMessage>().ModelState);

            processor.StreamStopped(AudioDeviceKind.Microphone);
            Assert.False(_hub.Last<StreamInfoEventArgs>().IsStarted);
            // Stopping ends the outbound session and stores exactly one StreamStats record. It
            // holds the last model (nc_eco, not the first nc_fullband) and the device's 48000 Hz.
            Assert.Null(processor.ModelSelector.OutboundSession);
            var stats = Assert.Single(_program.Resolve<IKLiteDB>().GetCollection<StreamStats>().FindAll());
            Assert.Equal((AudioDeviceKind.Microphone, "nc_eco", 48000u, true), (stats.Kind, stats.SdkModelName, stats.SamplesPerSec, stats.InnerReady));
        }

        [Fact]
        public void MicrophoneStream_ANewSampleRate_RunsTheModelOfItsBand()
        {
            var processor = _program.Resolve<StreamProcessor>();
            processor.StreamStarted(AudioDeviceKind.Microphone, new TestMicrophone(48000));
            Assert.Equal("nc_fullband", processor.ModelSelector.OutboundSession.SDKModelName);

            // The rate is passed as text; 16000 Hz falls in the wideband band.
            processor.ModelSelector.SetSampleRate("16000");
            Assert.Equal("nc_wideband", processor.ModelSelector.OutboundSession.SDKModelName);
            Assert.Equal("nc_wideband", _hub.Last<MicModelNameChangedEventArgs>().ModelName);
        }

        [Fact]
        public void StateMachine_StartsWhereTheStrategySays_StepsDownOnIncidents_AndRecovers()
        {
            var reader = _program.Resolve<SDKModelReader>();
            // Builds a machine and returns the name of its initial state; LastPerformance defaults
            // to 100.
            string Start(ModelSelStrategy strategy, uint samplesPerSec, uint? lastPerformance = 100) =>
                SDKStateMachine.CreateSDKStateMachine(reader, new ModelSelectionConfig(30, 300, strategy) { LastPerformance = lastPerformance }, samplesPerSec, true).Machine.State.ToString();
            Assert.Equal("nc_fullband", Start(ModelSelStrategy.BestNC, 48000));
            Assert.Equal("nc_narrowband", Start(ModelSelStrategy.BestNC, 8000));
            Assert.Equal("nc_wideband", Start(ModelSelStrategy.BestVoiceQuality, 16000));
            Assert.Equal("nc_eco", Start(ModelSelStrategy.LowPower, 48000));
            Assert.Equal("nc_headset", Start(ModelSelStrategy.HeadsetVC | ModelSelStrategy.BestNC, 48000));
            // A last performance of 70 starts at narrowband even at 48000 Hz, two models below
            // fullband.
            Assert.Equal("nc_narrowband", Start(ModelSelStrategy.BestNC, 48000, 70));

            // With 1 as the first config value instead of 30, recovery steps come one second
            // apart, so they fit inside the 3-second waits below.
            using var machine = SDKStateMachine.CreateSDKStateMachine(reader, new ModelSelectionConfig(1, 300, ModelSelStrategy.BestNC), 48000, true);
            using var degradedStart = SDKStateMachine.CreateSDKStateMachine(reader, new ModelSelectionConfig(1, 300, ModelSelStrategy.BestNC) { LastPerformance = 80 }, 48000, true);
            var changes = new System.Collections.Generic.List<StateChangeEventArgs>();
            int degraded = 0;
            // The lock is needed because recovery timeouts raise StateChange later, while the test
            // reads the list.
            machine.StateChange += (s, e) => { lock (changes) changes.Add(e); };
            machine.Degrade += (s, e) => degraded++;
            // Traced from fullband: IncidentHard gives wideband and IncidentSoft gives narrowband;
            // NCOff and StreamOff change no model; the first of the three IncidentHard gives eco
            // and the other two record nothing.
            foreach (var trigger in new[] { SDKModelTrigger.IncidentHard, SDKModelTrigger.IncidentSoft, SDKModelTrigger.NCOff, SDKModelTrigger.StreamOff,
                SDKModelTrigger.IncidentHard, SDKModelTrigger.IncidentHard, SDKModelTrigger.IncidentHard })
            {
                machine.Machine.Fire(trigger);
            }
            Assert.Equal(new[] { "nc_wideband", "nc_narrowband", "nc_eco" }, changes.Select(c => c.To.ToString()));
            // Three model changes came from seven triggers, yet Degrade was raised only once.
            Assert.Equal(1, degraded);

            // One second after the last incident the machine climbs back, a model each second.
            Assert.True(SpinWait.SpinUntil(() => machine.Machine.State.ToString() == "nc_narrowband", 3000));
            // The last change came from the recovery timer, not from a fired trigger.
            Assert.Equal(SDKModelTrigger.RecoveryTimeout, changes.Last().Event);
            // A start below the top climbs back too.
            Assert.True(SpinWait.SpinUntil(() => degradedStart.Machine.State.ToString() == "nc_fullband", 3000));
        }

        [Fact]
        public void Reader_DiscardsModelsWithoutTheirFile_FallsBackForWhatIsMissing_AndRejectsABrokenInstall()
        {
            // Only in.mdl and out.mdl exist, so "gone" and "ring" are configured without a file.
            var models = Path.Combine(_folder, "Models");
            Directory.CreateDirectory(models);
            File.WriteAllText(Path.Combine(models, "in.mdl"), "");
            File.WriteAllText(Path.Combine(models, "out.mdl"), "");
            const string config = @"{ ""models"": {
                ""inbound"": [ { ""modelName"": ""in"", ""modelConf"": ""in.mdl"" } ],
                ""outbound"": [ { ""modelName"": ""gone"", ""modelConf"": ""gone.mdl"" }, { ""modelName"": ""out"", ""modelConf"": ""out.mdl"" } ],
                ""other"": [ { ""modelName"": ""ring"", ""modelConf"": ""ring.mdl"" } ] },
              ""bestnc"": { ""fullband"": ""out"", ""wideband"": ""out"", ""narrowband"": ""gone, out"" },
              ""widgetmodelname"": ""unknown"", ""ringtoneModel"": { ""name"": ""ring"", ""threshold"": 1.5 } }";

            var reader = new SDKModelReader(config, models, null);
            // "gone" is dropped because its file is missing.
            Assert.Equal(new[] { "out" }, reader.GetModelsList(EnStreamDirection.Outbound).Select(m => m.modelName));
            // The single inbound model is marked as the default.
            Assert.True(reader.GetModelsList(EnStreamDirection.Inbound).Single().isDefault);
            // The configured widget name "unknown" is not kept, and the reported name is one that
            // was dropped from the outbound list at 370.
            Assert.Equal("gone", reader.WidgetModelName);
            // A threshold of 1.5 in the configuration is not kept; the reader yields 0.97 and
            // activates the ringtone model.
            Assert.Equal((true, 0.97f), (reader.RingtoneModel.IsActivated, reader.RingtoneModel.Threshold));
            // The list holds the kept inbound and outbound models plus "ring", even though
            // ring.mdl is absent.
            Assert.Equal(new[] { "in", "out", "ring" }, reader.GetSPModelsList().Select(m => m.Name));

            // Truncated JSON and a missing models folder both count as a corrupted install.
            Assert.Throws<BrirelorInstallCorruptedException>(() => new SDKModelReader("{ \"models\": ", models, null));
            Assert.Throws<BrirelorInstallCorruptedException>(() => new SDKModelReader(config, Path.Combine(_folder, "none"), null));
            File.Delete(Path.Combine(models, "in.mdl"));
            // Without the only inbound file, the reader throws a plain Exception rather than the
            // corrupted-install one.
            Assert.Equal("No inbound model in config", Assert.Throws<Exception>(() => new SDKModelReader(config, models, null)).Message);
        }
    }
}
