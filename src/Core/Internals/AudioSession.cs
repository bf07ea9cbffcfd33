/*
 * Wraps one Windows audio session control so that its stream-activity state and its disconnection
 * reach managed code as a SessionStateChanged event on a given dispatcher thread. The constructor
 * registers the object for the session's COM notifications on that dispatcher, reads the current
 * state and builds AppInfo. Dispose later unregisters on the same thread. Notification callbacks
 * update SessionState on whatever thread calls them, then post the event asynchronously, so
 * handlers run on the dispatcher and may find SessionState already newer than the event they
 * handle.
 */
#region Usings
using System;
using System.Threading;
using System.Threading.Tasks;

using Shared.Helpers;
using Shared.Interops;
using Shared.Interops.IMMDeviceAPI;

using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Core.Internals;
using Brirelor.Models;
using System.Windows.Threading;
#endregion
namespace Brirelor.Core.Internals
{
    internal class AudioSession : DisposableBase, IAudioSessionEvents
    {
        #region Private Fields
        /// <summary>
        /// Shared by all instances and advanced atomically, so each session gets a distinct log id,
        /// starting at 1.
        /// </summary>
        private static int s_id;
        private readonly int _id;
        private readonly ILogger _logger;
        private bool _disposed;

        /// <summary>
        /// Set only after RegisterAudioSessionNotification returns, so Dispose never unregisters a
        /// registration that failed.
        /// </summary>
        private bool _sessionIsInitialized;
        /// <summary>
        /// The thread that owns registration, unregistration and every SessionStateChanged raise.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private IAudioSessionControl2 _audioSessionControl2;

        #endregion

        #region Public Members

        public event EventHandler<SessionStateChangedEventArgs> SessionStateChanged;

        public AudioSessionState SessionState { get; private set; }

        public IAppInfo AppInfo { get; private set; }
        #endregion

        #region  Constructor

        public AudioSession(IAudioSessionControl2 audioSessionControl2, Dispatcher dispatcher)
        {
            _id = Interlocked.Increment(ref s_id);
            _logger = LogWrapper.GetLogger("AudioSession");
            if (audioSessionControl2 == null)
            {
                throw new ArgumentNullException(nameof(audioSessionControl2));
            }

            _dispatcher = dispatcher;
            _audioSessionControl2 = audioSessionControl2;

            // Registration must run on the dispatcher thread. When the object is built elsewhere,
            // Invoke blocks until the dispatcher has run it, so SessionState and AppInfo are set
            // before the log line below reads them.
            if (OnDispatcher)
            {
                RegisterForAudioSessionNotifications();
            }
            else
            {
                _dispatcher.Invoke(() =>
                {
                    RegisterForAudioSessionNotifications();
                });
            }

            _logger.LogInfo($"({_id}) AudioSession created. The state {SessionState}");
        }

        #endregion

        #region Private Members
        private bool OnDispatcher => Thread.CurrentThread.ManagedThreadId == _dispatcher.Thread.ManagedThreadId;

        private void RegisterForAudioSessionNotifications()
        {
            _audioSessionControl2.RegisterAudioSessionNotification(this);
            _sessionIsInitialized = true;

            // Starts as Inactive, and GetState overwrites it through the ref argument.
            AudioSessionState state = AudioSessionState.AudioSessionStateInactive;
            _audioSessionControl2.GetState(ref state);
            SessionState = state;

            _audioSessionControl2.GetProcessId(out uint pid);

            AppInfo = Brirelor.Core.Internals.AppInfo.CreateAppInfo(_audioSessionControl2);
        }

        /// <summary>
        /// A second call returns at once. Unregistration happens only for explicit disposal and
        /// runs synchronously on the dispatcher, after which the control reference is cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing && _sessionIsInitialized)
            {
                InvokeOnDispatcher(() =>
                {
                    _audioSessionControl2.UnregisterAudioSessionNotification(this);
                    _audioSessionControl2 = null;
                });
            }

            _disposed = true;
            base.Dispose(disposing);
        }
        #endregion

        #region Implements interface IAudioSessionNotification

