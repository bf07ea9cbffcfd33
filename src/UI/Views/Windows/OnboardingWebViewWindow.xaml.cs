/*
 * Hosts the onboarding web page in an embedded web view and connects it to the view model in both
 * directions. The constructor builds a JSON snapshot of general app info and gives it to the
 * page's message handler, then subscribes to web view, page and view-model events. The HTML is
 * loaded either on first render or later when the info manager reports content arrived. View-model
 * events (NC switches, call start and end) are pushed into the page. Page requests (hide, close,
 * open test NC, widget, preferences, app, active calls info) are passed back to the view model. A
 * normal close is first offered to the page, unless `_forcedClose` is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Notifications;
using Brirelor.Services;
using Brirelor.UI.ViewModels;
using Brirelor.WebView;

namespace Brirelor.UI.Views.Windows
{
    public partial class OnboardingWebViewWindow : Window
    {
        private OnboardingWebViewViewModel _viewModel;
        /// <summary>
        /// Set just before `Close()` from the failure path or a page close request, so
        /// `OnboardingWindow_Closing` lets the close go ahead instead of asking the page again.
        /// </summary>
        private bool _forcedClose;
        private IAccountManager _accountManager;
        /// <summary>
        /// Captured from `Application.Current` at construction so handlers raised on other threads
        /// can be marshalled back to the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;
        private IBrirelorDataHelper _brirelorDataHelper;

        private ILogger _logger { get; } = LogWrapper.GetLogger(nameof(OnboardingWebViewWindow));

        /// <summary>
        /// Raised when the web view fails to load, just before the window closes itself.
        /// </summary>
        public event EventHandler OpenWindowFailed;

        public OnboardingWebViewWindow(OnboardingWebViewViewModel viewModel)
        {
            // Must run first: `WebViewControl` and `ProgressBarBorder` come from the XAML and are
            // used below.
            this.InitializeComponent();

            _viewModel = viewModel;
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _dispatcher = Application.Current.Dispatcher;
            _brirelorDataHelper = ServiceContainer.Instance.Resolve<IBrirelorDataHelper>();

            // Getting this here for quick responses on webView load
            var brirelorData = PrepareOnboardingJsonData();

            // Assigned before `AttachHandlers`, which subscribes to events on this handler.
            WebViewControl.WebViewMessageHandler = new OnboardingWebMessageHandler(WebViewControl.WebView, brirelorData);

            AttachHandlers();
        }

        /// <summary>
        /// Fills a new `BrirelorData` through the helper and returns it as JSON. It is called once
        /// in the constructor, so the page gets the values as they were when the window was
        /// created.
        /// </summary>
        private string PrepareOnboardingJsonData()
        {
            var brirelorData = new BrirelorData();
            _brirelorDataHelper.CollectGeneralInfo(brirelorData);

            return _brirelorDataHelper.SerializeAsJson(brirelorData);
        }

        /// <summary>
        /// When not forced, the close is cancelled if the page is ready and `RespondToCloseEvent`
        /// returns true. The window then closes only when the page sends `CloseWindowRequested`,
        /// which sets `_forcedClose`. If the page is not ready or returns false, the close proceeds
        /// at once.
        /// </summary>
        private void OnboardingWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_forcedClose)
            {
                return;
            }

            if (WebViewControl.WebViewIsReady() && WebViewControl.WebViewMessageHandler.RespondToCloseEvent())
            {
                // Wait response before close the window
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Every subscription here has a matching removal in `DeAttachHandlers`; any new event must
        /// be added to both.
        /// </summary>
        private void AttachHandlers()
        {
            Closing += OnboardingWindow_Closing;

            WebViewControl.WebViewSucceeded += WebViewControl_WebViewSucceeded;
            WebViewControl.WebViewFailed += WebViewControl_WebViewFailed;
            WebViewControl.WebViewMessageHandler.HideWindowRequested += OnHideWindowRequested;
            WebViewControl.WebViewMessageHandler.CloseWindowRequested += OnCloseWindowRequested;
            WebViewControl.WebViewMessageHandler.OpenTestNCRequested += OnOpenTestNCRequested;
            WebViewControl.WebViewMessageHandler.ShowWidgetRequested += OnShowWidgetRequested;
            WebViewControl.WebViewMessageHandler.OpenPreferencesRequested += OnOpenPreferencesRequested;
            WebViewControl.WebViewMessageHandler.OpenBrirelorAppRequested += OnOpenBrirelorAppRequested;
            WebViewControl.WebViewMessageHandler.ActiveCallsInfoRequested += OnActiveCallsInfoRequested;

            // ViewModel events
            _viewModel.OnboardingInfoManager.InfoReceived += HandleOnboardingInfoReceived;
            _viewModel.MicNCSwitched += HandleMicNcSwitched;
            _viewModel.SpeakerNCSwitched += HandleSpeakerNcSwitched;
            _viewModel.MicCallStarted += HandleMicCallStarted;
            _viewModel.SpeakerCallStarted += HandleSpeakerCallStarted;
            _viewModel.MicCallEnded += HandleMicCallEnded;
            _viewModel.SpeakerCallEnded += HandleSpeakerCallEnded;
        }

        /// <summary>
        /// Called from `OnClosed` so events raised after closing no longer reach the closed web
        /// view.
        /// </summary>
        private void DeAttachHandlers()
        {
            Closing -= OnboardingWindow_Closing;

            WebViewControl.WebViewSucceeded -= WebViewControl_WebViewSucceeded;
            WebViewControl.WebViewFailed -= WebViewControl_WebViewFailed;
            WebViewControl.WebViewMessageHandler.HideWindowRequested -= OnHideWindowRequested;
            WebViewControl.WebViewMessageHandler.CloseWindowRequested -= OnCloseWindowRequested;
            WebViewControl.WebViewMessageHandler.OpenTestNCRequested -= OnOpenTestNCRequested;
            WebViewControl.WebViewMessageHandler.ShowWidgetRequested -= OnShowWidgetRequested;
            WebViewControl.WebViewMessageHandler.OpenPreferencesRequested -= OnOpenPreferencesRequested;
            WebViewControl.WebViewMessageHandler.OpenBrirelorAppRequested -= OnOpenBrirelorAppRequested;
            WebViewControl.WebViewMessageHandler.ActiveCallsInfoRequested -= OnActiveCallsInfoRequested;

            // ViewModel events
            _viewModel.OnboardingInfoManager.InfoReceived -= HandleOnboardingInfoReceived;
            _viewModel.MicNCSwitched -= HandleMicNcSwitched;
            _viewModel.SpeakerNCSwitched -= HandleSpeakerNcSwitched;
            _viewModel.MicCallStarted -= HandleMicCallStarted;
            _viewModel.SpeakerCallStarted -= HandleSpeakerCallStarted;
            _viewModel.MicCallEnded -= HandleMicCallEnded;
            _viewModel.SpeakerCallEnded -= HandleSpeakerCallEnded;
        }

        /// <summary>
        /// Hides the progress bar that `OnContentRendered` showed, and centers the window now that
        /// the page has loaded.
        /// </summary>
        private void WebViewControl_WebViewSucceeded(object sender, EventArgs e)
        {
            CenterWindowOnScreen();
            ProgressBarBorder.Visibility = Visibility.Collapsed;
        }

        private void WebViewControl_WebViewFailed(object sender, string errorMessage)
        {
            // Set before raising and closing so the Closing handler does not cancel this close.
            _forcedClose = true;
            // Raised while the window is still open, before `Close()`.
            OpenWindowFailed?.Invoke(this, EventArgs.Empty);
            Close();
        }

        /// <summary>
        /// The info manager may raise this off the UI thread. `Invoke` runs the same load
        /// synchronously on the captured dispatcher; otherwise it runs inline. Both branches match
        /// the load in `OnContentRendered`.
        /// </summary>
        private void HandleOnboardingInfoReceived(object sender, EventArgs e)
        {
            if (_dispatcher != Dispatcher.CurrentDispatcher)
            {
                _dispatcher.Invoke(() =>
                {
                    WebViewControl.HtmlContent = _viewModel.OnboardingInfoManager.Content;
                    WebViewControl.StartProcessing();
                });
            }
            else
            {
                WebViewControl.HtmlContent = _viewModel.OnboardingInfoManager.Content;
                WebViewControl.StartProcessing();
            }
        }

        /// <summary>
        /// The NC switch and call handlers below pass the view model's values into the page
        /// unchanged through the message handler.
        /// </summary>
        private void HandleMicNcSwitched(object sender, bool state)
        {
            WebViewControl.WebViewMessageHandler.RespondToMicNCStateChangedEvent(state);
        }

        private void HandleSpeakerNcSwitched(object sender, bool state)
        {
            WebViewControl.WebViewMessageHandler.RespondToSpeakerNCStateChangedEvent(state);
        }

        private void HandleMicCallStarted(object sender, CallStartedArgs e)
        {
            WebViewControl.WebViewMessageHandler.RespondToMicCallStartEvent(e.DisplayName, e.IsFirstCall);
        }

        private void HandleSpeakerCallStarted(object sender, CallStartedArgs e)
        {
            WebViewControl.WebViewMessageHandler.RespondToSpeakerCallStartEvent(e.DisplayName, e.IsFirstCall);
        }

        private void HandleMicCallEnded(object sender, string displayName)
        {
            WebViewControl.WebViewMessageHandler.RespondToMicCallEndEvent(displayName);
        }

        private void HandleSpeakerCallEnded(object sender, string displayName)
        {
            WebViewControl.WebViewMessageHandler.RespondToSpeakerCallEndEvent(displayName);
        }

        /// <summary>
        /// Centers on the primary screen using the web view border's size, not the window's. For
        /// example, a 1920×1080 screen with an 800×600 border gives Left 560 and Top 240.
        /// </summary>
        private void CenterWindowOnScreen()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            this.Left = (screenWidth / 2) - (WebViewControl.WebViewBorder.Width / 2);
            this.Top = (screenHeight / 2) - (WebViewControl.WebViewBorder.Height / 2);
        }

        /// <summary>
        /// `Hide()` keeps the window and all its subscriptions alive; only `Close()` detaches them.
        /// </summary>
        private void OnHideWindowRequested(object sender, EventArgs e)
        {
            Hide();
        }

        private void OnCloseWindowRequested(object sender, EventArgs e)
        {
            // Skips the close round trip with the page, since this request comes from the page
            // itself.
            _forcedClose = true;
            Close();
        }

        /// <summary>
        /// This and the following request handlers only pass the page's request to the view model.
        /// </summary>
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

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The bar stays visible until `WebViewSucceeded` collapses it. On failure the window
            // closes instead.
            ProgressBarBorder.Visibility = Visibility.Visible;

            // Content may already have arrived before the window rendered; signed out, offline or
            // on the error page none comes, and Content is the built-in no-internet page. Otherwise
            // loading starts later from HandleOnboardingInfoReceived.
            if (_viewModel.OnboardingInfoManager.IsInfoReceived || _accountManager.State != AccountManagerState.LoggedIn)
            {
                WebViewControl.HtmlContent = _viewModel.OnboardingInfoManager.Content;
                WebViewControl.StartProcessing();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The web view is closed before handlers are detached and before the base class raises
            // `Closed`.
            WebViewControl.Close();
            DeAttachHandlers();

            _logger.LogInfo(nameof(OnClosed));
            base.OnClosed(e);
        }
    }
}
