using Brirelor.AppHelper;
using Brirelor.CallSummary;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.Services;
using Brirelor.Tests.Engine;
using Brirelor.UI.ViewModels;
using DryIoc;
using Shared.Analytics.Models;
using Shared.Interops;
using Shared.Interops.IMMDeviceAPI;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace Brirelor.Tests.CallSummary
{
    /// <summary>
    /// Calls as the program follows them: the sessions watcher feeds the monitors, the stream
    /// processor runs the model and hands the engine's energies to the accumulators, the summary is
    /// stored and the call statistics reported.
    /// </summary>
    [Collection("Static services")]
    public class CallMonitoringTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-calls-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingHub _hub = new RecordingHub { Deliver = true };
        private readonly RecordingAnalytics _analytics = new RecordingAnalytics();
        private readonly RecordingAsserts _asserts = new RecordingAsserts();
        private readonly IContainer _previous = ServiceContainer.Instance;
        private readonly IContainer _program;

        public CallMonitoringTests()
        {
            Directory.CreateDirectory(_folder);
            DataModelFactory.MessageHub = _hub;
            _program = EngineTestServices.Program(_folder, _analytics, _asserts);
            ServiceContainer.Instance = _program;
        }

        public void Dispose()
        {
            _program.Dispose();
            ServiceContainer.Instance = _previous;
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Feeds the engine's frames of the microphone for the given seconds of calls (an energy
        /// update every BigCumulative frames, worth 200 ms).
        /// </summary>
        private static void Frames(StreamProcessor processor, double seconds, int noise)
        {
            for (int frame = 0; frame < seconds * 100; frame++)
            {
                processor.OnDataChanged(EnStreamDirection.Outbound, noise, 5000, SecondarySpeechStatus.NO_SPEECH);
            }
        }

        [Fact]
        public void MicrophoneAndSpeakerCalls_FromSessionStartToEnd_AreSummarisedStoredAndReported()
        {
            var processor = _program.Resolve<StreamProcessor>();
            var watcher = _program.Resolve<CallSessionsWatcher>();
            watcher.AttachHandlers();
            var microphone = new TestMicrophone(48000);
            processor.StreamStarted(AudioDeviceKind.Microphone, microphone);
            var session = new Brirelor.Models.SessionStateChangedEventArgs { AppInfo = new TestApp(), SessionState = AudioSessionState.AudioSessionStateActive };

            var speaker = new TestDeviceModel(new Brirelor.Tests.Devices.TestDevice("{0.0.0.00000000}.spk", "Speakers", "HDAUDIO"));

            // 5.5 s: NC off for 1.5 s (1 s of low noise), NC on for the rest (2 s of high noise),
            // muted for 1.5 s of it. The app plays on the speaker as long (speaker NC off).
            watcher.OnSessionStateChanged(AudioDeviceKind.Microphone, session, new TestDeviceModel(microphone));
            watcher.OnSessionStateChanged(AudioDeviceKind.Speaker, session, speaker);
            Frames(processor, 1, 500);
            Thread.Sleep(1500);
            _hub.Send(new NCSwitchedMessage(AudioDeviceKind.Microphone, true));
            Frames(processor, 2, 20000);
            Thread.Sleep(1500);
            _hub.Send(new DevicePairMuteState(MuteStateChangeOrigin.BrirelorDevice, true), AudioDeviceKind.Microphone.ToString());
            Thread.Sleep(1500);
            _hub.Send(new DevicePairMuteState(MuteStateChangeOrigin.BrirelorDevice, false), AudioDeviceKind.Microphone.ToString());
            Thread.Sleep(1000);
            session.SessionState = AudioSessionState.AudioSessionStateInactive;
            watcher.OnSessionStateChanged(AudioDeviceKind.Microphone, session, new TestDeviceModel(microphone));
            watcher.OnSessionStateChanged(AudioDeviceKind.Speaker, session, speaker);

            Assert.Equal(new[] { "mic_call_stats", "speaker_call_stats" }, _analytics.Reported.Select(e => e.name));
            Assert.Equal(("meet.exe", 5, 0), (_analytics.Reported[1].label1, _analytics.Reported[1].value1, _analytics.Reported[1].value2));
            var stats = Assert.IsType<AnalyticEventLarge>(_analytics.Reported[0]);
            Assert.Equal(("mic_call_stats", "meet.exe", 7u), (stats.name, stats.label1, stats.user_id));
            Assert.Equal((5, 4, 1), (stats.value1, stats.value2, stats.value3));
            Assert.Equal((1, 2, 2), (stats.value8, stats.value10, stats.value14));
            Assert.Contains("\"nc_fullband\"", stats.large_label1);

            var summary = _program.Resolve<ICallSummaryDataStorage>().GetCallSummaryDataById(7);
            Assert.Equal(("meet.exe", 5, 3, 1, 2, false), (summary.AppName, summary.CallDuration, summary.TalkTimeDuration, summary.LowNoise, summary.HighNoise, summary.InitialNcState));
            Assert.True(_hub.Last<LatestCallSummaryDataReadyMessage>().Ready);
            Assert.Equal(new[] { AudioDeviceKind.Microphone, AudioDeviceKind.Speaker }, _hub.Sent<CallEndedMessage>().Select(m => m.Kind));

            // The summary triggers the call summary notification and the update prompt, until the
            // next call starts.
            var trigger = _hub.Last<NotificationTriggerMessage>();
            Assert.Equal(NotificationType.CallSummary, trigger.Type);
            Assert.Equal(trigger.CancellationToken, _hub.Last<ShowUpdatePopupTriggerMessage>().CancellationToken);
            session.SessionState = AudioSessionState.AudioSessionStateActive;
            watcher.OnSessionStateChanged(AudioDeviceKind.Microphone, session, new TestDeviceModel(microphone));
            Assert.True(trigger.CancellationToken.Value.IsCancellationRequested);
            Assert.Empty(_asserts.Failed);
        }

        /// <summary>
        /// The NC switch as the signed-in page and the widget flip it: through the microphone
        /// devices view model (made without its constructor, which takes the UI thread's WPF
        /// dispatcher; the switch uses none of it) to the engine session and the running call.
        /// </summary>
        [Fact]
        public void NcSwitch_OfTheDevicesViewModel_TurnsTheEngineSessionsNcOn_AndTimesTheCallsNc()
        {
            var processor = _program.Resolve<StreamProcessor>();
            var watcher = _program.Resolve<CallSessionsWatcher>();
            var engine = (SPEngine)_program.Resolve<ISPEngine>();
            processor.Start();
            watcher.AttachHandlers();
            var microphone = new TestMicrophone(48000);
            processor.StreamStarted(AudioDeviceKind.Microphone, microphone);
            var session = new Brirelor.Models.SessionStateChangedEventArgs { AppInfo = new TestApp(), SessionState = AudioSessionState.AudioSessionStateActive };
            watcher.OnSessionStateChanged(AudioDeviceKind.Microphone, session, new TestDeviceModel(microphone));
            var sessionId = processor.ModelSelector.OutboundSession.SessionId;
            var call = _program.Resolve<MicCallMonior>().ActiveCalls.Single().Session;
            Assert.Equal(SPFeature.SP_FEATURE_NONE, engine.GetFeatures(sessionId));

            var devices = (MicrophoneDevicesViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MicrophoneDevicesViewModel));
            devices.NCSwitch = true;
            devices.NCSwitch = true;
            Assert.Equal(SPFeature.SP_FEATURE_NC, engine.GetFeatures(sessionId));
            var sent = Assert.Single(_hub.Sent<NCSwitchedMessage>());
            Assert.Equal((AudioDeviceKind.Microphone, true), (sent.Kind, sent.Value));
            Thread.Sleep(300);
            devices.NCSwitch = false;
            var ncTime = call.NCDuration;
            Thread.Sleep(200);
            Assert.Equal(SPFeature.SP_FEATURE_NONE, engine.GetFeatures(sessionId));
            Assert.True(ncTime >= TimeSpan.FromMilliseconds(250), ncTime.ToString());
            Assert.Equal(ncTime, call.NCDuration);
            Assert.Empty(_asserts.Failed);
        }

        [Fact]
        public void Calculators_CountNoiseBandsSnrAndTalkTime_ByTheirRules()
        {
            // Noise: bands by the upper limits (100, 1000, 10000); removed only while NC is on.
            var noise = new MicNoiseStats("id", false);
            foreach (var energy in new[] { 50, 500, 5000, 50000 })
            {
                noise.OnEnergyInfoChanged(energy, new SecondarySpeechData());
            }
            noise.OnNcStateChanged(true);
            for (int update = 0; update < 5; update++)
            {
                noise.OnEnergyInfoChanged(50000, new SecondarySpeechData { Detected = 100 });
            }
            Assert.Equal((0, 0, 0, 1), (noise.DetectedNoises.NoNoise, noise.DetectedNoises.LowNoise, noise.DetectedNoises.MediumNoise, noise.DetectedNoises.HighNoise));
            Assert.Equal((0, 1), (noise.RemovedNoises.LowNoise, noise.RemovedNoises.HighNoise));
            Assert.Equal(1, noise.SecondarySpeechData.Detected);

            // SNR: only while NC is on; 20.4 dB is level 19, silence level 0.
            var snr = new SNRCalculator(false);
            snr.OnEnergyInfoChanged(10, 1100);
            snr.OnNcStateChanged(true);
            snr.OnEnergyInfoChanged(10, 1100);
            snr.OnEnergyInfoChanged(0, 0);
            Assert.Equal((200, 200, 400), (snr.SNRStats[19], snr.SNRStats[0], snr.SNRStats.Values.Sum()));

            // Talk time: 200 ms an update above the minimal level, and 4 quiet updates bridged.
            var talkTime = new TalkTimeCalculator(new AudioDeviceSession(new TestApp(), false, null, null), true);
            foreach (var energy in new[] { 500, 0, 0, 0, 0, 0, 0, 500 })
            {
                talkTime.OnEnergyInfoChanged(energy);
            }
            Assert.Equal(TimeSpan.FromMilliseconds(1200), talkTime.TalkTimeDuration);
            Assert.Empty(_asserts.Failed);
        }
    }
}
