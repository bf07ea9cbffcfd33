/*
 * Waits on a background thread for one of two signals: a private stop event or the handle from
 * AppEventHelper.CreateAppEvent. If the app handle fires, the process ends: through
 * Application.Shutdown on the WPF dispatcher when an Application exists, otherwise through
 * Environment.Exit(0). The wait happens only once, so the thread ends after the first signal.
 * Dispose calls Stop and then closes the app handle.
 */
using System;
using System.Threading;
using System.Windows;
using Brirelor.Common.Abstractions;
using Sentry;
using Shared.Helpers;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Monitor app signal from Installer
    /// write logs
    /// </summary>
    public sealed class AppSignalMonitor : DisposableBase
    {
        /// <summary>
        /// Set by the first Dispose so that any later call returns at once.
        /// </summary>
        private bool _disposed;

        private Thread _thread;
        private ManualResetEvent _evStop;
        private EventWaitHandle _ev4Inst;

        public AppSignalMonitor()
        {
            _disposed = false;
            _ev4Inst = null;
            _ev4Inst = AppEventHelper.CreateAppEvent(false);
        }

        public void Start()
        {
            // Only acts when no thread exists, so repeated Start calls are ignored; after Stop
            // clears the field, a new thread and a new stop event can be created.
            if (_thread == null)
            {
                _thread = new Thread(MonitorThread);
                _thread.Name = @"AppExit_Mon";
                _thread.IsBackground = true;
                _evStop = new ManualResetEvent(false);
                _thread.Start();
            }
        }


        public void Stop(ILogger logger)
        {
            if (_thread == null)
            {
                logger?.LogWarning("AppSignalMonitor.Stop thread is null");
                return;
            }

            // The field is cleared before signalling, so a second Stop, such as the one from
            // Dispose, returns through the null check.
            var thread = _thread;
            _thread = null;

            // Signal the thread to stop ...
            _evStop.Set();
            try
            {
                thread.Join();
            }
            catch (ThreadStateException)
            {
                // Just in case the thread is stopped twice.
            }

            _evStop.Close();
            logger?.LogInfo("AppSignalMonitor.Stop success");
        }

        private void MonitorThread()
        {
            var logger = LogWrapper.GetLogger("AppSignalMonitor.Worker");
            try
            {
                logger.LogInfo("MonitorThread started");
                // WaitAny returns the array index of the signalled handle, so 0 means stop and 1
                // means the app handle; if both are set, the lower index wins and stop is chosen.
                var handles = new WaitHandle[] { _evStop, _ev4Inst };

                var res = WaitHandle.WaitAny(handles);
                if (1 == res)
                {
                    if (null == Application.Current)
                    {
                        logger.LogInfo("Installer signaled, ExitProcess");
                        Environment.Exit(0);
                    }
                    else
                    {
                        logger.LogInfo("Installer signaled, Shutdown");
                        // Shutdown must run on the UI thread, so it is marshalled there, and
                        // Invoke blocks this worker until it returns.
                        Application.Current.Dispatcher
                            .Invoke(Application.Current.Shutdown);
                    }
                    return;
                }
                if (0 == res)
                {
                    logger.LogInfo("Stop monitoring");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
                SentrySdk.CaptureException(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            Stop(null);
            _ev4Inst?.Close();
        }
    }
}
