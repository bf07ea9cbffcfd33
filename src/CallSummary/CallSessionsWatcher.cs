using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.UI.Models;
using Brirelor.UI.ViewModels;
using Shared.Interops.IMMDeviceAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Brirelor.CallSummary
{
    /// <summary>
    /// Feeds the two call monitors. A call of an app starts when its audio session on the working
    /// device of the kind becomes active and ends when that session becomes inactive, expires or
    /// is disconnected (the device lists' DeviceSessionStateChanged). Each call is timed by an
    /// AudioDeviceSession that is told the NC switch of its kind (NCSwitchedMessage) and, for the
    /// microphone, the mute state of the device pair (DevicePairMuteState). The summary of each
    /// ended microphone call is stored for the call's user and announced
    /// (LatestCallSummaryDataReadyMessage), and triggers the update prompt and the call summary
    /// notification, both cancelled when the next microphone call starts.
    /// </summary>
    public class CallSessionsWatcher : IDisposable
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(CallSessionsWatcher));
        private readonly object _sync = new object();
        private readonly MicCallMonior _micCallMonitor;
        private readonly SpeakerCallMonior _speakerCallMonitor;
        private readonly ICallSummaryDataStorage _callSummaryDataStorage;
        private readonly IAccountManager _accountManager;
        private readonly Dictionary<(AudioDeviceKind Kind, uint PID), AudioDeviceSession> _sessions = new Dictionary<(AudioDeviceKind, uint), AudioDeviceSession>();
        private readonly Dictionary<AudioDeviceKind, bool> _ncState = new Dictionary<AudioDeviceKind, bool>
        {
            { AudioDeviceKind.Microphone, false },
            { AudioDeviceKind.Speaker, false }
        };
        private bool _brirelorMuted;
        private bool _partyMuted;
        private CancellationTokenSource _callEndCancellation;
        private DevicesViewModel _micDevices;
        private DevicesViewModel _speakerDevices;
        private bool _attached;
        private bool _disposed;

        public CallSessionsWatcher(MicCallMonior micCallMonitor, SpeakerCallMonior speakerCallMonitor, ICallSummaryDataStorage callSummaryDataStorage, IAccountManager accountManager)
        {
            _micCallMonitor = micCallMonitor;
            _speakerCallMonitor = speakerCallMonitor;
            _callSummaryDataStorage = callSummaryDataStorage;
            _accountManager = accountManager;
        }

        /// <summary>
        /// Follows the sessions of the two device lists, the hub (NC switch, mute, selected
        /// devices, requests for the active calls) and the account (talk-time availability from
        /// the profile; the calls end at sign-out).
        /// </summary>
        public void Attach(DevicesViewModel micDevices, DevicesViewModel speakerDevices)
        {
            if (_attached)
            {
                return;
            }

            _micDevices = micDevices;
            _speakerDevices = speakerDevices;
            _micDevices.DeviceSessionStateChanged += MicDevices_SessionStateChanged;
            _speakerDevices.DeviceSessionStateChanged += SpeakerDevices_SessionStateChanged;
            AttachHandlers();
            _attached = true;
        }

        /// <summary>
        /// The hub and account part of Attach.
        /// </summary>
        internal void AttachHandlers()
        {
            DataModelFactory.MessageHub.Register<CallSessionsWatcher, NCSwitchedMessage>(this, (r, e) => OnNcSwitched(e.Kind, e.Value));
            DataModelFactory.MessageHub.Register<CallSessionsWatcher, DevicePairMuteState>(this, AudioDeviceKind.Microphone.ToString(), (r, e) => OnMicMuteStateChanged(e));
            DataModelFactory.MessageHub.Register<CallSessionsWatcher, SelectedMicDeviceChangedMessage>(this, (r, e) => _micCallMonitor.SelectedDeviceChanged(e.AudioDevice));
            DataModelFactory.MessageHub.Register<CallSessionsWatcher, SelectedSpeakerDeviceChangedMessage>(this, (r, e) => _speakerCallMonitor.SelectedDeviceChanged(e.AudioDevice));
            DataModelFactory.MessageHub.Register<CallSessionsWatcher, ActiveMicCallsInfoRequestedMessage>(this, (r, e) => _micCallMonitor.SendActiveCallsInfo());
            DataModelFactory.MessageHub.Register<CallSessionsWatcher, ActiveSpeakerCallsInfoRequestedMessage>(this, (r, e) => _speakerCallMonitor.SendActiveCallsInfo());
            _accountManager.UserProfileInfoChanged += AccountManager_UserProfileInfoChanged;
            _accountManager.StateChanged += AccountManager_StateChanged;
            _micCallMonitor.UpdateTalkTimeAvailility(_accountManager.UserProfileInfo?.settings?.talk_time);
        }

        private void MicDevices_SessionStateChanged(object sender, Models.SessionStateChangedEventArgs e)
        {
            OnSessionStateChanged(AudioDeviceKind.Microphone, e, _micDevices.SelectedDevice?.AudioDevice);
        }

        private void SpeakerDevices_SessionStateChanged(object sender, Models.SessionStateChangedEventArgs e)
        {
            OnSessionStateChanged(AudioDeviceKind.Speaker, e, _speakerDevices.SelectedDevice?.AudioDevice);
        }

        /// <summary>
        /// A session of an app on the working device of the kind (selectedDevice) changed: an
        /// active one starts the app's call (one per PID), any other state ends it.
        /// </summary>
        internal void OnSessionStateChanged(AudioDeviceKind kind, Models.SessionStateChangedEventArgs e, IAudioDeviceModel selectedDevice)
        {
            if (e.AppInfo == null)
            {
                return;
            }

            try
            {
                lock (_sync)
                {
                    if (!e.Disconnected && e.SessionState == AudioSessionState.AudioSessionStateActive)
                    {
                        StartCall(kind, e.AppInfo, selectedDevice);
                    }
                    else
                    {
                        EndCall(kind, e.AppInfo.PID);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.SendWarning($"Call of {e.AppInfo.ExeName} ({kind}, {e.SessionState})", _logger);
            }
        }

        private void StartCall(AudioDeviceKind kind, IAppInfo appInfo, IAudioDeviceModel selectedDevice)
        {
            if (_sessions.ContainsKey((kind, appInfo.PID)))
            {
                return;
            }
            if (selectedDevice == null)
            {
                _logger.LogWarning($"No selected {kind} device: the call of {appInfo.ExeName} is not followed.");
                return;
            }

            var profile = _accountManager.IsLoggedIn ? _accountManager.UserProfileInfo : null;
            var ncState = _ncState[kind];
            var session = new AudioDeviceSession(appInfo, ncState, profile?.id, profile?.team?.id);
            _sessions[(kind, appInfo.PID)] = session;
            if (kind == AudioDeviceKind.Microphone)
            {
                session.OnMuteStateChanged(_brirelorMuted || _partyMuted);
                _callEndCancellation?.Cancel();
                _micCallMonitor.CallStarted(session, ncState, selectedDevice);
            }
            else
            {
                _speakerCallMonitor.CallStarted(session, ncState, selectedDevice);
            }
        }

        private void EndCall(AudioDeviceKind kind, uint pid)
        {
            if (!_sessions.Remove((kind, pid), out var session))
            {
                return;
            }

            session.End();
            if (kind == AudioDeviceKind.Speaker)
            {
                _speakerCallMonitor.CallEnded(pid);
                return;
            }

            var summary = _micCallMonitor.CallEnded(pid);
            if (summary != null)
            {
                StoreCallSummary(session, summary);
            }
        }

        private void StoreCallSummary(IAudioDeviceSession session, CallSummaryInfo summary)
        {
            var stored = _callSummaryDataStorage.SetCallSummaryData(new CallSummaryData
            {
                UserId = session.UserId ?? 0,
                AppName = summary.AppName,
                CallDuration = summary.CallDuration,
                TalkTimeDuration = summary.TalkTimeDuration,
                NoNoise = summary.DetectedNoises.NoNoise,
                LowNoise = summary.DetectedNoises.LowNoise,
                MediumNoise = summary.DetectedNoises.MediumNoise,
                HighNoise = summary.DetectedNoises.HighNoise,
                InitialNcState = summary.InitialNcState,
                InitialBalance = summary.InitialBalance
            });
            if (stored)
            {
                DataModelFactory.MessageHub.Send(new LatestCallSummaryDataReadyMessage(true));
                _callEndCancellation = new CancellationTokenSource();
                DataModelFactory.MessageHub.Send(new ShowUpdatePopupTriggerMessage(_callEndCancellation.Token));
                DataModelFactory.MessageHub.Send(new NotificationTriggerMessage(NotificationType.CallSummary, cancellationToken: _callEndCancellation.Token));
            }
        }

        /// <summary>
        /// The NC switch of the kind: the calls of the kind count their NC time from now on.
        /// </summary>
        internal void OnNcSwitched(AudioDeviceKind kind, bool ncState)
        {
            lock (_sync)
            {
                if (_ncState[kind] == ncState)
                {
                    return;
                }
                _ncState[kind] = ncState;

                foreach (var session in _sessions.Where(s => s.Key.Kind == kind).Select(s => s.Value))
                {
                    session.OnNcStateChanged(ncState);
                }
                if (kind == AudioDeviceKind.Microphone)
                {
                    _micCallMonitor.OnNcStateChanged(ncState);
                }
                else
                {
                    _speakerCallMonitor.OnNcStateChanged(ncState);
                }
            }
        }

        /// <summary>
        /// The microphone counts as muted while either device of the pair is muted; a change
        /// reports one side (the other is null).
        /// </summary>
        internal void OnMicMuteStateChanged(DevicePairMuteState state)
        {
            lock (_sync)
            {
                _brirelorMuted = state.BrirelorMuteState ?? _brirelorMuted;
                _partyMuted = state.PartyMuteState ?? _partyMuted;
                foreach (var session in _sessions.Where(s => s.Key.Kind == AudioDeviceKind.Microphone).Select(s => s.Value))
                {
                    session.OnMuteStateChanged(_brirelorMuted || _partyMuted);
                }
            }
        }

        private void AccountManager_UserProfileInfoChanged(object sender, UserProfileInfo profile)
        {
            _micCallMonitor.UpdateTalkTimeAvailility(profile?.settings?.talk_time);
        }

        private void AccountManager_StateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            if (e.State == AccountManagerState.LoggedOut)
            {
                EndCalls();
            }
        }

        /// <summary>
        /// Ends every call (their summaries are stored), then anything left in the monitors.
        /// </summary>
        private void EndCalls()
        {
            lock (_sync)
            {
                foreach (var call in _sessions.Keys.ToList())
                {
                    try
                    {
                        EndCall(call.Kind, call.PID);
                    }
                    catch (Exception ex)
                    {
                        ex.SendWarning($"End of the call of {call.PID} ({call.Kind})", _logger);
                    }
                }
                _micCallMonitor.Clear();
                _speakerCallMonitor.Clear();
            }
        }

        /// <summary>
        /// Ends the calls and stops following.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            if (_micDevices != null)
            {
                _micDevices.DeviceSessionStateChanged -= MicDevices_SessionStateChanged;
                _speakerDevices.DeviceSessionStateChanged -= SpeakerDevices_SessionStateChanged;
            }
            DataModelFactory.MessageHub.UnRegisterAll(this);
            _accountManager.UserProfileInfoChanged -= AccountManager_UserProfileInfoChanged;
            _accountManager.StateChanged -= AccountManager_StateChanged;
            EndCalls();
            _micCallMonitor.DeattachHandlers();
            _speakerCallMonitor.DeattachHandlers();
        }
    }
}
