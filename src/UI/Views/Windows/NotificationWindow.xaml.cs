/*
 * Connects a WebView-hosted notification page to its view model and to app-wide messages. The
 * constructor sets the HTML and a NotificationWebMessageHandler, subscribes to the events, and
 * starts the loading timer; OnContentRendered then starts the WebView. Page messages go one way,
 * from handler events into the view model's request methods. NCSwitched, CallStarted and CallEnded
 * messages from the hub go the other way, into the handler's Respond methods on the window's
 * thread. The window closes when the view model finishes the presentation or the loading threshold
 * passes, and OnClosed shuts the WebView and removes the subscriptions.
 */
using System;
using System.Windows;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.UI.ViewModels;
using Brirelor.WebView;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Shows one notification page, driven by its <see cref="NotificationViewModel"/>, at the bottom
    /// right of the work area. It is shown at once with a progress bar; the page is revealed when it
    /// reports that it is painted. Every end of the presentation closes the window.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// The window only forwards to the view model; the loading timer, the hover state and the
        /// ending of the presentation live there.
        /// </summary>
        private readonly NotificationViewModel _viewModel;

        private ILogger _logger { get; } = LogWrapper.GetLogger(nameof(NotificationWindow));

        public NotificationWindow(NotificationViewModel viewModel)
        {
            // Must come first: WebViewControl and ProgressBarBorder are named elements that exist
            // only after InitializeComponent.
            InitializeComponent();

            _viewModel = viewModel;
            DataContext = viewModel;

            WebViewControl.HtmlContent = _viewModel.NotificationDetails.Content;
            // The handler must be set before AttachHandlers, which subscribes to this instance; a
            // handler assigned later would not be wired. It also gets the view model's data JSON
            // for the page.
            WebViewControl.WebViewMessageHandler = new NotificationWebMessageHandler(WebViewControl.WebView, _viewModel.BrirelorDataJson);

            AttachHandlers();

            // Ends the presentation when the page has not reported ready within the threshold.
            _viewModel.StartNotificationLoadingTimer();
        }

        private void AttachHandlers()
        {
            WebViewControl.WebViewFailed += WebViewControl_WebViewFailed;
            // Only this event hides the progress bar and stops the loading timer; nothing else
            // reveals the page.
            WebViewControl.WebViewMessageHandler.ReadyStateCompleted += OnReadyStateCompleted;
            WebViewControl.WebViewMessageHandler.MouseEntered += OnMouseEntered;
            WebViewControl.WebViewMessageHandler.MouseLeft += OnMouseLeft;
            WebViewControl.WebViewMessageHandler.HideWindowRequested += OnHideWindowRequested;
            WebViewControl.WebViewMessageHandler.CloseWindowRequested += OnCloseWindowRequested;
            WebViewControl.WebViewMessageHandler.OpenTestNCRequested += OnOpenTestNCRequested;
            WebViewControl.WebViewMessageHandler.ShowWidgetRequested += OnShowWidgetRequested;
            WebViewControl.WebViewMessageHandler.OpenPreferencesRequested += OnOpenPreferencesRequested;
            WebViewControl.WebViewMessageHandler.OpenBrirelorAppRequested += OnOpenBrirelorAppRequested;
            WebViewControl.WebViewMessageHandler.ActiveCallsInfoRequested += OnActiveCallsInfoRequested;

            // ViewModel events
            _viewModel.NotificationPresentationFinished += OnNotificationPresentationFinished;
            _viewModel.NotificationLoadingThresholdFinished += OnNotificationLoadingThresholdFinished;

            // The page's live events, answered on the window's thread (the senders' threads vary).
            DataModelFactory.MessageHub.Register<NotificationWindow, NCSwitchedMessage>(this, (w, e) => w.Dispatcher.InvokeAsync(() => w.OnNCSwitched(e)));
            // Registered with this window as recipient, so DeAttachHandlers can remove each one by
            // message type alone.
            DataModelFactory.MessageHub.Register<NotificationWindow, CallStartedMessage>(this, (w, e) => w.Dispatcher.InvokeAsync(() => w.OnCallStarted(e)));
            DataModelFactory.MessageHub.Register<NotificationWindow, CallEndedMessage>(this, (w, e) => w.Dispatcher.InvokeAsync(() => w.OnCallEnded(e)));
        }

        private void DeAttachHandlers()
        {
            // Mirrors AttachHandlers one for one; any subscription added there needs its removal
            // here.
            WebViewControl.WebViewFailed -= WebViewControl_WebViewFailed;
            WebViewControl.WebViewMessageHandler.ReadyStateCompleted -= OnReadyStateCompleted;
            WebViewControl.WebViewMessageHandler.MouseEntered -= OnMouseEntered;
            WebViewControl.WebViewMessageHandler.MouseLeft -= OnMouseLeft;
            WebViewControl.WebViewMessageHandler.HideWindowRequested -= OnHideWindowRequested;
            WebViewControl.WebViewMessageHandler.CloseWindowRequested -= OnCloseWindowRequested;
            WebViewControl.WebViewMessageHandler.OpenTestNCRequested -= OnOpenTestNCRequested;
            WebViewControl.WebViewMessageHandler.ShowWidgetRequested -= OnShowWidgetRequested;
            WebViewControl.WebViewMessageHandler.OpenPreferencesRequested -= OnOpenPreferencesRequested;
            WebViewControl.WebViewMessageHandler.OpenBrirelorAppRequested -= OnOpenBrirelorAppRequested;
            WebViewControl.WebViewMessageHandler.ActiveCallsInfoRequested -= OnActiveCallsInfoRequested;

            // ViewModel events
            _viewModel.NotificationPresentationFinished -= OnNotificationPresentationFinished;
            _viewModel.NotificationLoadingThresholdFinished -= OnNotificationLoadingThresholdFinished;

            DataModelFactory.MessageHub.UnRegister<NCSwitchedMessage>(this);
            DataModelFactory.MessageHub.UnRegister<CallStartedMessage>(this);
            DataModelFactory.MessageHub.UnRegister<CallEndedMessage>(this);
        }

        /// <summary>
        /// The page is painted (or gave up waiting for a paint): it replaces the progress bar and
        /// the display time starts.
        /// </summary>
        private void OnReadyStateCompleted(object sender, int retryCount)
        {
            _logger.LogInfo($"Notification {_viewModel.Type} ready, paint retries: {retryCount}");
            // Stopped first so that the threshold cannot end a notification whose page has already
            // arrived.
            _viewModel.StopNotificationLoadingTimer();
            ProgressBarBorder.Visibility = Visibility.Collapsed;
            _viewModel.NotificationReadyToShow();
        }

        private void WebViewControl_WebViewFailed(object sender, string errorMessage)
        {
            _logger.LogError($"Notification {_viewModel.Type} failed: {errorMessage}");
            // The ending goes through the view model with Error as origin; unlike the loading
            // threshold path, the window does not call Close itself here.
            _viewModel.CloseNotification(FinishedNotificationOrigin.Error);
        }

        /// <summary>
        /// The presentation may end on another thread (a sign-out): the window closes on its own.
        /// </summary>
        private void OnNotificationPresentationFinished(object sender, NotificationViewModel.PresentationFinishedArgs e)
        {
            _logger.LogInfo($"Notification {_viewModel.Type} finished: {e.Origin}");
            // Invoke, not InvokeAsync: the raising thread waits until the window has closed, and
            // on the window's own thread Close runs directly.
            Dispatcher.Invoke(Close);
        }

        private void OnNotificationLoadingThresholdFinished(object sender, EventArgs e)
        {
            _logger.LogWarning($"Notification {_viewModel.Type} did not load in time");
            // Closes directly without passing the view model an origin, unlike the failure and
            // close-request paths.
            Close();
        }

        private void OnMouseEntered(object sender, EventArgs e)
        {
            // Hover state comes from the page's messages, not from WPF mouse events on the window.
            _viewModel.IsMouseOver = true;
        }

        private void OnMouseLeft(object sender, EventArgs e)
        {
            _viewModel.IsMouseOver = false;
        }

        private void OnHideWindowRequested(object sender, EventArgs e)
        {
            // This only hides the window: the window, the WebView and every subscription stay
            // alive, and OnClosed's cleanup runs only when something later closes the window.
            Hide();
        }

        private void OnCloseWindowRequested(object sender, EventArgs e)
        {
            // Takes the same route through the view model as a failure, but with Window as the
            // origin.
            _viewModel.CloseNotification(FinishedNotificationOrigin.Window);
        }

        private void OnOpenTestNCRequested(object sender, EventArgs e)
        {
            _viewModel.RequestToOpenTestNC();
        }

        private void OnShowWidgetRequested(object sender, EventArgs e)
        {
            _viewModel.RequestToShowWidget();
        }

        private void OnOpenPreferencesRequested(object sender, EventArgs e)
        {
            _viewModel.RequestToOpenPreferences();
        }

        private void OnOpenBrirelorAppRequested(object sender, EventArgs e)
        {
            _viewModel.RequestToOpenBrirelorApp();
        }

        private void OnActiveCallsInfoRequested(object sender, AudioDeviceKind audioDeviceKind)
        {
            _viewModel.RequestActiveCallsInfo(audioDeviceKind);
        }

        private void OnNCSwitched(NCSwitchedMessage e)
        {
            // Kinds other than Microphone and Speaker match no case and are dropped; the two call
            // handlers below do the same.
            switch (e.Kind)
            {
                case AudioDeviceKind.Microphone:
                    WebViewControl.WebViewMessageHandler.RespondToMicNCStateChangedEvent(e.Value);
                    break;
                case AudioDeviceKind.Speaker:
                    WebViewControl.WebViewMessageHandler.RespondToSpeakerNCStateChangedEvent(e.Value);
                    break;
            }
        }

        private void OnCallStarted(CallStartedMessage e)
        {
            switch (e.Kind)
            {
                case AudioDeviceKind.Microphone:
                    WebViewControl.WebViewMessageHandler.RespondToMicCallStartEvent(e.DisplayName, e.IsFirstCall);
                    break;
                case AudioDeviceKind.Speaker:
                    WebViewControl.WebViewMessageHandler.RespondToSpeakerCallStartEvent(e.DisplayName, e.IsFirstCall);
                    break;
            }
        }

        private void OnCallEnded(CallEndedMessage e)
        {
            switch (e.Kind)
            {
                case AudioDeviceKind.Microphone:
                    WebViewControl.WebViewMessageHandler.RespondToMicCallEndEvent(e.DisplayName);
                    break;
                case AudioDeviceKind.Speaker:
                    WebViewControl.WebViewMessageHandler.RespondToSpeakerCallEndEvent(e.DisplayName);
                    break;
            }
        }

        /// <summary>
        /// Keeps the window in the bottom right corner of the work area as the page sizes it.
        /// </summary>
        private void NotificationWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // WorkArea is the primary display's area without the taskbar. For example, a 1920x1040
            // work area and a 400x300 window give Left 1520 and Top 740, so the window's bottom
            // right touches the corner of the work area.
            var workArea = SystemParameters.WorkArea;
            Left = workArea.Right - ActualWidth;
            Top = workArea.Bottom - ActualHeight;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Started only after the window's content has rendered, so the progress bar is drawn
            // before the page begins loading.
            WebViewControl.StartProcessing();
        }

        /// <summary>
        /// The view model outlives the window (its owner disposes it on Closed), so the handlers are
        /// removed here.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            WebViewControl.Close();
            // Must run before base.OnClosed, which raises Closed, where the owner disposes the
            // view model whose events are removed here.
            DeAttachHandlers();

            _logger.LogInfo(nameof(OnClosed));
            base.OnClosed(e);
        }
    }
}
