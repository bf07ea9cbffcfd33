/*
 * Drives one notification popup. Once the view reports it is ready, it can start an auto-close
 * timer. It also closes early when the app window opens, when the account logs out, or when the
 * user clicks close or don't-show, and it reports each close with its origin through
 * NotificationPresentationFinished. The duration timer is a one-shot System.Timers.Timer whose
 * thread-pool callback is moved onto the WPF dispatcher. Hovering holds the popup open, and
 * leaving starts a one-second countdown. Each close path detaches the Elapsed handler so a
 * restarted countdown cannot close the popup twice.
 */
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.Services;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brirelor.UI.ViewModels
{
    public class NotificationViewModel : Shared.Helpers.DisposableBase
    {
        /// <summary>
        /// Chooses which completion message, if any, CloseNotification sends on the hub.
        /// </summary>
        public NotificationType Type;

        ILogger _logger = LogWrapper.GetLogger(nameof(NotificationViewModel));

        private readonly IAccountManager _accountManager;
        /// <summary>
        /// Captured from Application.Current during construction, so the view model must be created
        /// while a WPF Application exists; the duration timer's callback uses it to reach the UI
        /// thread.
        /// </summary>
        private Dispatcher _dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// One-shot auto-close timer (AutoReset is false); its Elapsed runs on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        private readonly Timer _notificationDurationTimer;
        /// <summary>
        /// Raises Tick on the dispatcher thread; it is made one-shot by
        /// StopNotificationLoadingTimer detaching the handler.
        /// </summary>
        private DispatcherTimer _notificationLoadingTimer;
        public event EventHandler<PresentationFinishedArgs> NotificationPresentationFinished;

        public event EventHandler NotificationLoadingThresholdFinished;

        /// <summary>
        /// While true, an elapsed duration timer leaves the popup open instead of closing it.
        /// </summary>
        private bool _isMouseOver;
        /// <summary>
        /// True when VisibilityDuration is -1; then StartNotificationDurationTimer and the hover
        /// setter never start the duration timer, so only the user, an app-open message or a logout
        /// closes the popup.
        /// </summary>
        private readonly bool _disableAutoClosing;
        private bool _disposed;

        /// <summary>
        /// Initializes the view model with notification diplay duration and duration until loading spinner is stopped.
        /// </summary>
        public NotificationViewModel(NotificationType type, NotificationDetails notificationDetails, string brirelorDataJson)
        {
            _notificationDurationTimer = new Timer();
            _notificationDurationTimer.Elapsed += OnNotificationDurationTimerElapsed;
            _notificationDurationTimer.AutoReset = false;

            _notificationLoadingTimer = new DispatcherTimer();
            _notificationLoadingTimer.Tick += NotificationLoadingTimerTick;

            Type = type;
            NotificationDetails = notificationDetails;
            BrirelorDataJson = brirelorDataJson;

            // For example, VisibilityDuration 5 gives false and a later 5000 ms countdown, while
            // -1 gives true and no countdown.
            _disableAutoClosing = -1 == NotificationDetails.VisibilityDuration;

            // The hub keeps this registration until Dispose removes it, so an opened app window
            // closes every live notification with origin AppOpen.
            DataModelFactory.MessageHub.Register<NotificationViewModel, BrirelorWindowOpenedMessage>(this, (r, e) =>
            {
                HandleBrirelorWindowOpenedMessage(e);
            });

            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _accountManager.StateChanged += AccountStateChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (_disposed) return;

            _disposed = true;

            if (disposing)
            {
                // Removing the hub registration and the account handler stops closes from arriving
                // after disposal.
                DataModelFactory.MessageHub.UnRegister<BrirelorWindowOpenedMessage>(this);

                _accountManager.StateChanged -= AccountStateChanged;

                _notificationDurationTimer?.Close();
                _notificationDurationTimer?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the details of the notification.
        /// </summary>
        public NotificationDetails NotificationDetails { get; private set; }

        /// <summary>
        /// Gets the Brirelor data JSON string.
        /// </summary>
        public string BrirelorDataJson { get; }

        /// <summary>
        /// Starts timer that waits until window is opened and calculates the duration
        /// until the end of the loading spinner.
        /// </summary>
        public void StartNotificationLoadingTimer()
        {
            // The threshold is fixed at 60 seconds; the first Tick raises
            // NotificationLoadingThresholdFinished.
            _notificationLoadingTimer.Interval = new TimeSpan(0, 0, 60);
            _notificationLoadingTimer.Start();
        }

        /// <summary>
        /// Stops notification's loading timer if is running.
        /// </summary>
        public void StopNotificationLoadingTimer()
        {
            // Acts only while running: it stops the timer and detaches the Tick handler, so a
            // later restart raises no threshold event, and a second call does nothing.
            if (_notificationLoadingTimer.IsEnabled)
            {
                _notificationLoadingTimer.Stop();
                _notificationLoadingTimer.Tick -= NotificationLoadingTimerTick;
            }
        }

        /// <summary>
        /// Forwards "we're ready" message to main process, starts notification duration timer.
        /// </summary>
        public void NotificationReadyToShow()
        {
            // The ready message goes out before the countdown starts, and the countdown starts
            // only if auto-closing is enabled.
            DataModelFactory.MessageHub.Send(new NotificationReadyToShowMessage());
            StartNotificationDurationTimer();
        }

        /// <summary>
        /// Finishes the presentation of the notification.
        /// </summary>
        public void CloseNotification(FinishedNotificationOrigin origin)
        {
            // Only BrirelorIsOn and CallSummary notices report completion on the message hub;
            // every type raises NotificationPresentationFinished.
            if (Type == NotificationType.BrirelorIsOn)
            {
                DataModelFactory.MessageHub.Send(new BrirelorIsOnNotificationCompletedMessage());
            }
            else if (Type == NotificationType.CallSummary)
            {
                DataModelFactory.MessageHub.Send(new CallSummaryNotificationCompletedMessage());
            }

            // The origin tells the listener why the presentation ended, such as Timeout, Window,
            // DontShow, AppOpen or Logout.
            NotificationPresentationFinished?.Invoke(this, new PresentationFinishedArgs(origin));
        }

        public void RequestToOpenTestNC()
        {
            DataModelFactory.MessageHub.Send(new OpenTestNCRequestedMessage());
        }

        public void RequestToShowWidget()
        {
            DataModelFactory.MessageHub.Send(new ShowWidgetRequestedMessage());
        }

        public void RequestToOpenPreferences()
        {
            DataModelFactory.MessageHub.Send(new OpenPreferencesRequestedMessage());
        }

        public void RequestToOpenBrirelorApp()
        {
            DataModelFactory.MessageHub.Send(new OpenBrirelorAppRequestedMessage());
        }

        public void RequestActiveCallsInfo(AudioDeviceKind audioDeviceKind)
        {
            // Device kinds other than Microphone and Speaker send no request.
            switch (audioDeviceKind)
            {
                case AudioDeviceKind.Microphone:
                    DataModelFactory.MessageHub.Send(new ActiveMicCallsInfoRequestedMessage());
                    break;
                case AudioDeviceKind.Speaker:
                    DataModelFactory.MessageHub.Send(new ActiveSpeakerCallsInfoRequestedMessage());
                    break;
            }
        }

        /// <summary>
        /// The event-driven method to run when the duration timer is elapsed.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Timer event arguments</param>
        private void OnNotificationDurationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The callback arrives off the UI thread; it does nothing once the dispatcher has
            // begun shutting down.
            if (_dispatcher.HasShutdownStarted)
            {
                return;
            }

            // Invoke is synchronous, so the hover check and the close run on the UI thread while
            // the timer thread waits.
            _dispatcher.Invoke(() =>
            {
                // The timer has already fired once and stays stopped; the IsMouseOver setter
                // restarts it with one second when the pointer leaves.
                if (IsMouseOver)
                {
                    _notificationDurationTimer.Stop();
                }
                else
                {
                    // Detaching before closing means a countdown restarted later by the hover
                    // setter cannot raise a second Timeout close.
                    _notificationDurationTimer.Elapsed -= OnNotificationDurationTimerElapsed;

                    CloseNotification(FinishedNotificationOrigin.Timeout);
                }
            });
        }

        private void HandleBrirelorWindowOpenedMessage(BrirelorWindowOpenedMessage e)
        {
            _logger.LogDebug("App opened, notification window closed.");
            // Stops any pending countdown and detaches its handler before closing, so only the
            // AppOpen close is reported.
            _notificationDurationTimer.Stop();
            _notificationDurationTimer.Elapsed -= OnNotificationDurationTimerElapsed;
            CloseNotification(FinishedNotificationOrigin.AppOpen);
        }

        private void NotificationLoadingTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the threshold event fire once per start.
            StopNotificationLoadingTimer();

            NotificationLoadingThresholdFinished?.Invoke(this, EventArgs.Empty);
        }

        private void AccountStateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            // Only a logout closes the popup; other account states are ignored.
            if (e.State == AccountManagerState.LoggedOut)
            {
                _notificationDurationTimer.Stop();
                _notificationDurationTimer.Elapsed -= OnNotificationDurationTimerElapsed;
                CloseNotification(FinishedNotificationOrigin.Logout);
            }
        }

        /// <summary>
        /// Starts timer that waits until window is displayed and calculates the notification duration.
        /// </summary>
        private void StartNotificationDurationTimer()
        {
            if (_disableAutoClosing)
            {
                return;
            }

            // The duration is given in seconds and the timer takes milliseconds, so
            // VisibilityDuration 8 gives 8000; with AutoReset false it elapses once.
            _notificationDurationTimer.Interval = TimeSpan.FromSeconds(NotificationDetails.VisibilityDuration).TotalMilliseconds;
            _notificationDurationTimer.Start();
        }

        /// <summary>
        /// Gets the command which closes the notification when clicked.
        /// </summary>
        public ICommand CloseNotificationCommand
        {
            get
            {
                // Each get builds a new RelayCommand; each one cancels the countdown before
                // closing with origin Window.
                return new RelayCommand(param =>
                {
                    _logger.LogDebug("Notification window closed.");
                    _notificationDurationTimer.Stop();
                    _notificationDurationTimer.Elapsed -= OnNotificationDurationTimerElapsed;

                    CloseNotification(FinishedNotificationOrigin.Window);
                });
            }
        }

        /// <summary>
        /// Gets the command which closes the notification and disables its notification family when clicked.
        /// </summary>
        public ICommand DontShowNotificationCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    _logger.LogDebug("Don't show again button clicked.");
                    _notificationDurationTimer.Stop();
                    _notificationDurationTimer.Elapsed -= OnNotificationDurationTimerElapsed;

                    // The family to disable is sent before the close event is raised.
                    DataModelFactory.MessageHub.Send(new DisableNotificationsFamilyMessage(NotificationDetails.Family));

                    CloseNotification(FinishedNotificationOrigin.DontShow);
                });
            }
        }


        public bool IsMouseOver
        {
            get => _isMouseOver;
            set
            {
                // Only real changes act; once disposed, the change is logged and dropped, and the
                // field keeps its old value.
                if (value != _isMouseOver)
                {
                    if (_disposed)
                    {
                        _logger.LogWarning("ViewModel is disposed. Mouse over ignored.");
                        return;
                    }

                    // When the pointer leaves while no countdown runs and auto-closing is on, a
                    // one-second grace starts: leaving at time t closes at t+1s unless the pointer
                    // returns. If the handler has already been detached, this countdown closes
                    // nothing.
                    if (!value && !_notificationDurationTimer.Enabled && !_disableAutoClosing)
                    {
                        _notificationDurationTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
                        _notificationDurationTimer.Start();
                    }

                    _isMouseOver = value;
                }
            }
        }

        /// <summary>
        /// Carries the origin reported by NotificationPresentationFinished.
        /// </summary>
        public class PresentationFinishedArgs : EventArgs
        {
            public PresentationFinishedArgs(FinishedNotificationOrigin origin)
            {
                Origin = origin;
            }

            public FinishedNotificationOrigin Origin { get; private set; }
        }
    }
}
