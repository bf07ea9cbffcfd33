/*
 * Owns the WebView2 environment and the notification windows, all of them created on the
 * application's UI dispatcher. InitAsync creates the shared environment and a test window, and
 * only then marks the object ready. TryShowNotification may run on any thread. It keeps at most
 * one visible notification and one waiting slot, and all of these are guarded by _lockSwap. When
 * the visible window closes, the Closed handler disposes its view model and promotes the waiting
 * one, and ShowNotification opens it on the dispatcher. ShutDown clears the ready flag and closes
 * the test window.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.UI.Views.Windows;
using Brirelor.UI.ViewModels;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Brirelor.UI
{
    public class WebViewEnvironment : IWebViewEnvironment
    {
        /// <summary>
        /// A notification that cannot take the lock within one second is dropped.
        /// </summary>
        const int MonitorWaitMls = 1000;
        /// <summary>
        /// The flag is written on the dispatcher and read without a lock from caller threads.
        /// </summary>
        private volatile bool _isReady;
        
        private Dispatcher _dispatcher;
        private ILogger _logger;
        private WebViewTestWindow _webViewTestWindow;

        private NotificationViewModel _notificationViewModel;
        private NotificationViewModel _waitingNotificationViewModel;
        private NotificationWindow _notificationWindow;

        public bool IsReady => _isReady;
        public event EventHandler InitCompleted;

        public WebViewEnvironment()
        {
            _dispatcher = Application.Current.Dispatcher;
            _logger = LogWrapper.GetLogger("WebViewEnvironment");
        }

        /// <summary>
        /// The method returns at once. InitCompleted is raised on the dispatcher, and only if the
        /// environment was created. If creation returns null, IsReady stays false.
        /// </summary>
        public void InitAsync()
        {
            _dispatcher.InvokeAsync(() =>
            {
                if (_isReady)
                {
                    return;
                }

                _logger.LogInfo("InitAsync");

                // This read must happen on the dispatcher, because environment creation pumps the
                // message loop of the thread that reads Instance first.
                var environment = WebViewHelper.Instance;
                _webViewTestWindow = new WebViewTestWindow();
                _webViewTestWindow.Show();

                if (environment is not null)
                {
                    _isReady = true;
                    InitCompleted?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// This lock guards _notificationWindow, _notificationViewModel and
        /// _waitingNotificationViewModel. It is taken both by caller threads and by the dispatcher.
        /// </summary>
        private object _lockSwap = new object();

        public void TryShowNotification(NotificationType type, NotificationDetails notificationDetails, string brirelorDataJson, CancellationToken token)
        {
            // A notification that arrives before initialisation is dropped, not queued.
            if (_isReady is false)
            {
                _logger.LogError($"WebViewEnvironment is not ready yet. Notification type: {type}");
                return;
            }

            if (_dispatcher.HasShutdownStarted)
            {
                _logger.LogInfo($"Dispatcher is shutting down. Notification type: {type}");
                return;
            }

            _logger.LogDebug($"TryShowNotification start. Notification type: {type}");
            if (Monitor.TryEnter(_lockSwap, MonitorWaitMls) == false)
            {
                _logger.LogError($"Monitor.TryEnter timeout!. Ignoring notification type: {type}");
                return;
            }
            try
            {
                // The token is checked only after the lock is taken, so a request that waited for
                // the lock can still be abandoned.
                if (token.IsCancellationRequested)
                {
                    _logger.LogInfo($"CancellationRequested. Notification type: {type}");
                    return;
                }

                // No window is open or about to open, so this becomes current. It is shown below,
                // after the lock is released.
                if (_notificationWindow is null && _notificationViewModel is null)
                {
                    _notificationViewModel = new NotificationViewModel(type, notificationDetails, brirelorDataJson);
                    _waitingNotificationViewModel = null;
                }
                else
                {
                    // There is only one waiting slot, and the newest request wins. If A is
                    // showing, B waits; if C then arrives, it replaces B, and C is shown once A
                    // closes.
                    if (_waitingNotificationViewModel is null)
                    {
                        _logger.LogInfo($"Other notification is showing. {type} will wait for {_notificationViewModel.Type}");
                        _waitingNotificationViewModel = new NotificationViewModel(type, notificationDetails, brirelorDataJson);
                    }
                    else
                    {
                        _logger.LogInfo($"{_waitingNotificationViewModel.Type} is waiting. will be replaced with {type}");
                        _waitingNotificationViewModel = new NotificationViewModel(type, notificationDetails, brirelorDataJson);
                    }

                    // close _notificationWindow and _waitingNotificationViewModel will be shown after _notificationWindow is closed
                    var current = _notificationViewModel;
                    _dispatcher.InvokeAsync(() =>
                    {
                        // Queued rather than invoked synchronously, because the Closed handler
                        // takes _lockSwap on the dispatcher while this thread still holds it. A
                        // notification promoted since then is not the one to close.
                        if (_notificationViewModel == current)
                        {
                            current?.CloseNotification(FinishedNotificationOrigin.OtherNotification);
                        }
                    });
                    // The waiting notification is shown later by NotificationWindow_Closed, not by
                    // this call.
                    return;
                }

            } finally { Monitor.Exit(_lockSwap); }

            // This runs after the lock is released, because the dispatcher takes the same lock in
            // ShowNotification and in the Closed handler. The caller blocks until the window has
            // been shown.
            _dispatcher.Invoke(() =>
            {
                ShowNotification();
            });
        }

        /// <summary>
        /// Runs on the dispatcher when the current window closes. It clears the current
        /// notification and disposes its view model, then moves a waiting notification into the
        /// current slot. If anything here throws, a warning is sent and nothing further is shown.
        /// </summary>
        private void NotificationWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                lock (_lockSwap)
                {
                    if (_notificationWindow is null)
                    {
                        _logger.LogError("_notificationWindow is null");
                    }
                    else
                    {
                        // Detaching the handler keeps this object's handler from being held by the
                        // closed window.
                        _notificationWindow.Closed -= NotificationWindow_Closed;
                    }

                    _logger.LogInfo($"NotificationWindow_Closed: {_notificationViewModel?.Type}");
                    _notificationWindow = null;

                    _notificationViewModel?.Dispose();
                    _notificationViewModel = null;

                    if (_waitingNotificationViewModel is null)
                    {
                        return;
                    }

                    _notificationViewModel = _waitingNotificationViewModel;
                    _waitingNotificationViewModel = null;
                }


            } catch(Exception ex)
            {
                SentryHelper.SendWarning(ex, ex.Message, _logger);
                return;
            }

            // The promoted view model is shown on this same dispatcher call.
            ShowNotification();
        }

        // Call this methods only in Dispatcher context
        private void ShowNotification()
        {
            try
            {
                _logger.LogInfo($"Start ShowNotificationWindow. Notification type: {_notificationViewModel.Type}");

                lock (_lockSwap)
                {
                    _notificationWindow = new NotificationWindow(_notificationViewModel);
                    _notificationWindow.Closed += NotificationWindow_Closed;
                    _notificationWindow.Show();
                }
            }
            catch (Exception ex)
            {
                SentryHelper.SendWarning(ex, ex.Message, _logger);
                // A window that could not be made leaves no current notification, so the next one
                // is shown.
                lock (_lockSwap)
                {
                    if (_notificationWindow is null)
                    {
                        _notificationViewModel = null;
                    }
                }
            }
        }

        public void ShutDown()
        {
            // This runs synchronously on the dispatcher, and its work happens only while the
            // object is ready, so repeated calls do nothing.
            _dispatcher.Invoke(() =>
            {
                if (_isReady)
                {
                    _isReady = false;
                    _webViewTestWindow?.Close();
                    _logger.LogInfo("ShutDown");
                    _webViewTestWindow = null;
                }
            });
        }
    }
}
