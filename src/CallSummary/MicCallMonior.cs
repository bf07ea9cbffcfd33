/*
 * Tracks open microphone calls, one MicCallInfo per process id. CallStarted records the balance,
 * the running model and the selected device. CallEnded stops the model, trims totals against the
 * call length, reports a call-stats analytics event, removes the call and returns a
 * CallSummaryInfo. Between those two, NC state, model-name hub messages, device changes and
 * talk-time availability are passed on to every active call. MainCall picks one active call for
 * display and raises a property change.
 */
using DryIoc;
using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Models.CallInfo;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.UI.Models;
using Brirelor.UI.ViewModels;
using Shared.Analytics;
using Shared.Analytics.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelor.CallSummary
{
    public class MicCallMonior : CallMonitor
    {
        private readonly IAccountManager _accountManager;
        private readonly List<MicCallInfo> _activeCalls;
        private readonly IModelSelectionSettingsManager _modelSelectionSettingsManager;

        /// <summary>
        /// Strings reported as headset_type in device info, chosen by HeadsetVcDeviceTypeToString.
        /// </summary>
        private const string inactive_blocked = "inactive_blocked";
        private const string inactive_disabled = "inactive_disabled";
        private const string active_auto = "active_auto";
        private const string active_manual = "active_manual";
        private const string inactive_manual = "inactive_manual";


        private MicCallInfo _mainCall;
        public List<MicCallInfo> ActiveCalls => _activeCalls;
        /// <summary>
        /// Returns null while the talk-time-in-widget setting, read once in the constructor, is
        /// off, even if calls are active; the setter always raises a change.
        /// </summary>
        public MicCallInfo MainCall
        {
            get
            {
                if (!_enableTalkTimeInWidget || _mainCall == null)
                {
                    return null;
                }

                return _mainCall;
            }
            set
            {
                _mainCall = value;
                RaisePropertyChanged(nameof(MainCall));
            }
        }

        private bool _talkTimeFeatureAvailable;
        /// <summary>
        /// The setter acts only on a real change: it raises the property change, then enables or
        /// disables talk-time calculation on each active call.
        /// </summary>
        public bool TalkTimeFeatureAvailable
        {
            get => _talkTimeFeatureAvailable;
            set
            {
                if (value != _talkTimeFeatureAvailable)
                {
                    _talkTimeFeatureAvailable = value;
                    RaisePropertyChanged(nameof(TalkTimeFeatureAvailable));
                    TalkTimeFeatureAvaililtyChanged();
                }
            }
        }

        private bool _talkTimeInWidgetAvailable;
        public bool TalkTimeInWidgetAvailable
        {
            get => _talkTimeInWidgetAvailable;
            set
            {
                if (value != _talkTimeInWidgetAvailable)
                {
                    _talkTimeInWidgetAvailable = value;
                    RaisePropertyChanged(nameof(TalkTimeInWidgetAvailable));
                }
            }
        }

        /// <summary>
        /// Copied from settings only in the constructor.
        /// </summary>
        private bool _enableTalkTimeInWidget;

        public MicCallMonior(ICollection<DeviceViewModel> allDevices)
            : base(allDevices, LogWrapper.GetLogger(nameof(MicCallMonior)))
        {
            _modelSelectionSettingsManager = ServiceContainer.Instance.Resolve<IModelSelectionSettingsManager>();
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _activeCalls = new List<MicCallInfo>();
            // Both backing fields already start false, so these assignments raise no
            // notifications.
            TalkTimeFeatureAvailable = false;
            TalkTimeInWidgetAvailable = false;
            _enableTalkTimeInWidget = Settings.Default.EnableTalkTimeInWidget;
            // Registers for model-name messages at once; the instance stays registered until
            // DeattachHandlers is called.
            AttachHandlers();
        }

        /// <summary>
        /// Missing settings count as available. Example: a null setting makes both true. If
        /// available is true but talk_time_out.available is false, the feature turns off, while
        /// widget availability still follows talk_time_in_widget and defaults to true.
        /// </summary>
        public void UpdateTalkTimeAvailility(TalkTimeSettings talkTimeSetting)
        {
            TalkTimeFeatureAvailable = (talkTimeSetting?.available ?? true) && (talkTimeSetting?.talk_time_out?.available ?? true);
            TalkTimeInWidgetAvailable = talkTimeSetting?.talk_time_out?.talk_time_in_widget?.available ?? true;
        }

        /// <summary>
        /// A second start for a PID that already has an active call is ignored, so its stats are
        /// not reset.
        /// </summary>
        public void CallStarted(IAudioDeviceSession session, bool initialNcState, IAudioDeviceModel selectedDevice)
        {
            _logger.LogInfo("CallStarted(). AppName: " + session.AppInfo.ExeName + ".");

            var appInfo = session.AppInfo;
            var activeCall = FindCall(appInfo.PID);
            if (activeCall != null)
            {
                return;
            }

            // Balance falls back to 0 when any part of the profile path is null, then is cast to
            // int.
            var balance = _accountManager.UserProfileInfo.settings?.nc_out?.minutes_settings?.balance ?? 0;
            // Only a call that starts while no other mic call is active is marked first;
            // SendActiveCallsInfo re-sends this flag unchanged.
            var isFirstCall = _activeCalls.Count == 0;
            var microphonecallInfo = new MicCallInfo(session, TalkTimeFeatureAvailable, initialNcState, (int)balance, isFirstCall);
            // Usage for the current outbound model starts counting at once; the name is null when
            // there is no outbound session.
            microphonecallInfo.StartModel(StreamProcessor.Instance.ModelSelector.OutboundSession?.SDKModelName);
            microphonecallInfo.UsedDeviceInfos.Add(DeviceInfoFromAudioDevice(selectedDevice));
            _activeCalls.Add(microphonecallInfo);

            SendCallStartedMessage(AudioDeviceKind.Microphone, microphonecallInfo.AppInfo.DisplayName, microphonecallInfo.IsFirstCall);

            // Runs after the add so the new call can become the main call.
            UpdateMainCall();
        }

        /// <summary>
        /// Returns null when no active call has this PID; otherwise returns a summary built after
        /// the call is removed.
        /// </summary>
        public CallSummaryInfo CallEnded(uint pId)
        {
            var microphonecallInfo = FindCall(pId);
            if (microphonecallInfo == null)
            {
                return null;
            }

            _logger.LogInfo("CallEnded(). AppName: " + microphonecallInfo.AppInfo.ExeName + ".");

            // Stopping the model and releasing first freezes the counters, so normalization and
            // the report below see final totals.
            microphonecallInfo.StopCurrentModel();
            microphonecallInfo.Release();

            // Trims SNR, noise and model totals to the session length before analytics and the
            // summary read them.
            NormalizeDurations((int)microphonecallInfo.Session.CallDuration.TotalSeconds, microphonecallInfo.NoiseStats, microphonecallInfo.SNRCalculator.SNRStats, microphonecallInfo.UsedModels);

            SendCallStatsAnalytics(microphonecallInfo);

            // Cleared only after the analytics event has been composed from them.
            microphonecallInfo.UsedDeviceInfos.Clear();
            microphonecallInfo.UsedModels.Clear();
            _activeCalls.Remove(microphonecallInfo);
            SendCallEndedMessage(AudioDeviceKind.Microphone, microphonecallInfo.AppInfo.DisplayName);

            UpdateMainCall();

            // Talk time here comes from the call's TalkTimeCalculator, while the analytics event
            // uses the session's TalkTimeDuration; DetectedNoises is the already trimmed copy in
            // seconds.
            return new CallSummaryInfo()
            {
                CallDuration = (int)microphonecallInfo.Session.CallDuration.TotalSeconds,
                AppName = microphonecallInfo.AppInfo.ExeName,
                TalkTimeDuration = (int)microphonecallInfo.TalkTimeCalculator.TalkTimeDuration.TotalSeconds,
                DetectedNoises = microphonecallInfo.NoiseStats.DetectedNoises,
                InitialNcState = microphonecallInfo.InitialNcState,
                InitialBalance = microphonecallInfo.InitialBalance
            };
        }

        /// <summary>
        /// Builds and reports one call-stats event; calls shorter than the analytics activity
        /// threshold are skipped entirely.
        /// </summary>
        private void SendCallStatsAnalytics(MicCallInfo call)
        {
            var callDuration = call.Session.CallDuration;
            if (callDuration < AnalyticsFactory.StreamActivityThreshold)
            {
                _logger.LogInfo($"Skipping mic_call_stats Analytics. Small call duration: {callDuration.TotalMilliseconds} mlsec");
                return;
            }

            _logger.LogInfo("SendCallStatsAnalytics(). AppName: " + call.AppInfo.ExeName + ".");

            // Talk time is sent as 0 unless the profile allows usage data.
            var talkTimeDurationSec = 0;
            var profileSettings = _accountManager.UserProfileInfo?.settings;
            if (profileSettings?.send_usage_data?.available == true)
            {
                talkTimeDurationSec = (int)call.Session.TalkTimeDuration.TotalSeconds;
            }

            // FirstMicCallEnd is saved to settings, so only the call that first flips it, by
            // running past FirstCallThreshold, reports sendFirstCall as true; later calls find it
            // already set.
            var sendFirstCallEvent = false;
            if (callDuration > Settings.Default.FirstCallThreshold && !Settings.Default.FirstMicCallEnd)
            {
                Settings.Default.FirstMicCallEnd = true;
                AppConfigHelper.SettingsDefaultSave(nameof(SendCallStatsAnalytics));
                sendFirstCallEvent = Settings.Default.FirstMicCallEnd;
            }

            // Model durations go from milliseconds to whole seconds, truncated, so 2999 ms reports
            // as 2.
            var usedModels = new List<ModelInfo>();
            foreach (KeyValuePair<string, int> usedModel in call.UsedModels)
            {
                usedModels.Add(new ModelInfo()
                {
                    name = usedModel.Key,
                    duration = (int)TimeSpan.FromMilliseconds(usedModel.Value).TotalSeconds
                });
            }

            // Looks for a stream over the span from call start to now; this blocks for up to about
            // 350 ms.
            var streamId = GetBestStreamId(AudioDeviceKind.Microphone, DateTime.UtcNow - callDuration, DateTime.UtcNow);
            var detectedNoises = call.NoiseStats.DetectedNoises;
            var removedNoises = call.NoiseStats.RemovedNoises;
            // Devices flagged TreatAsSystemDefault are left out of all three counts. Example: four
            // other devices, one AdminBlocked and one at 8000 Hz, give device_count 4 and
            // bvc_compatible 2; a device that is both blocked and at 8000 Hz is subtracted once.
            // bvc_enabled counts devices with an allowed type above 8000 Hz.
            var deviceCountInfo = new DeviceListInfo
            {
                device_count = _allDevices.Count(x => !x.AudioDevice.TreatAsSystemDefault),
                bvc_compatible = _allDevices.Count(x => !x.AudioDevice.TreatAsSystemDefault) - _allDevices.Count(x => (x.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.AdminBlocked || x.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.SystemBlocked || x.AudioDevice.DefaultWaveFormat.nSamplesPerSec <= 8000) && !x.AudioDevice.TreatAsSystemDefault),
                bvc_enabled = _allDevices.Count(x => (x.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.AdminAllowed || x.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.SystemAllowed || x.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.LocalAllowed) && x.AudioDevice.DefaultWaveFormat.nSamplesPerSec > 8000 && !x.AudioDevice.TreatAsSystemDefault)
            };

            // Secondary speech is the only category sent, as a single-entry list with values in
            // seconds.
            var c = call.NoiseStats.SecondarySpeechData;
            var secondarySpeechCategoryData = new NoiseCategoryData()
            {
                category = NoiseCategoryType.ssss.ToString().ToLower(),
                undefined = c.Undefined,
                detected = c.Detected,
                not_detected = c.NotDetected
            };
            var noiseCategoryList = new List<NoiseCategoryData>();
            noiseCategoryList.Add(secondarySpeechCategoryData);

            var analyticEvent = AnalyticEventComposer.CallStatsEvent(
                keepStreamId: false,
                call.AppInfo.ExeName,
                streamId,
                new Shared.Analytics.Models.NoiseStats()
                {
                    none = detectedNoises.NoNoise,
                    low = detectedNoises.LowNoise,
                    medium = detectedNoises.MediumNoise,
                    high = detectedNoises.HighNoise
                },
                call.UsedDeviceInfos.ToList(),
                usedModels,
                new TalkTimeData() { duration = talkTimeDurationSec, tt_availability = (TalkTimeFeatureAvailable && profileSettings?.send_usage_data?.available == true) },
                new Shared.Analytics.Models.NoiseStats()
                {
                    none = removedNoises.NoNoise,
                    low = removedNoises.LowNoise,
                    medium = removedNoises.MediumNoise,
                    high = removedNoises.HighNoise
                },
                duration: (int)callDuration.TotalSeconds,
                ncDuration: (int)call.Session.NCDuration.TotalSeconds,
                muteDuration: (int)call.Session.MuteDuration.TotalSeconds,
                sendFirstCall: sendFirstCallEvent,
                deviceCountInfo: deviceCountInfo,
                noiseCategoryList,
                call.SNRCalculator.SNRStats);

            // User and team ids are copied from the session onto the event after it is composed.
            analyticEvent.user_id = call.Session.UserId;
            analyticEvent.team_id = call.Session.TeamId;
            AnalyticsFactory.Instance.Report(analyticEvent);
        }

        /// <summary>
        /// Builds the per-device entry that SelectedDeviceChangedInner later matches by name and
        /// sample rate.
        /// </summary>
        private DeviceInfo DeviceInfoFromAudioDevice(IAudioDeviceModel audioDevice)
        {
            return new DeviceInfo()
            {
                name = audioDevice.RawDisplayName,
                sample_rate = (int)audioDevice.DefaultWaveFormat.nSamplesPerSec,
                headset_type = HeadsetVcDeviceTypeToString(audioDevice),
                is_default = audioDevice.TreatAsSystemDefault
            };
        }

        /// <summary>
        /// Retry pattern shared by the wrappers below: if the active-call list changes during the
        /// foreach and an InvalidOperationException is thrown, it is logged and the pass runs once
        /// more. A second failure propagates to the caller.
        /// </summary>
        public void OnNcStateChanged(bool ncState)
        {
            try
            {
                OnNcStateChangedInner(ncState);
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, "activeCalls list changed while changing NcState");
                OnNcStateChangedInner(ncState);
            }
        }

        private void OnNcStateChangedInner(bool ncState)
        {
            foreach (var activeCall in _activeCalls)
            {
                activeCall.NoiseStats.OnNcStateChanged(ncState);

                activeCall.SNRCalculator.OnNcStateChanged(ncState);
            }
        }

        /// <summary>
        /// The flag guard means only one handler is registered even if this is called again; the
        /// handler passes the message's model name to OnModelChange.
        /// </summary>
        private void AttachHandlers()
        {
            if (_handlersAttached)
            {
                return;
            }
            DataModelFactory.MessageHub.Register<MicCallMonior, MicModelNameChangedEventArgs>(
                this,
                (r, e) =>
                {
                    OnModelChange(e.ModelName);
                }
            );

            _handlersAttached = true;
        }

        private void TalkTimeFeatureAvaililtyChanged()
        {
            try
            {
                TalkTimeFeatureAvaililtyChangedInner();
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, "activeCalls list changed while changing TalkTimeFeatureAvaililty");
                TalkTimeFeatureAvaililtyChangedInner();
            }
        }

        private void TalkTimeFeatureAvaililtyChangedInner()
        {
            foreach (var activeCall in _activeCalls)
            {
                activeCall.TalkTimeCalculator.EnableCalcuation(TalkTimeFeatureAvailable);
            }
        }

        private void OnModelChange(string newModelName)
        {
            _logger.LogInfo("OnModelChange(). NewModelName: " + newModelName + ".");

            try
            {
                OnModelChangeInner(newModelName);
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, "activeCalls list changed while updating model state");
                OnModelChangeInner(newModelName);
            }
        }

        /// <summary>
        /// Only calls running a different model are switched; calls already on the new model are
        /// left untouched.
        /// </summary>
        private void OnModelChangeInner(string newModelName)
        {
            foreach (var activeCall in _activeCalls)
            {
                if (activeCall.CurrentModelName != newModelName)
                {
                    activeCall.StopCurrentModel();
                    activeCall.StartModel(newModelName);
                }
            }
        }

        public override void SelectedDeviceChanged(IAudioDeviceModel audioDevice)
        {
            try
            {
                SelectedDeviceChangedInner(audioDevice);
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, "activeCalls list changed while updating SelectedDevice info");
                SelectedDeviceChangedInner(audioDevice);
            }
        }

        private void SelectedDeviceChangedInner(IAudioDeviceModel audioDevice)
        {
            foreach (var activeCall in _activeCalls)
            {
                // Matches on RawDisplayName, the name that is stored.
                var existedDeviceInfo = activeCall.UsedDeviceInfos.Any(d => d.name == audioDevice.RawDisplayName && d.sample_rate == audioDevice.DefaultWaveFormat.nSamplesPerSec);
                // Adds the device only if no entry with the same name and sample rate exists.
                // Switching back to an earlier device adds nothing, while the same device at a new
                // rate adds a second entry.
                if (!existedDeviceInfo)
                {
                    activeCall.UsedDeviceInfos.Add(DeviceInfoFromAudioDevice(audioDevice));
                }
            }
        }

        /// <summary>
        /// Re-sends a started message for each active call, each with its original first-call flag.
        /// </summary>
        public override void SendActiveCallsInfo()
        {
            try
            {
                SendActiveCallsInfoInner();
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, "activeCalls list changed while sending active calls info");
                SendActiveCallsInfoInner();
            }
        }

        private void SendActiveCallsInfoInner()
        {
            foreach (var c in _activeCalls)
            {
                SendCallStartedMessage(AudioDeviceKind.Microphone, c.AppInfo.DisplayName, c.IsFirstCall);
            }
        }

        public override void Clear()
        {
            EndAcitiveCalls();
        }

        /// <summary>
        /// Walks from the end because CallEnded removes the call from the list; each failure is
        /// logged and the loop moves on to the next lower index.
        /// </summary>
        private void EndAcitiveCalls()
        {
            for (int index = _activeCalls.Count - 1; index >= 0; index--)
            {
                try
                {
                    CallEnded(_activeCalls[index].AppInfo.PID);
                }
                catch(Exception ex)
                {
                    _logger.LogWarning(ex, $"EndAcitiveCalls(): activeCalls list changed while interating on it.");
                }
            }
        }

        /// <summary>
        /// Prefers the first call whose app is filtered, else the earliest-added active call, and
        /// null when there are none. Errors are logged, not thrown.
        /// </summary>
        private void UpdateMainCall()
        {
            if (_activeCalls.Count == 0)
            {
                MainCall = null;
                return;
            }

            try
            {
                for (int index = 0; index < _activeCalls.Count; index++)
                {
                    if (_activeCalls[index].AppInfo.IsFiltered)
                    {
                        MainCall = _activeCalls[index];
                        return;
                    }
                }

                // This can be false only if the list emptied after the count check above.
                if (_activeCalls.Any())
                {
                    MainCall = _activeCalls[0];
                }
                else
                {
                    ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, "Empty active calls while updating MainCall");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"Something happened while updating MainCall info");
            }
        }

        /// <summary>
        /// Returns null when no active call has the PID; an InvalidOperationException during the
        /// lookup is logged and the lookup is repeated once.
        /// </summary>
        private MicCallInfo FindCall(uint pId)
        {
            try
            {
                return _activeCalls.Find(x => x.AppInfo.PID == pId);
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, $"FindCall(): activeCalls list changed while interating on it.");
                return _activeCalls.Find(x => x.AppInfo.PID == pId);
            }
        }

        /// <summary>
        /// Checks run in order: a rate of 8000 Hz or less, or a global headset VC state of Off,
        /// gives inactive_disabled before the device type is looked at. An unmapped type logs an
        /// error and returns "error".
        /// </summary>
        private string HeadsetVcDeviceTypeToString(IAudioDeviceModel audioDevice)
        {
            if (audioDevice.DefaultWaveFormat.nSamplesPerSec <= 8000)
            {
                return inactive_disabled;
            }

            var headsetVcDeviceType = audioDevice.HeadsetVcDeviceType;
            if (_modelSelectionSettingsManager.HeadsetVcState == HeadsetVcState.Off)
            {
                return inactive_disabled;
            }

            switch (headsetVcDeviceType)
            {
                case HeadsetVcDeviceType.SystemAllowed: return active_auto;
                case HeadsetVcDeviceType.SystemBlocked: return inactive_blocked;
                case HeadsetVcDeviceType.AdminAllowed: return active_auto;
                case HeadsetVcDeviceType.AdminBlocked: return inactive_blocked;
                case HeadsetVcDeviceType.LocalAllowed: return active_manual;
                case HeadsetVcDeviceType.Undefined: return inactive_manual;
                default:
                    _logger.LogError($"HeadsetVcDeviceType2string: {headsetVcDeviceType}?");
                    return "error";
            }
        }

        /// <summary>
        /// Same trimming as for model usage, on SNR buckets keyed by int with millisecond values.
        /// Example: {5: 30000, 10: 34000} on a 62 s call gives 64 s, so bucket 10 loses 2000 ms.
        /// </summary>
        private void NormalizeSNRStatsDuration(int callDurationSec, Dictionary<int, int> snrStats)
        {
            var modelsSum = snrStats.Values.Sum() / 1000;
            var durationDiff = modelsSum - callDurationSec;
            if (durationDiff > 0)
            {
                string message = $"SNR stats sum duration greater than call duration: {durationDiff} sec";
                _logger.LogWarning(message);
                _assertHelper.Assert(durationDiff <= ACCEPTABLE_THRESHOLD_SEC, message);                
                var longestUsedModel = snrStats.Aggregate((l, r) => l.Value > r.Value ? l : r);
                var snrKey = longestUsedModel.Key;

                snrStats[snrKey] -= durationDiff * 1000;
            }
        }

        /// <summary>
        /// SNR stats are trimmed first, then the base class trims the noise buckets and model
        /// usage.
        /// </summary>
        private void NormalizeDurations(int callDurationSec, NoiseStats noiseStats, Dictionary<int, int> snrStats, Dictionary<string, int> usedModels)
        {
            NormalizeSNRStatsDuration(callDurationSec, snrStats);

            NormalizeDurations(callDurationSec, noiseStats, usedModels);
        }
    }
}
