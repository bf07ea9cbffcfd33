/*
 * Tracks speaker calls, keyed by the process ID of the app that owns the audio session, from start
 * to end. CallStarted creates a call record, starts timing the current model and records the
 * selected device. While the call runs, model-change messages, NC state changes and device changes
 * update every active call. CallEnded stops the model, normalizes durations, reports call
 * statistics and removes the call, then sends the ended message. Loops over the shared call list
 * catch InvalidOperationException, which a foreach raises when the list is modified mid-loop, and
 * retry once; a second failure propagates to the caller.
 */
using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Models.CallInfo;
using Brirelor.UI.Models;
using Brirelor.UI.ViewModels;
using Shared.Analytics;
using Shared.Analytics.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelor.CallSummary
{
    public class SpeakerCallMonior : CallMonitor
    {
        /// <summary>
        /// Holds at most one entry per process ID, because CallStarted ignores a PID that already
        /// has a call.
        /// </summary>
        private readonly List<SpeakerCallInfo> _activeCalls = new List<SpeakerCallInfo>();

        public SpeakerCallMonior(ICollection<DeviceViewModel> allDevices) : base(allDevices, LogWrapper.GetLogger("SpeakerCallMonior"))
        {
            // The message-hub registration happens here, so each monitor receives model changes
            // from the moment it is constructed.
            AttachHandlers();
        }

        public void CallStarted(IAudioDeviceSession session, bool initialNcState, IAudioDeviceModel selectedDevice)
        {
            _logger.LogInfo($"CallStarted(). AppName: {session.AppInfo.ExeName}.");

            IAppInfo appInfo = session.AppInfo;
            if (FindCall(appInfo.PID) != null)
            {
                return;
            }

            // A call is marked first only if no other speaker call is active when it starts; this
            // flag is sent again on every replay by SendActiveCallsInfo.
            bool isFirstCall = _activeCalls.Count == 0;

            SpeakerCallInfo newCall = new SpeakerCallInfo(session, initialNcState, isFirstCall);
            // Model timing starts with the inbound session's model name, or with null when there
            // is no inbound session.
            newCall.StartModel(StreamProcessor.Instance.ModelSelector.InboundSession?.SDKModelName);

            newCall.UsedDeviceInfos.Add(DeviceInfoFromAudioDevice(selectedDevice));

            _activeCalls.Add(newCall);
            SendCallStartedMessage(AudioDeviceKind.Speaker, newCall.AppInfo.DisplayName, newCall.IsFirstCall);
        }

        public void CallEnded(uint pId)
        {
            SpeakerCallInfo activeCall = FindCall(pId);
            if (activeCall == null)
            {
                return;
            }

            _logger.LogInfo($"CallEnded(). AppName: {activeCall.AppInfo.ExeName}.");

            activeCall.StopCurrentModel();
            activeCall.Release();

            // Normalization runs before analytics, so the reported model and noise durations are
            // the normalized values, based on the call length in whole seconds.
            NormalizeDurations((int)activeCall.Session.CallDuration.TotalSeconds, activeCall.NoiseStats, activeCall.UsedModels);

            SendCallStatsAnalytics(activeCall);

            // The lists are cleared only after the statistics are sent, because the analytics
            // event reads both of them.
            activeCall.UsedDeviceInfos.Clear();
            activeCall.UsedModels.Clear();
            _activeCalls.Remove(activeCall);
            // The call has already left the list, but its object is still used here for the
            // display name.
            SendCallEndedMessage(AudioDeviceKind.Speaker, activeCall.AppInfo.DisplayName);
        }

        private void AttachHandlers()
        {
            // The guard stops a second registration with the message hub, which would otherwise
            // run OnModelChange twice for each message.
            if (_handlersAttached)
            {
                return;
            }

            DataModelFactory.MessageHub.Register<SpeakerCallMonior, SpeakerModelNameChangedEventArgs>(this, (r, e) => OnModelChange(e.ModelName));

            _handlersAttached = true;
        }

        private void SendCallStatsAnalytics(SpeakerCallInfo call)
        {
            TimeSpan callDuration = call.Session.CallDuration;
            // Calls shorter than the analytics activity threshold produce no statistics event.
            if (callDuration < AnalyticsFactory.StreamActivityThreshold)
            {
                _logger.LogInfo($"Skipping speaker_call_stats Analytics. Small call duration: {callDuration.TotalMilliseconds} mlsec");
                return;
            }

            _logger.LogInfo($"SendCallStatsAnalytics(). AppName: {call.AppInfo.ExeName}.");

            List<ModelInfo> modelInfoList = new List<ModelInfo>();
            foreach (KeyValuePair<string, int> modelDuration in call.UsedModels)
            {
                // Model durations are kept in milliseconds and reported in truncated whole
                // seconds, so 2500 ms becomes 2.
                modelInfoList.Add(new ModelInfo
                {
                    name = modelDuration.Key,
                    duration = (int)(TimeSpan.FromMilliseconds(modelDuration.Value)).TotalSeconds
                });
            }

            // The stream ID is chosen over the window from call start (now minus the call's
            // duration) to now.
            string streamId = GetBestStreamId(AudioDeviceKind.Speaker, DateTime.UtcNow - callDuration, DateTime.UtcNow);
            NoiseDurationsData removedNoises = call.NoiseStats.RemovedNoises;

            // Speaker calls report only the noise removed under NC; the plain noise stats and
            // talk-time fields are null.
            AnalyticEvent2 analyticEvent = AnalyticEventComposer.CallStatsEvent(
                isSpeaker: true,
                exeName: call.AppInfo.ExeName,
                streamId: streamId,
                noiseStats: null,
                deviceInfoList: call.UsedDeviceInfos.ToList(),
                modelInfoList: modelInfoList,
                talkTimeData: null,
                ncNoiseStats: new Shared.Analytics.Models.NoiseStats
                {
                    none = removedNoises.NoNoise,
                    low = removedNoises.LowNoise,
                    medium = removedNoises.MediumNoise,
                    high = removedNoises.HighNoise
                },
                callDurationSec: (int)callDuration.TotalSeconds,
                ncDurationSeconds: (int)call.Session.NCDuration.TotalSeconds,
                numOfSteps: 0, // Speaker does not have steps
                multiCollectors: false,
                deviceListInfo: new DeviceListInfo
                {
                    device_count = _allDevices.Count(x => !x.AudioDevice.TreatAsSystemDefault)
                });

            // User and team IDs are copied from the session after the event is composed.
            analyticEvent.user_id = call.Session.UserId;
            analyticEvent.team_id = call.Session.TeamId;

            AnalyticsFactory.Instance.Report(analyticEvent);
        }

        public void OnNcStateChanged(bool ncState)
        {
            try
            {
                OnNcStateChangedInner(ncState);
            }
            catch (InvalidOperationException e)
            {
                _logger.LogWarning(e, "activeCalls list changed while changing NcState");
                // Retried once; if the list changes again, the exception reaches the caller.
                OnNcStateChangedInner(ncState);
            }
        }

        private void OnNcStateChangedInner(bool ncState)
        {
            foreach (SpeakerCallInfo call in _activeCalls)
            {
                call.NoiseStats.OnNcStateChanged(ncState);
            }
        }

        private Shared.Analytics.Models.DeviceInfo DeviceInfoFromAudioDevice(IAudioDeviceModel audioDevice)
        {
            return new Shared.Analytics.Models.DeviceInfo()
            {
                name = audioDevice.RawDisplayName,
                sample_rate = (int)audioDevice.DefaultWaveFormat.nSamplesPerSec,
                is_default = audioDevice.TreatAsSystemDefault
            };
        }

        private void OnModelChange(string newModelName)
        {
            _logger.LogInfo($"OnModelChange(). NewModelName: {newModelName}.");

            try
            {
                OnModelChangeInner(newModelName);
            }
            catch (InvalidOperationException e)
            {
                _logger.LogWarning(e, "activeCalls list changed while updating model state");
                // The retry walks every call again, so calls switched on the first pass are
                // skipped by the name check below.
                OnModelChangeInner(newModelName);
            }
        }

        private void OnModelChangeInner(string newModelName)
        {
            foreach (SpeakerCallInfo call in _activeCalls)
            {
                // Only calls running a different model are switched; stopping first closes the old
                // model's timing before the new one starts.
                if (call.CurrentModelName != newModelName)
                {
                    call.StopCurrentModel();
                    call.StartModel(newModelName);
                }
            }
        }

        private SpeakerCallInfo FindCall(uint pId)
        {
            try
            {
                // PID is the identity used throughout, both to reject duplicate starts and to
                // locate a call on end.
                return _activeCalls.Find(x => x.AppInfo.PID == pId);
            }
            catch (InvalidOperationException e)
            {
                _logger.LogWarning(e, "FindCall(): activeCalls list changed while interating on it.");
                return _activeCalls.Find(x => x.AppInfo.PID == pId);
            }
        }

        public override void SendActiveCallsInfo()
        {
            try
            {
                SendActiveCallsInfoInner();
            }
            catch (InvalidOperationException e)
            {
                _logger.LogWarning(e, "activeCalls list changed while sending active calls info");
                SendActiveCallsInfoInner();
            }
        }

        private void SendActiveCallsInfoInner()
        {
            foreach (var activeCall in _activeCalls)
            {
                // Replays a start message for each active call with its original first-call flag,
                // for listeners that need the current set.
                SendCallStartedMessage(AudioDeviceKind.Speaker, activeCall.AppInfo.DisplayName, activeCall.IsFirstCall);
            }
        }

        public override void Clear()
        {
            EndAcitiveCalls();
        }

        private void EndAcitiveCalls()
        {
            // The loop runs backward because CallEnded removes the call at index i, which leaves
            // the lower indices still valid.
            for (int i = _activeCalls.Count - 1; i >= 0; i--)
            {
                try
                {
                    CallEnded(_activeCalls[i].AppInfo.PID);
                }
                catch (Exception e)
                {
                    // Any exception ends only the attempt for this call, so the remaining calls
                    // are still ended.
                    _logger.LogWarning(e, "EndAcitiveCalls(): activeCalls list changed while interating on it.");
                }
            }
        }

        public override void SelectedDeviceChanged(IAudioDeviceModel audioDevice)
        {
            try
            {
                SelectedDeviceChangedInner(audioDevice);
            }
            catch (InvalidOperationException e)
            {
                _logger.LogWarning(e, "activeCalls list changed while updating SelectedDevice info");
                SelectedDeviceChangedInner(audioDevice);
            }
        }

        private void SelectedDeviceChangedInner(IAudioDeviceModel audioDevice)
        {
            foreach (SpeakerCallInfo activeCall in _activeCalls)
            {
                // Devices are de-duplicated by the stored name (RawDisplayName) and sample rate.
                if (!activeCall.UsedDeviceInfos.Any(d => d.name == audioDevice.RawDisplayName &&
                    d.sample_rate == audioDevice.DefaultWaveFormat.nSamplesPerSec))
                {
                    // Every active call gains the new device, so a call's list holds every
                    // distinct device used during it.
                    activeCall.UsedDeviceInfos.Add(DeviceInfoFromAudioDevice(audioDevice));
                }
            }
        }
    }
}