        /// <summary>
        /// Indicates to the client that the session has been disconnected.
        /// 
        /// </summary>
        /// <param name="disconnectReason">The reason the session was disconnected. Can be:
        ///     1) The user removed the audio endpoint device.
        ///     2) The Windows audio service was shut down.
        ///     3) The stream format changed for the device that the audio session is connected to.
        ///     4) The user logged off the WTS session that the audio session was running in.
        ///     5) The WTS session that the audio session was running in was disconnected.
        ///     
        /// This callback will be called only if an audio session becomes invalid.
        /// </param>
        public void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason)
        {
            try
            {
                // Expired is stored at once on the callback thread. The event follows later on the
                // dispatcher with Disconnected set, and AudioSessionCollection uses that flag to
                // remove and dispose this session.
                SessionState = AudioSessionState.AudioSessionStateExpired;

                InvokeAsyncOnDispatcher(() =>
                {
                    SessionStateChanged?.Invoke(this, new SessionStateChangedEventArgs { Disconnected = true, AppInfo = AppInfo });
                });
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed, so no exception propagates back into the
                // COM caller.
                SentryHelper.SendInternalWarning(ex, "CallbackName: OnSessionDisconnected()", _logger);
            }
        }

        /// <summary>
        /// Stream-activity-state change notification.
        /// 
        /// Indicates that state of the session changed(inactive, active or expired).
        /// </summary>
        /// <param name="newState">The new stream-activity state for the session. Can be AudioSessionStateActive or AudioSessionStateInactive.</param>
        public void OnStateChanged(AudioSessionState newState)
        {
            try
            {
                // Logged before the assignment so that both the old and the new value appear.
                _logger.LogInfo($"({_id}) Audio session state changed old: {SessionState} -> new: {newState}");
                SessionState = newState;

                InvokeAsyncOnDispatcher(() =>
                {
                    // The args carry the captured newState rather than SessionState, which a later
                    // callback may already have changed.
                    SessionStateChanged?.Invoke(this, new SessionStateChangedEventArgs { SessionState = newState, AppInfo = AppInfo });
                });
            }
            catch (Exception ex)
            {
                SentryHelper.SendInternalWarning(ex, "CallbackName: OnStateChanged()", _logger);
            }
        }

        /// <summary>
        /// Runs the callback inline on the dispatcher thread and otherwise blocks on
        /// Dispatcher.Invoke. Cancellation and any other exception are logged and swallowed, so
        /// Dispose does not throw from here.
        /// </summary>
        private void InvokeOnDispatcher(Action callback)
        {
            try
            {
                if (OnDispatcher)
                {
                    callback.Invoke();
                }
                else
                {
                    _dispatcher.Invoke(callback);
                }
            }
            catch (TaskCanceledException ex)
            {
                _logger.LogError(ex, "The dispatcher task canceled.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unknown error on dispatcher invokes.");
            }
        }

        /// <summary>
        /// Only queues the callback and returns. The try covers the queuing call, not the callback,
        /// which runs later on the dispatcher thread.
        /// </summary>
        private void InvokeAsyncOnDispatcher(Action callback)
        {
            try
            {
                _dispatcher.InvokeAsync(callback);
            }
            catch (TaskCanceledException ex)
            {
                _logger.LogError(ex, "The dispatcher task canceled.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unknown error on dispatcher invokes.");
            }
        }

        /// <summary>
        /// The remaining IAudioSessionEvents notifications are accepted and ignored, so volume,
        /// mute, name, grouping and icon changes raise nothing.
        /// </summary>
        public void OnChannelVolumeChanged(uint ChannelCount, IntPtr afNewChannelVolume, uint ChangedChannel, ref Guid EventContext) { }
        public void OnDisplayNameChanged(string NewDisplayName, ref Guid EventContext) { }
        public void OnGroupingParamChanged(ref Guid NewGroupingParam, ref Guid EventContext) { }
        public void OnIconPathChanged(string NewIconPath, ref Guid EventContext) { }
        public void OnSimpleVolumeChanged(float NewVolume, int NewMute, ref Guid EventContext) { }
        #endregion
    }
}
