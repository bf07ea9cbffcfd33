using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using Shared.Interops;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// Runs the engine on the stream of each kind: while the kind's working device has an active
    /// session (the controller's status) an engine session is open on it, with the model that the
    /// model selector chooses and noise cancellation as the NC switch (NCSwitchedMessage) says.
    /// Each stream is announced on the hub (StreamInfoEventArgs) and kept as stream statistics for
    /// the analytics; the engine's energies go to the energy accumulator of the direction.
    /// </summary>
    public class StreamProcessor : IStreamProcessor, IDisposable
    {
        /// <summary>
        /// Nothing in the program gives the model recovery times: they are fixed here (seconds).
        /// </summary>
        private const int RecoverySeconds = 30;
        private const int MaxRecoverySeconds = 300;

        private class Stream
        {
            public string Id;
            public KAudioSession Session;
            public StreamStats Stats;
        }

        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(StreamProcessor));
        private readonly object _sync = new object();
        private readonly ISPEngine _engine;
        private readonly MicEnergyAccumulator _micEnergyAccumulator;
        private readonly SpeakerEnergyAccumulator _speakerEnergyAccumulator;
        private readonly Dictionary<AudioDeviceKind, Stream> _streams = new Dictionary<AudioDeviceKind, Stream>();
        private readonly Dictionary<AudioDeviceKind, bool> _ncState = new Dictionary<AudioDeviceKind, bool>
        {
            { AudioDeviceKind.Microphone, false },
            { AudioDeviceKind.Speaker, false }
        };
        private readonly List<Action> _detach = new List<Action>();
        private bool _disposed;

        /// <summary>
        /// The program's stream processor (a singleton of the service container).
        /// </summary>
        public static StreamProcessor Instance => ServiceContainer.Instance.Resolve<StreamProcessor>();

        public SDKModelSelector ModelSelector { get; }

        /// <summary>
        /// Loads the models into the engine and makes the model selector, on the strategy of the
        /// model selection settings and the call-centre choices of the profile.
        /// </summary>
        public StreamProcessor(SDKModelReader modelReader, IModelSelectionSettingsManager modelSelectionSettingsManager, IAccountManager accountManager,
            ISPEngine engine, MicEnergyAccumulator micEnergyAccumulator, SpeakerEnergyAccumulator speakerEnergyAccumulator)
        {
            _engine = engine;
            _micEnergyAccumulator = micEnergyAccumulator;
            _speakerEnergyAccumulator = speakerEnergyAccumulator;

            var hr = _engine.LoadModels(modelReader.GetSPModelsList(), modelReader.GetFilterConfig(false), modelReader.RingtoneModel);
            if (hr != HRESULT.S_OK)
            {
                _logger.LogError($"LoadModels: {hr}");
            }

            var settings = accountManager.UserProfileInfo?.settings;
            ModelSelector = new SDKModelSelector(modelReader, new ModelSelectionConfig(RecoverySeconds, MaxRecoverySeconds, modelSelectionSettingsManager.ModelSelStrategy)
            {
                IsCallCenterOut = settings?.nc_out?.use_cc_models ?? false,
                IsCallCenterIn = settings?.nc_in?.use_cc_models ?? false
            });
            ModelSelector.Degraded += (s, e) => _logger.LogWarning("The engine is overloaded on the lightest model.");
        }

        /// <summary>
        /// Follows the engine, the NC switch, the model names and the stream activity of both kinds;
        /// a stream already active is started at once. The controllers must be started.
        /// </summary>
        public void Start()
        {
            _engine.DataChanged += OnDataChanged;
            _engine.Notify += OnNotify;
            _detach.Add(() =>
            {
                _engine.DataChanged -= OnDataChanged;
                _engine.Notify -= OnNotify;
            });

            DataModelFactory.MessageHub.Register<StreamProcessor, NCSwitchedMessage>(this, (r, e) => SetNcState(e.Kind, e.Value));
            DataModelFactory.MessageHub.Register<StreamProcessor, MicModelNameChangedEventArgs>(this, (r, e) => ApplyModel(AudioDeviceKind.Microphone, e.ModelName));
            DataModelFactory.MessageHub.Register<StreamProcessor, SpeakerModelNameChangedEventArgs>(this, (r, e) => ApplyModel(AudioDeviceKind.Speaker, e.ModelName));
            _detach.Add(() =>
            {
                DataModelFactory.MessageHub.UnRegister<NCSwitchedMessage>(this);
                DataModelFactory.MessageHub.UnRegister<MicModelNameChangedEventArgs>(this);
                DataModelFactory.MessageHub.UnRegister<SpeakerModelNameChangedEventArgs>(this);
            });

            foreach (var kind in new[] { AudioDeviceKind.Microphone, AudioDeviceKind.Speaker })
            {
                var controller = DataModelFactory.BrirelorController(kind);
                var status = DataModelFactory.CreateBrirelorControlStatus(kind);
                EventHandler<bool> activityChanged = (s, active) => OnStreamActivityChanged(kind, active ? controller.WorkingDevice : null);
                EventHandler<IAudioDevice> workingDeviceChanged = (s, device) => OnWorkingDeviceChanged(kind, status.StreamLastActivityStatus ? device : null);
                status.StreamActivityChanged += activityChanged;
                controller.WorkingDeviceChanged += workingDeviceChanged;
                _detach.Add(() =>
                {
                    status.StreamActivityChanged -= activityChanged;
                    controller.WorkingDeviceChanged -= workingDeviceChanged;
                });

                if (status.StreamLastActivityStatus)
                {
                    OnStreamActivityChanged(kind, controller.WorkingDevice);
                }
            }
        }

        #region Streams

        /// <summary>
        /// Opens an engine session on the device (the stream of the kind on another device is
        /// stopped first; the "Default" entry's session is on the endpoint it refers to, and moves
        /// with it): the selector chooses its model, the engine runs it with the kind's NC state,
        /// and the stream is announced and its statistics begun.
        /// </summary>
        internal void StreamStarted(AudioDeviceKind kind, IAudioDevice device)
        {
            lock (_sync)
            {
                StreamStopped(kind);

                var dir = Direction(kind);
                var ncState = _ncState[kind];
                var samplesPerSec = device.DefaultWaveFormat.nSamplesPerSec;
                var session = new KAudioSession(_engine.OpenSession(dir, (device as IAudioDefaultDevice)?.ReferencedDeviceId ?? device.Id, samplesPerSec), device, ncState);
                ModelSelector.SessionSetDevice(dir, session);
                ApplyModel(session, session.SDKModelName);
                ApplyFeatures(session);
                Accumulator(dir).Reset();
                session.KState = KStreamSessionState.KSessionStarted;
                ModelSelector.SetActivityState(dir, true);
                if (device is IAudioDefaultDevice defaultDevice)
                {
                    defaultDevice.PropertyChanged += DefaultDevice_PropertyChanged;
                }

                var stream = new Stream { Id = Guid.NewGuid().ToString(), Session = session };
                stream.Stats = AnalyticsFactory.TrafficEventsManager?.NewStreamStats(stream.Id, kind);
                if (stream.Stats != null)
                {
                    stream.Stats.SamplesPerSec = samplesPerSec;
                    stream.Stats.UsedDeviceDisplayName = device.RawDisplayName;
                    stream.Stats.SdkModelName = session.SDKModelName;
                    stream.Stats.ModelSelStrategy = ModelSelector.ModelStrategy.ToString();
                    AnalyticsFactory.TrafficEventsManager?.AddOrUpdate(stream.Stats);
                }
                _streams[kind] = stream;
                _logger.LogInfo($"Stream started: {kind}, session {session.SessionId}, device {device.Id}, model {session.SDKModelName}.");

                DataModelFactory.MessageHub.Send(new StreamInfoEventArgs(kind, stream.Id, true, device.Id));
            }
        }

        /// <summary>
        /// Closes the engine session of the kind's stream, if any; its statistics are completed
        /// (duration, the engine's statistics) and the end announced.
        /// </summary>
        internal void StreamStopped(AudioDeviceKind kind)
        {
            lock (_sync)
            {
                if (!_streams.TryGetValue(kind, out var stream))
                {
                    return;
                }
                _streams.Remove(kind);

                var dir = Direction(kind);
                var session = stream.Session;
                session.KState = KStreamSessionState.KSessionStopped;
                ModelSelector.SetActivityState(dir, false);
                ModelSelector.SessionRelease(dir, session.SessionId);
                if (session.UsedDevice is IAudioDefaultDevice defaultDevice)
                {
                    defaultDevice.PropertyChanged -= DefaultDevice_PropertyChanged;
                }
                var lastStats = _engine.GetSessionStats(session.SessionId);
                _engine.CloseSession(session.SessionId);

                if (stream.Stats != null)
                {
                    AnalyticsFactory.TrafficEventsManager?.AddOrUpdate(stream.Stats, s =>
                    {
                        s.StreamDuration = DateTime.UtcNow - s.Start;
                        s.SdkModelName = session.SDKModelName;
                        s.LastStats = lastStats ?? string.Empty;
                        s.InnerReady = true;
                    });
                }
                _logger.LogInfo($"Stream stopped: {kind}, session {session.SessionId}.");

                DataModelFactory.MessageHub.Send(new StreamInfoEventArgs(kind, stream.Id, false, session.UsedDevice.Id));
            }
        }

        private void OnStreamActivityChanged(AudioDeviceKind kind, IAudioDevice activeDevice)
        {
            if (activeDevice != null)
            {
                StreamStarted(kind, activeDevice);
            }
            else
            {
                StreamStopped(kind);
            }
        }

        /// <summary>
        /// A stream moves to the new working device; nothing starts here while the kind is not
        /// active (activeDevice null).
        /// </summary>
        private void OnWorkingDeviceChanged(AudioDeviceKind kind, IAudioDevice activeDevice)
        {
            lock (_sync)
            {
                if (activeDevice != null && _streams.TryGetValue(kind, out var stream) && stream.Session.UsedDevice != activeDevice)
                {
                    StreamStarted(kind, activeDevice);
                }
            }
        }

        /// <summary>
        /// The "Default" entry of a running stream refers to a new endpoint: the stream moves to it.
        /// </summary>
        private void DefaultDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var device = (IAudioDevice)sender;
            lock (_sync)
            {
                if (e.PropertyName == nameof(IAudioDefaultDevice.ReferencedDeviceId) && _streams.TryGetValue(device.Kind, out var stream) && stream.Session.UsedDevice == device)
                {
                    StreamStarted(device.Kind, device);
                }
            }
        }

        #endregion

        #region Noise cancellation and models

        /// <summary>
        /// The NC switch of the kind: kept for the next stream and applied to the running one.
        /// </summary>
        internal void SetNcState(AudioDeviceKind kind, bool ncState)
        {
            lock (_sync)
            {
                if (_ncState[kind] == ncState)
                {
                    return;
                }
                _ncState[kind] = ncState;

                if (_streams.TryGetValue(kind, out var stream))
                {
                    stream.Session.NCState = ncState;
                    ModelSelector.SetFeatureState(Direction(kind), SPFeature.SP_FEATURE_NC, ncState);
                    ApplyFeatures(stream.Session);
                }
            }
        }

        private void ApplyModel(AudioDeviceKind kind, string modelName)
        {
            lock (_sync)
            {
                if (_streams.TryGetValue(kind, out var stream))
                {
                    ApplyModel(stream.Session, modelName);
                }
            }
        }

        private void ApplyModel(KAudioSession session, string modelName)
        {
            var hr = _engine.SetModel(session.SessionId, modelName);
            if (hr != HRESULT.S_OK)
            {
                _logger.LogWarning($"SetModel({session.SessionId}, {modelName}): {hr}");
            }
        }

        private void ApplyFeatures(KAudioSession session)
        {
            var hr = _engine.SetFeatures(session.SessionId, session.NCState ? SPFeature.SP_FEATURE_NC : SPFeature.SP_FEATURE_NONE);
            if (hr != HRESULT.S_OK)
            {
                _logger.LogWarning($"SetFeatures({session.SessionId}): {hr}");
            }
        }

        #endregion

        #region Engine callbacks

        /// <summary>
        /// The energies of one engine frame go to the accumulator of the direction.
        /// </summary>
        internal void OnDataChanged(EnStreamDirection dir, int noiseLevel, int overallLevel, SecondarySpeechStatus secondarySpeechStatus)
        {
            Accumulator(dir).Accumulate(noiseLevel, overallLevel, secondarySpeechStatus);
        }

        /// <summary>
        /// A high-load notification tells the model selector (Message "Hard" or "Soft"); the rest
        /// are logged.
        /// </summary>
        private void OnNotify(uint sesId, SPNotificationType notifyCode, HRESULT hr, string message, string data)
        {
            if ((SPNotification)notifyCode == SPNotification.SP_NOTIFICATION_SP_HIGH_LOAD)
            {
                ModelSelector.OnProcessorHighLoad(sesId, message, data);
                return;
            }
            _logger.LogInfo($"Engine notification {notifyCode} ({hr}) on session {sesId}: {message} {data}");
        }

        #endregion

        #region IStreamProcessor

        public void StartRecording(EnStreamDirection dir, string source, string beforeNc, string afterNc, string sink)
        {
            var hr = _engine.StartRecording(dir, source, beforeNc, afterNc, sink);
            if (hr != HRESULT.S_OK)
            {
                _logger.LogWarning($"StartRecording({dir}): {hr}, nothing is recorded.");
            }
        }

        public void StopRecording(EnStreamDirection dir)
        {
            var hr = _engine.StopRecording(dir);
            if (hr != HRESULT.S_OK)
            {
                _logger.LogWarning($"StopRecording({dir}): {hr}");
            }
        }

        #endregion

        private static EnStreamDirection Direction(AudioDeviceKind kind) =>
            kind == AudioDeviceKind.Microphone ? EnStreamDirection.Outbound : EnStreamDirection.Inbound;

        private IEnergyAccumulator Accumulator(EnStreamDirection dir) =>
            dir == EnStreamDirection.Outbound ? _micEnergyAccumulator : _speakerEnergyAccumulator;

        /// <summary>
        /// Stops following, closes the running streams and disposes the model selector.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _detach.ForEach(detach => detach());
                _detach.Clear();
                StreamStopped(AudioDeviceKind.Microphone);
                StreamStopped(AudioDeviceKind.Speaker);
                ModelSelector.Dispose();
            }
        }
    }
}
