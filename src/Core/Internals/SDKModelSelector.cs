/*
 * Picks the processing model for outbound (microphone) and inbound (speaker) audio sessions and
 * publishes the choice. For outbound, it builds an SDKStateMachine from a copy of the
 * configuration, the current sample rate and the device's headset compatibility. It maps the
 * machine's state name to a model in the reader's outbound list, writes that name into the session
 * and sends name and model-state messages through the message hub. Feature, activity and
 * load-incident calls fire triggers on that machine, and its StateChange and Degrade events drive
 * later switches. Inbound only picks the first model that fits the call-center setting.
 * SessionSetDevice must run before most calls have any effect, and SessionRelease or Dispose tears
 * the machine down.
 */
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using System;
using System.Collections.Generic;
using System.Linq;
using Brirelor.Models;
using Stateless;
using static Brirelor.Core.Internals.SDKStateMachine;
using Shared.Interops;
using Brirelor.Common.Abstractions;
using Brirelor.Common;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// Registers with the message hub and the account manager in its constructor, so Dispose is
    /// needed to undo those registrations.
    /// </summary>
    public class SDKModelSelector : IDisposable
    {
        private readonly SDKModelReader _modelReader;
        private readonly Common.Abstractions.ILogger _logger;
        private KAudioSession _inboundSession;
        private KAudioSession _outboundSession;
        /// <summary>
        /// Null means no feature flags are known for the current session; the public getters turn
        /// null into the enum's zero value.
        /// </summary>
        private SPFeature? _sPFeatureIn;
        private SPFeature? _sPFeatureOut;
        /// <summary>
        /// Outbound only: replaced by SetStateMachineOut, and cleared by SessionRelease and
        /// Dispose.
        /// </summary>
        private SDKStateMachine _stateMachine;
        /// <summary>
        /// Rate used to build the machine and to judge full band; the outbound session setter,
        /// SetSampleRate and a mic property change refresh it.
        /// </summary>
        private uint _samplesPerSec;
        /// <summary>
        /// Private copy whose call-center flags UserProfileInfoChanged changes in place.
        /// </summary>
        private ModelSelectionConfig _modelSelectionConfig;
        private readonly IAccountManager _accountManager;
        private readonly IHeadsetListManager _headsetListManager;

        public event EventHandler Degraded;

        /// <summary>
        /// Each read allocates a fresh copy with the live strategy, performance and recovery time
        /// laid over it, so callers cannot change the internal config.
        /// </summary>
        public ModelSelectionConfig Configuration => new ModelSelectionConfig(_modelSelectionConfig)
        {
            LastPerformance = LastPerformance,
            Strategy = _modelStrategy,
            RecoverySeconds = RecoverySeconds
        };

        public SPFeature SPFeatureIn
        {
            get => _sPFeatureIn.GetValueOrDefault();
            private set => _sPFeatureIn = value;
        }

        public SPFeature SPFeatureOut
        {
            get => _sPFeatureOut.GetValueOrDefault();
            private set => _sPFeatureOut = value;
        }

        public KAudioSession InboundSession
        {
            get => _inboundSession;
            private set => _inboundSession = value;
        }

        public KAudioSession OutboundSession
        {
            get => _outboundSession;
            // Moves the KStateChanged handler from the old session to the new one, so only the
            // current session drives state updates. It also clears the outbound feature flags, so
            // they must be set after assigning.
            private set
            {
                if (_outboundSession != null)
                {
                    _outboundSession.KStateChanged -= OnKSessionStateChange;
                }
                _outboundSession = value;
                if (_outboundSession != null)
                {
                    _outboundSession.KStateChanged += OnKSessionStateChange;
                    _samplesPerSec = _outboundSession.UsedDevice.DefaultWaveFormat.nSamplesPerSec;
                }
                _sPFeatureOut = null;
            }
        }

        private Common.ModelSelStrategy _modelStrategy = Common.ModelSelStrategy.BestNC;

        public Common.ModelSelStrategy ModelStrategy
        {
            get => _modelStrategy;
            // Equal values are ignored; ReConfigure is what stores the new strategy.
            set
            {
                if (_modelStrategy != value)
                {
                    ReConfigure(value);
                }
            }
        }

        /// <summary>
        /// Grows by a tenth on each hard incident, using integer division: 30 becomes 33, then 36;
        /// values below 10 do not grow.
        /// </summary>
        public int RecoverySeconds { get; private set; }

        public ModelState ModelLastState { get; private set; }

        /// <summary>
        /// Starts from the config or 100 and is reset to 100 by ReConfigure. When
        /// _useLastPerformance is set, it follows the new model's performance on each state change.
        /// </summary>
        public uint LastPerformance { get; private set; }

        private static bool _useLastPerformance = true;
        /// <summary>
        /// Guards teardown of the outbound machine in SetStateMachineOut and SessionRelease; the
        /// new machine is created outside the lock.
        /// </summary>
        private object _stateMachineSync = new object();

        /// <summary>
        /// Asks the reader again on every access.
        /// </summary>
        public List<SDKModel> SDKModels => _modelReader.GetModelsList(EnStreamDirection.Outbound);

        /// <summary>
        /// Copies the config, so later changes by the caller do not reach the selector. Strategy
        /// messages go through the ModelStrategy setter, so a message carrying the current strategy
        /// does nothing.
        /// </summary>
        public SDKModelSelector(SDKModelReader modelReader, ModelSelectionConfig config)
        {
            _logger = LogWrapper.GetLogger("ModelSelector");
            _modelReader = modelReader;
            _modelStrategy = config.Strategy;
            _modelSelectionConfig = new ModelSelectionConfig(config);
            RecoverySeconds = config.RecoverySeconds;
            LastPerformance = config.LastPerformance ?? 100;

            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _headsetListManager = ServiceContainer.Instance.Resolve<IHeadsetListManager>();
            DataModelFactory.MessageHub.Register<SDKModelSelector, ModelSelStrategyMessage>(this, (r, e) =>
            {
                ModelStrategy = e.ModelSelStrategy;
            });

            DataModelFactory.MessageHub.Register<SDKModelSelector, MicDevicePropertyChangedMessage>(this, (r, e) =>
            {
                MicDevicePropertyChanged(e);
            });

            _accountManager.UserProfileInfoChanged += UserProfileInfoChanged;
        }

        /// <summary>
        /// Stores the session and seeds its feature flags from NCState (NC or none), then lets
        /// FindAndSetModel rebuild the outbound machine or pick the inbound model. The setter must
        /// run before the flags are seeded, because it clears them.
        /// </summary>
        public void SessionSetDevice(EnStreamDirection kind, KAudioSession currSession)
        {
            _logger.LogTrace($"SessionSetDevice:  KState:{currSession.KState}, NCState{currSession.NCState}");
            switch (kind)
            {
                case EnStreamDirection.Outbound:
                    OutboundSession = currSession;
                    _sPFeatureOut = currSession.NCState ? SPFeature.SP_FEATURE_NC : SPFeature.SP_FEATURE_NONE;
                    break;
                case EnStreamDirection.Inbound:
                    _inboundSession = currSession;
                    _sPFeatureIn = currSession.NCState ? SPFeature.SP_FEATURE_NC : SPFeature.SP_FEATURE_NONE;
                    break;
                default:
                    throw new Exception($"Wrong {nameof(EnStreamDirection)}: {kind}");
            }

            FindAndSetModel(kind);
            _logger.LogDebug($"{nameof(SessionSetDevice)}. {nameof(EnStreamDirection)}: {kind}, SessionID: {currSession.SessionId}, SDKModelName: {currSession.SDKModelName}, UsedDeviceId: {currSession.UsedDevice.Id}");
        }

        /// <summary>
        /// Builds a throwaway machine at the device's own rate, not _samplesPerSec, and returns the
        /// model name of its initial state. Stored sessions and the live machine are left
        /// untouched; dir, sID and feature are only logged.
        /// </summary>
        public string RecordSession(EnStreamDirection dir, uint sID, SPFeature feature, IAudioDevice usedDevice)
        {
            var config = RemoveHeadsetVcFlagIfNeeded(usedDevice);
            _logger.LogDebug($"{nameof(RecordSession)}. streamDirection: {dir}, sID: {sID}, feature: {feature}, {nameof(usedDevice.DefaultWaveFormat.nSamplesPerSec)}: {usedDevice.DefaultWaveFormat.nSamplesPerSec}");
            var machine = CreateSDKStateMachine(_modelReader, config, usedDevice.DefaultWaveFormat.nSamplesPerSec, true);
            return StateToModel(machine.Machine.State).modelName;
        }

        /// <summary>
        /// Acts only when the id matches the stored session, so releasing a session that was
        /// already replaced does nothing. Outbound teardown detaches the handlers before disposing,
        /// and clearing OutboundSession also unhooks KStateChanged.
        /// </summary>
        public void SessionRelease(EnStreamDirection kind, uint sessionID)
        {
            _logger.LogDebug($"{nameof(SessionRelease)}: {kind}, {sessionID}");
            switch (kind)
            {
                case EnStreamDirection.Outbound:
                    _logger.LogTrace($"{nameof(SessionRelease)}: {nameof(KAudioSession.KState)}:{OutboundSession?.KState}, {OutboundSession?.NCState}, {_sPFeatureOut}");
                    if (OutboundSession?.SessionId == sessionID)
                    {
                        lock (_stateMachineSync)
                        {
                            _sPFeatureOut = null;
                            if (_stateMachine != null)
                            {
                                _stateMachine.Degrade -= OnDegrade;
                                _stateMachine.StateChange -= OnStateChange;
                                _stateMachine.Dispose();
                                _stateMachine = null;
                            }
                            OutboundSession = null;
                        }
                    }
                    break;
                case EnStreamDirection.Inbound:
                    _logger.LogTrace($"{nameof(SessionRelease)}. {nameof(KAudioSession.KState)}: {_inboundSession?.KState}, {nameof(KAudioSession.NCState)}: {_inboundSession?.NCState}, {nameof(SPFeatureIn)}: {_sPFeatureIn}");
                    if (_inboundSession?.SessionId == sessionID)
                    {
                        _sPFeatureIn = null;
                        _inboundSession = null;
                    }
                    break;
                default:
                    throw new Exception($"Wrong {nameof(EnStreamDirection)}: {kind}");
            }
        }

        /// <summary>
        /// The model state is published before the trigger fires. NCOn or NCOff then fires whenever
        /// the outbound flags changed at all, chosen by the NC bit. Inbound only updates its flags.
        /// </summary>
        public void SetFeatureState(EnStreamDirection kind, SPFeature feature, bool state)
        {
            var stateK = state ? "+" : "-";
            switch (kind)
            {
                case EnStreamDirection.Outbound:
                    var initialFeatures = _sPFeatureOut;
                    // From null, enabling gives just the feature and disabling gives
                    // SP_FEATURE_NONE. With NC|X set, disabling NC leaves X; enabling a bit that
                    // is already set changes nothing, so no trigger fires.
                    _sPFeatureOut = _sPFeatureOut == null ? (state ? feature : SPFeature.SP_FEATURE_NONE) :
                        (!state ? _sPFeatureOut & ~feature : _sPFeatureOut | feature);
                    if (_stateMachine != null)
                    {
                        MachineStateToModelState(_stateMachine.Machine.State);
                        if (_sPFeatureOut != initialFeatures)
                        {
                            var enabledNC = (_sPFeatureOut & SPFeature.SP_FEATURE_NC) == SPFeature.SP_FEATURE_NC;
                            _stateMachine.Machine.Fire(enabledNC? SDKModelTrigger.NCOn: SDKModelTrigger.NCOff);
                        }
                    }
                    _logger.LogDebug($"{nameof(SetFeatureState)}. {nameof(EnStreamDirection)}: {kind}, Feature: {stateK}({feature}), {nameof(KAudioSession.KState)}: {OutboundSession?.KState}, {nameof(KAudioSession.NCState)}: {OutboundSession?.NCState}, {nameof(SPFeatureOut)}: {_sPFeatureOut}");
                    break;
                case EnStreamDirection.Inbound:
                    _sPFeatureIn = _sPFeatureIn == null ? (state ? feature : SPFeature.SP_FEATURE_NONE) :
                        (!state ? _sPFeatureIn & ~feature : _sPFeatureIn | feature);
                    _logger.LogDebug($"{nameof(SetFeatureState)}. {nameof(EnStreamDirection)}: {kind}, Feature: {stateK}({feature}), {nameof(KAudioSession.KState)}: {_inboundSession?.KState}, {nameof(KAudioSession.NCState)}: {_inboundSession?.NCState}, {nameof(SPFeatureIn)}: {_sPFeatureIn}");
                    break;
                default:
                    throw new Exception($"Wrong {nameof(EnStreamDirection)}: {kind}");
            }
        }

        /// <summary>
        /// When the stream stops, ModelState.None is published first with a reason, then StreamOff
        /// fires; StreamOn fires without a publish. With no machine, and for inbound, only a log
        /// line results.
        /// </summary>
        public void SetActivityState(EnStreamDirection kind, bool state)
        {
            switch (kind)
            {
                case EnStreamDirection.Outbound:
                    if (!state && _stateMachine != null)
                    {
                        MachineStateToModelState(_stateMachine.Machine.State, "SetActivityState (false) called.");
                    }
                    if (_stateMachine != null)
                    {
                        if (state) 
                        {
                            _stateMachine.Machine.Fire(SDKModelTrigger.StreamOn);
                        }
                        else
                        {
                            _stateMachine.Machine.Fire(SDKModelTrigger.StreamOff);
                        }
                    }
                    _logger.LogDebug($"{nameof(SetActivityState)}. {nameof(EnStreamDirection)}: {kind}({state}), {nameof(KAudioSession.KState)}: {OutboundSession?.KState}, {nameof(KAudioSession.NCState)}: {OutboundSession?.NCState}, {nameof(SPFeatureOut)}: {_sPFeatureOut}"); 
                    break;
                case EnStreamDirection.Inbound:
                    _logger.LogTrace($"{nameof(SetActivityState)}. {nameof(EnStreamDirection)}: {kind}({state}), {nameof(KAudioSession.KState)}: {_inboundSession?.KState}, {nameof(KAudioSession.NCState)}: {_inboundSession?.NCState}, {nameof(SPFeatureIn)}: {_sPFeatureIn}");
                    break;
                default:
                    throw new Exception($"Wrong {nameof(EnStreamDirection)}: {kind}");
            }
        }

        /// <summary>
        /// Expects a decimal string. An empty one logs a warning, then fails parsing, logs an error
        /// and returns. An unchanged rate returns early without a rebuild. A new rate requires an
        /// outbound session, because the machine is rebuilt for its device.
        /// </summary>
        public void SetSampleRate(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                _logger.LogWarning($"{nameof(SetSampleRate)}: data is empty");
            }
            if (!uint.TryParse(data, out uint rate))
            {
                _logger.LogError($"{nameof(SetSampleRate)}: wrong data:" + data);
                return;
            }
            if (rate == _samplesPerSec)
            {
                return;
            }

            _logger.LogInfo($"{nameof(SetSampleRate)}:  {_samplesPerSec} => {rate}");
            _samplesPerSec = rate;
            // Captured before the rebuild, because SetStateMachineOut writes the new name into the
            // session without sending a message.
            var prevModelName = OutboundSession.SDKModelName;
            SetStateMachineOut(OutboundSession.UsedDevice);


            if (prevModelName != OutboundSession.SDKModelName)
            {
                ChangeSDKModelName(AudioDeviceKind.Microphone, OutboundSession.SDKModelName);
            }
        }

        /// <summary>
        /// Only "Hard" and "Soft" are handled. A hard incident lengthens RecoverySeconds before
        /// firing IncidentHard. Without a machine, only the logging and the recovery change happen;
        /// sesId appears only in the error log.
        /// </summary>
        public void OnProcessorHighLoad(uint sesId, string message, string value = "")
        {
            switch (message)
            {
                case "Hard":
                    _logger.LogInfo("Hard Incident. " + value);
                    RecoverySeconds += RecoverySeconds / 10;
                    _stateMachine?.Machine.Fire(SDKModelTrigger.IncidentHard);
                    break;
                case "Soft":
                    _stateMachine?.Machine.Fire(SDKModelTrigger.IncidentSoft);
                    _logger.LogInfo("Soft Incident. " + value);
                    break;
                default:
                    _logger.LogError($"{nameof(SPNotification.SP_NOTIFICATION_SP_HIGH_LOAD)} event with wrong message. sesId:{sesId}, message:{message}.");
                    return;
            }
        }

        public void Dispose()
        {
            // Setting null runs the setter, which unhooks KStateChanged from the session.
            OutboundSession = null;
            DataModelFactory.MessageHub.UnRegister<ModelSelStrategyMessage>(this);
            DataModelFactory.MessageHub.UnRegister<MicDevicePropertyChangedMessage>(this);
            _accountManager.UserProfileInfoChanged -= UserProfileInfoChanged;
            if (_stateMachine != null)
            {
                _stateMachine.Degrade -= OnDegrade;
                _stateMachine.StateChange -= OnStateChange;
                _stateMachine.Dispose();
                _stateMachine = null;
            }
        }

        /// <summary>
        /// Acts only when a profile carries the setting and it differs from the stored flag.
        /// Outbound rebuilds the machine, which reads the flag through Configuration; inbound
        /// re-picks its model.
        /// </summary>
        private void UserProfileInfoChanged(object sender, UserProfileInfo e)
        {
            if (e.settings?.nc_out?.use_cc_models is bool scc && scc != _modelSelectionConfig.IsCallCenterOut)
            {
                _modelSelectionConfig.IsCallCenterOut = scc;
                FindAndSetModel(EnStreamDirection.Outbound);
            }

            if (e.settings?.nc_in?.use_cc_models is bool rcc && rcc != _modelSelectionConfig.IsCallCenterIn)
            {
                _modelSelectionConfig.IsCallCenterIn = rcc;
                FindAndSetModel(EnStreamDirection.Inbound);
            }
        }

        /// <summary>
        /// Stores the strategy and resets LastPerformance to 100 even without an outbound session,
        /// so the next machine starts from that value. With a session, the old name is compared so
        /// that a message goes out only on a real change.
        /// </summary>
        private void ReConfigure(Common.ModelSelStrategy modelStrategy)
        {
            _modelStrategy = modelStrategy;
            LastPerformance = 100;

            if (OutboundSession == null)
            {
                return;
            }

            var prevModelName = OutboundSession.SDKModelName;

            SetStateMachineOut(OutboundSession.UsedDevice);
           
            if (prevModelName != OutboundSession.SDKModelName)
            {
                ChangeSDKModelName(AudioDeviceKind.Microphone, OutboundSession.SDKModelName);
            }
        }
        
        /// <summary>
        /// Inbound takes the first model with iscallcenter &gt;= 0 when call-center is on and &lt;=
        /// 0 when off, so 0 fits both. For a list [-1, 1], off picks -1 and on picks 1. If none
        /// fits it falls back to the first model, and it applies only when an inbound session
        /// exists.
        /// </summary>
        private void FindAndSetModel(EnStreamDirection dir)
        {
            SDKModel smodel = null;
            if (dir == EnStreamDirection.Inbound)
            {
                smodel = _modelReader.GetModelsList(dir).Where(x => Configuration.IsCallCenterIn ? x.iscallcenter >= 0 : x.iscallcenter <= 0).FirstOrDefault();
                if (smodel == null)
                {
                    _logger.LogError("Could not find appropriate inbound model");
                    smodel = _modelReader.GetModelsList(dir).FirstOrDefault();
                }
                if (_inboundSession != null)
                {
                    ChangeSDKModelName(AudioDeviceKind.Speaker, smodel.modelName);
                }
                return;
            }

            if (_outboundSession != null)
            {
                var prevModelName = OutboundSession.SDKModelName;

                SetStateMachineOut(OutboundSession.UsedDevice);

                if (prevModelName != OutboundSession.SDKModelName)
                {
                    ChangeSDKModelName(AudioDeviceKind.Microphone, OutboundSession.SDKModelName);
                }
            }
        }

        /// <summary>
        /// Returns Configuration as is unless HeadsetVC is requested and the device is not
        /// compatible at its default rate. In that case a copy drops the flag: HeadsetVC|BestNC
        /// becomes BestNC, and if only NotSetUp is left, BestNC is used.
        /// </summary>
        private ModelSelectionConfig RemoveHeadsetVcFlagIfNeeded(IAudioDevice device)
        {
            if (!Configuration.Strategy.HasFlag(Common.ModelSelStrategy.HeadsetVC))
            {
                return Configuration;
            }
            if (_headsetListManager.IsHeadsetVcCompatible(device.InterfaceName, device.DefaultWaveFormat.nSamplesPerSec))
            {
                return Configuration;
            }

            var config = new ModelSelectionConfig(Configuration);
            config.Strategy &= ~Common.ModelSelStrategy.HeadsetVC;
            if (config.Strategy == Common.ModelSelStrategy.NotSetUp)
            {
                _logger.LogError($"{nameof(Common.ModelSelStrategy)} is {Common.ModelSelStrategy.NotSetUp}! Fallback to {Common.ModelSelStrategy.BestNC}.");
                config.Strategy = Common.ModelSelStrategy.BestNC;
            }

            return config;
        }

        /// <summary>
        /// Recomputes the published state when the session starts or stops, because ActiveStream
        /// depends on KState.
        /// </summary>
        private void OnKSessionStateChange(object sender, KStreamSessionState e)
        {
            _logger.LogDebug($"{nameof(OnKSessionStateChange)} {nameof(KAudioSession.KState)}: {e}");
            MachineStateToModelState(_stateMachine.Machine.State);
        }

        /// <summary>
        /// The machine state's enum name must equal an outbound model name. Otherwise the default
        /// outbound model is used, and failing that the first model from the list read with no
        /// direction given.
        /// </summary>
        private SDKModel StateToModel(SDKModelState state)
        {
            var modelName = state.ToString();
            var model = _modelReader.GetModelsList(EnStreamDirection.Outbound)
                .Where(x => x.modelName == modelName)
                .FirstOrDefault();
            if (model == null)
            {
                _logger.LogError($"Couldn't find model for SDKStateMachine.SDKModelState: {state}. Choosing default");
                model = _modelReader.GetModelsList(EnStreamDirection.Outbound)
                    .Where(x => x.isDefault)
                    .FirstOrDefault();
                if (model == null)
                {
                    _logger.LogError($"Couldn't find default outbound model. Choosing any.");
                    model = _modelReader.GetModelsList().FirstOrDefault();
                }
            }

            return model;
        }

        /// <summary>
        /// The machine raises this when no smaller model is left; it is forwarded as Degraded.
        /// </summary>
        private void OnDegrade(object sender, EventArgs e)
        {
            _logger.LogInfo($"Degrade. No smaller model to switch.");
            Degraded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Ignored when there is no outbound session or the mapped name is already in use. The
        /// published state uses e.To, the target of the transition, rather than re-reading the
        /// machine.
        /// </summary>
        private void OnStateChange(object sender, StateChangeEventArgs e)
        { 
            if (OutboundSession == null)
            {
                return;
            }

            var newModelName = StateToModel(e.To).modelName;
            if (OutboundSession.SDKModelName == newModelName)
            {
                return;
            }

            var whats = e.Event switch
            {
                SDKModelTrigger.IncidentHard => "DOWN",
                SDKModelTrigger.RecoveryTimeout => $"UP {_stateMachine.RecoveryMiliSeconds}",
                _ => ""
            };
            _logger.LogInfo($"State change: [{e.From} => {e.To}]. Event: {e.Event} ({whats})");

            if (_useLastPerformance)
            {
                LastPerformance = _modelReader.GetModelsList(EnStreamDirection.Outbound).FirstOrDefault(x => x.modelName == newModelName).performance;
            }

            ChangeSDKModelName(AudioDeviceKind.Microphone, newModelName);
            MachineStateToModelState(e.To);
        }

        /// <summary>
        /// The old machine is detached and disposed under the lock, so its handlers no longer reach
        /// this selector. Handlers are attached only after creation and the first publish, so only
        /// later transitions reach OnStateChange.
        /// </summary>
        private void SetStateMachineOut(IAudioDevice usedDevice)
        {
            lock (_stateMachineSync)
            {
                if (_stateMachine != null)
                {
                    _stateMachine.Degrade -= OnDegrade;
                    _stateMachine.StateChange -= OnStateChange;
                    _stateMachine.Dispose();
                    _stateMachine = null;
                }
            }

            // The rate is the one in use: the session setter, a device property change and
            // SetSampleRate set it before a rebuild.
            var config = RemoveHeadsetVcFlagIfNeeded(usedDevice);
            _stateMachine = CreateSDKStateMachine(_modelReader, config, _samplesPerSec, true);
            _logger.LogInfo($"State set to: {_stateMachine.Machine.State} ({config.LastPerformance})");
            if (OutboundSession != null)
            {
                // Written straight into the session without a message; callers compare names and
                // call ChangeSDKModelName themselves.
                var model = StateToModel(_stateMachine.Machine.State);
                OutboundSession.SDKModelName = model.modelName;
            }
            MachineStateToModelState(_stateMachine.Machine.State);
            _stateMachine.Degrade += OnDegrade;
            _stateMachine.StateChange += OnStateChange;
        }

        /// <summary>
        /// Writes the name into the session for that kind, then sends the kind's message; any other
        /// kind does nothing. The matching session must be set.
        /// </summary>
        private void ChangeSDKModelName(AudioDeviceKind kind, string newModelName)
        {
            _logger.LogInfo($"{nameof(ChangeSDKModelName)}(). {nameof(kind)}: {kind}, model: {newModelName}.");
            if (kind == AudioDeviceKind.Microphone)
            {
                OutboundSession.SDKModelName = newModelName;
                DataModelFactory.MessageHub.Send(new MicModelNameChangedEventArgs(newModelName));
            }
            else if (kind == AudioDeviceKind.Speaker)
            {
                InboundSession.SDKModelName = newModelName;
                DataModelFactory.MessageHub.Send(new SpeakerModelNameChangedEventArgs(newModelName));
            }
        }

        private void NotifyModelStateChange(Common.ModelState model)
        {
            DataModelFactory.MessageHub.Send(new ModelStateChangedMessage(model));
        }

        /// <summary>
        /// A reason or a missing session publishes None without updating ModelLastState. Otherwise
        /// flags are built: a started session with a full-band model at a BESTVOICE rate on an eco
        /// model with NC on gives ActiveStream|FullBand|EcoMode. If BestVoiceQuality is requested
        /// but full band is not met, HDNotSupported is used instead of FullBand.
        /// </summary>
        private void MachineStateToModelState(SDKModelState state, string reason = null)
        {
            if (reason != null)
            {
                NotifyModelStateChange(Common.ModelState.None);
                _logger.LogInfo($"Model changed to {Common.ModelState.None} because {reason}");
                return;
            }

            if (OutboundSession == null)
            {
                NotifyModelStateChange(Common.ModelState.None);
                _logger.LogInfo($"Model changed to {Common.ModelState.None} because OutboundSession is null");
                return;
            }

            var model = StateToModel(state);
            var modelState = Common.ModelState.None;
            if (OutboundSession.KState == KStreamSessionState.KSessionStarted)
            {
                modelState |= Common.ModelState.ActiveStream;
            }

            if (model.isfullband && SDKStateMachine.Rate2Band(_samplesPerSec) == BandValue.BESTVOICE)
            {
                modelState |= Common.ModelState.FullBand;
            }
            else if (_modelStrategy.HasFlag(Common.ModelSelStrategy.BestVoiceQuality))
            {
                modelState |= Common.ModelState.HDNotSupported;
            }

            // The NC bit comes from the known outbound flags, or from the session's NCState when
            // none are known.
            if (model.iseco && (_sPFeatureOut == null ? OutboundSession.NCState : (_sPFeatureOut & SPFeature.SP_FEATURE_NC) == SPFeature.SP_FEATURE_NC))
            {
                modelState |= Common.ModelState.EcoMode;
            }

            if (model.category == SDKModelReader.HEADSET_VS_CATEGORY)
            {
                modelState |= Common.ModelState.HeadsetVC;
            }

            // Both branches publish; only the log text and the stored last state differ.
            if (ModelLastState != modelState)
            {
                ModelLastState = modelState;
                _logger.LogInfo($"Model state changed to: {ModelLastState} [{_samplesPerSec}]");
                NotifyModelStateChange(ModelLastState);
            }
            else
            {
                _logger.LogInfo($"Model state reset to: {ModelLastState} [{_samplesPerSec}]");
                NotifyModelStateChange(ModelLastState);
            }
        }

        /// <summary>
        /// Reacts only to an IsHeadset change on the current outbound device. It refreshes the
        /// rate, then reconfigures with the same strategy, which resets LastPerformance to 100 and
        /// rebuilds the machine because headset compatibility may have changed.
        /// </summary>
        private void MicDevicePropertyChanged(MicDevicePropertyChangedMessage e)
        {
            if (e.AudioDevice.Id == OutboundSession?.UsedDevice?.Id && e.PropertyName == nameof(UI.Models.IAudioDeviceModel.IsHeadset))
            {
                _samplesPerSec = OutboundSession.UsedDevice.DefaultWaveFormat.nSamplesPerSec;
                ReConfigure(ModelStrategy);
            }
        }
    }
}
