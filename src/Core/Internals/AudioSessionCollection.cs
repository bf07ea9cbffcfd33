/*
 * Tracks the audio sessions of one endpoint device and republishes their state changes on a
 * dispatcher thread. On the dispatcher, construction reads the device's friendly name, activates
 * its session manager, registers for new-session notifications and enumerates the existing
 * sessions. Each accepted session becomes an AudioSession whose events flow through
 * AudioSession_SessionStateChanged into this class's SessionStateChanged. The _sessions list
 * changes only on the dispatcher. If a new session reports its device invalidated, the collection
 * disposes itself, releases its sessions and raises AudioSessionCollectionInvalidated.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Shared.Helpers;
using Shared.Interops;
using Shared.Interops.Extensions;
using Shared.Interops.IMMDeviceAPI;

using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Core.Internals;
using Brirelor.Models;
using System.Runtime.InteropServices;
using System.Windows.Threading;
#endregion
namespace Brirelor.Core.Internals
{
    public class AudioSessionCollection : DisposableBase, IAudioSessionNotification
    {
        #region Private Fields
        /// <summary>
        /// Instance counter for log ids; the first collection gets 0.
        /// </summary>
        private static int s_id;
        private readonly int _id;

        /// <summary>
        /// IgnoreSession skips sessions owned by these process ids.
        /// </summary>
        private const uint SystemPID = 4;
        private const uint SystemIdlePID = 0;

        private readonly ILogger _logger;
        private readonly List<AudioSession> _sessions = new List<AudioSession>();

        private IAudioSessionManager2 _sessionManager = null;

        private bool _disposed;
        /// <summary>
        /// Becomes true once the manager is activated and registered; Dispose and the constructor's
        /// error path call Release only then.
        /// </summary>
        private bool _sessionCollectionIsInitialized;

        private readonly IMMDevice _device;
        private readonly Dispatcher _dispatcher;
        #endregion

        #region Public Members
        public event EventHandler<SessionStateChangedEventArgs> SessionStateChanged;

        public event EventHandler AudioSessionCollectionInvalidated;

        /// <summary>
        /// Counts active sessions only. Ignored sessions never enter the list and inactive ones are
        /// excluded, so two active sessions and one inactive session give 2.
        /// </summary>
        public int Count { get { return _sessions.Count(_ => _.SessionState == AudioSessionState.AudioSessionStateActive); } }

        public string DeviceName { get; set; }
        #endregion

        #region  Constructor
        public AudioSessionCollection(IMMDevice device, Dispatcher dispatcher, ILogger logger)
        {
            _id = s_id++;
            _logger = logger;
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            _device = device;
            _dispatcher = dispatcher;
            // When the collection is built off the dispatcher thread, the constructor blocks until
            // activation finishes there, and Dispatcher.Invoke rethrows any exception to the
            // caller.
            if (OnDispatcher)
            {
                ActivateSessionManager();
            }
            else
            {
                _dispatcher.Invoke(ActivateSessionManager);
            }
        }
        #endregion

        #region Private Members

        private bool OnDispatcher => System.Threading.Thread.CurrentThread.ManagedThreadId == _dispatcher.Thread.ManagedThreadId;

        protected void ActivateSessionManager()
        {
            try
            {
                // The name is read before Activate so that its failure message and every later log
                // line can include it.
                IPropertyStore propertyStore = _device.OpenPropertyStore(STGM.STGM_READ);
                DeviceName = propertyStore.GetValue<string>(PropertyKeys.PKEY_Device_FriendlyName);

                _logger.LogInfo($"AudioSessionCollection Created on device {DeviceName}, ID: {_id}");

                Activate();

                // Registration comes before enumeration. Sessions created earlier are reachable
                // only through the enumerator, and those created later arrive through
                // OnSessionCreated.
                _sessionManager.RegisterSessionNotification(this);
                _sessionCollectionIsInitialized = true;

                CollectSessions();
            }
            catch (Exception ex)
            {
                // Undo the registration only if it succeeded, then rethrow so the caller sees the
                // failure.
                if (_sessionCollectionIsInitialized)
                {
                    Release();
                }
                _logger.LogError(ex, "Unknown error on session collection initialization.");
                throw;
            }
        }

        /// <summary>
        /// Release is called whatever the disposing flag is. It is queued asynchronously, so
        /// unregistration and session disposal finish after Dispose returns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (_sessionCollectionIsInitialized)
            {
                Release();
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        private void Activate()
        {
            // Any HRESULT other than S_OK, including other success codes, is treated as failure
            // and thrown as CoreInternalException carrying the device name.
            HRESULT result = _device.Activate<IAudioSessionManager2>(out _sessionManager);

            if (result != HRESULT.S_OK)
            {
                string message = $"The session manager registration failed. Device Name {DeviceName}";
                _logger.LogError(message);
                throw new CoreInternalException(message, DeviceName);
            }
        }

        private void CollectSessions()
        {
            IAudioSessionEnumerator enumerator = _sessionManager.GetSessionEnumerator();
            int count = enumerator.GetCount();
            // Each enumerated control goes through AddSession, so system-sound sessions and
            // sessions of PID 0 or 4 are filtered here too. An invalidated device throws out of
            // construction.
            for (int i = 0; i < count; ++i)
            {
                IAudioSessionControl newSession = enumerator.GetSession(i);

                AddSession(newSession);
            }

            int active = Count;
            int inactive = _sessions.Count(_ => _.SessionState == AudioSessionState.AudioSessionStateInactive);

            _logger.LogInfo($"Audio sessions collected. Active: {active}, Inactive: {inactive}");
        }

        private void Release()
        {
            // Unregisters, releases the COM manager, then empties the list from its end.
            // RemoveSession unsubscribes and disposes each AudioSession before removing it. An
            // error is logged and stops the loop, leaving the remaining sessions in the list.
            InvokeAsyncOnDispatcher(() =>
            {
                try
                {
                    _sessionManager.UnregisterSessionNotification(this);
                    Marshal.ReleaseComObject(_sessionManager);
                    _sessionManager = null;

                    while (_sessions.Any())
                    {
                        AudioSession result = _sessions.Last();
                        RemoveSession(result);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"AudioSessionCollection.Release throws exceptions. sessions count: {Count}, ex:", _sessions.Count, ex);
                }
            });
        }
        #endregion

        #region Implements interface IAudioSessionNotification

        /// <summary>
        /// Notifies the client that a new session has been created.
        /// 
        /// </summary>
        /// <param name="newSession">Pointer to the session control interface for the new session that was created.</param>
        /// <remarks>
        /// Important Sessions are created for the lifetime of the process.Therefore, your client will not receive notifications for sessions that were
        /// created before you registered to receive these notifications. If your client must enumerate existing sessions(from before the
        /// client was created), it should use the IAudioSessionEnumerator interface.
        /// </remarks>
        public void OnSessionCreated(IAudioSessionControl newSession)
        {
            // The COM callback thread only queues work; the session is added on the dispatcher, so
            // _sessions is not touched from the COM thread.
            InvokeAsyncOnDispatcher(() =>
            {
                try
                {
                    AddSession(newSession);

                    _logger.LogInfo($"New session created, SessionCount: {Count} {DeviceName}");
                }
                catch (CoreInternalException)
                {
                    try
                    {
                        // A CoreInternalException here, such as the one IgnoreSession throws for
                        // an invalidated device, leaves the collection unusable, so it disposes
                        // itself and then notifies subscribers.
                        Dispose();

                        AudioSessionCollectionInvalidated?.Invoke(this, EventArgs.Empty);

                    }
                    catch (Exception ex)
                    {
                        SentryHelper.SendInternalWarning(ex, "CallbackName: OnSessionCreated [IAudioSessionNotification] inner", _logger);
                    }

                }
                catch (Exception ex)
                {
                    SentryHelper.SendInternalWarning(ex, "CallbackName: OnSessionCreated [IAudioSessionNotification]", _logger);
                }
            });
        }

        private void AddSession(IAudioSessionControl newSessionControl)
        {
            // The cast queries the COM object for IAudioSessionControl2. Sessions that
            // IgnoreSession rejects get no AudioSession and no subscription.
            IAudioSessionControl2 audioSessionControl2 = (IAudioSessionControl2)newSessionControl;
            if (IgnoreSession(audioSessionControl2))
            {
                return;
            }

            var newSession = new AudioSession(audioSessionControl2, _dispatcher);
            newSession.SessionStateChanged += AudioSession_SessionStateChanged;
            _sessions.Add(newSession);
        }

        private void RemoveSession(AudioSession session)
        {
            _logger.LogInfo($"Session removed: {DeviceName}");
            // Unsubscribing before Dispose keeps the disposed session from reaching the
            // collection's handler.
            session.SessionStateChanged -= AudioSession_SessionStateChanged;
            session.Dispose();
            _sessions.Remove(session);
        }

        /// <summary>
        /// Returns true only for AUDCLNT_E_DEVICE_INVALIDATED; S_OK, S_FALSE and every other code
        /// give false.
        /// </summary>
        public bool SessionInvalidated(IAudioSessionControl2 audioSessionControl2)
        {
            HRESULT hr = audioSessionControl2.IsSystemSoundsSession();

            _logger.LogInfo($"HResult: {hr}");

            return hr == HRESULT.AUDCLNT_E_DEVICE_INVALIDATED;
        }

        /// <summary>
        /// Outcomes by IsSystemSoundsSession result: S_OK (system sounds) is ignored; an
        /// invalidated device throws CoreInternalException; any other code besides S_FALSE is
        /// logged and ignored. Only S_FALSE goes on to the process check, where PID 0 or 4 is
        /// ignored and PID 1234, for example, is kept.
        /// </summary>
        public bool IgnoreSession(IAudioSessionControl2 audioSessionControl2)
        {
            HRESULT hr = audioSessionControl2.IsSystemSoundsSession();

            if (hr == HRESULT.S_OK)
            {
                _logger.LogInfo($"Session ignored:IsSystemSoundsSession. Device:{DeviceName}");
                return true;
            }

            if (hr == HRESULT.AUDCLNT_E_DEVICE_INVALIDATED)
            {
                string message = $"IAudioSessionControl2 invalidated. Device:{DeviceName}. Need to start over.";
                _logger.LogWarning(message);
                throw new CoreInternalException(message, DeviceName);
            }

            if (hr != HRESULT.S_FALSE)
            {
                _logger.LogError($"IsSystemSoundsSession HRESULT:{hr:X}; Device:{DeviceName}");
                return true;
            }

            audioSessionControl2.GetProcessId(out uint pid);
            bool ignore = pid == SystemIdlePID || pid == SystemPID;
            if (ignore)
            {
                _logger.LogInfo($"Session ignored. Device:{DeviceName}; PID: {pid}");
            }

            return ignore;
        }
        #endregion

        #region  Event Handlers

        /// <summary>
        /// Runs synchronously on the dispatcher. A disconnected session is removed first so the
        /// logged Count excludes it, then the same args are passed on to subscribers.
        /// </summary>
        private void AudioSession_SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            InvokeOnDispatcher(() =>
            {
                if (e.Disconnected)
                {
                    AudioSession session = (AudioSession)sender;

                    RemoveSession(session);
                }

                _logger.LogInfo($"Session state changed, SessionCount: {Count}, Device name: {DeviceName}, New state: {e.SessionState}");
                SessionStateChanged?.Invoke(this, e);
            });
        }
        #endregion

        /// <summary>
        /// Unlike the AudioSession version, this always goes through Dispatcher.Invoke, even on the
        /// dispatcher thread; exceptions are logged and swallowed.
        /// </summary>
        private void InvokeOnDispatcher(Action callback)
        {
            try
            {
                _dispatcher.Invoke(callback);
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
        /// Queues the callback and returns. Only queuing failures are caught here, so the queued
        /// callbacks catch their own exceptions.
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
    }
}
