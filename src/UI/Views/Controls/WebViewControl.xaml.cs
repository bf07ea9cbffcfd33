/*
 * Hosts a WebView2 that shows locally supplied HTML and sizes itself to the page. StartProcessing
 * initializes the core in a shared environment, then ProcessWebView hooks crash and popup
 * handling, injects script through WebViewMessageHandler, turns off browser chrome and calls
 * NavigateWebView. NavigateWebView routes requests for an internal host to WebResourceRequested,
 * which serves HtmlContent and bundled fonts. When navigation completes, the page's scroll size,
 * scaled by the system text scale factor, sets the border size, and WebViewSucceeded or
 * WebViewFailed reports the outcome. The _webViewDisposed counter, raised by Close, makes later
 * steps stop instead of touching a disposed view.
 */
using Brirelor.AppHelper;
using Brirelor.WebView;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Brirelor.Common.Abstractions;
using Microsoft.Web.WebView2.Core;
using WindowsUI = Windows.UI.ViewManagement;
using WindowsStorage = Windows.Storage;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for WebViewControl.xaml
    /// </summary>
    public partial class WebViewControl : UserControl {
        private readonly ILogger _logger;
        /// <summary>
        /// Incremented by every Close call; any value above zero means the view is closed, and only
        /// the first increment disposes it.
        /// </summary>
        private int _webViewDisposed;
        /// <summary>
        /// Tick count taken just before core initialization, so CoreWebView2InitCompleted can log
        /// how long it took.
        /// </summary>
        private int _webViewInitTicks;
        /// <summary>
        /// Counter that lets NavigateWebView register its filter and navigate only on its first
        /// call.
        /// </summary>
        private int _navigateWebView;
        private string _parentWindowName;
        public event EventHandler WebViewSucceeded;
        public event EventHandler<string> WebViewFailed;
        /// <summary>
        /// Markup returned for the top-level document request; it must be set before navigation,
        /// because the response is built from its UTF-8 bytes.
        /// </summary>
        public string HtmlContent { get; set; }
        /// <summary>
        /// Must be assigned before initialization completes, because ProcessWebView calls
        /// InjectScript on it.
        /// </summary>
        public IWebViewMessageHandler WebViewMessageHandler;
        /// <summary>
        /// Set once both size scripts have run, even when their results cannot be parsed.
        /// </summary>
        public bool IsNavigationCompleted = false;

        public WebViewControl() {
            InitializeComponent();
            _logger = LogWrapper.GetLogger(nameof(WebViewControl));
            // These handlers go on the WPF control, which exists before the core does; core-level
            // handlers are added later in ProcessWebView.
            AttachHandlers();
        }

        public void NavigateWebView() {

            _logger.LogInfo(_parentWindowName + " NavigateWebView start...");

            // Subscribing the handler a second time would answer each request twice, so only the
            // first call gets past this counter.
            if (Interlocked.Increment(ref _navigateWebView) == 1) {
                // The filter matches any scheme on the internal host, so the navigation below and
                // all its subresources are answered by WebResourceRequested.
                WebView.CoreWebView2.AddWebResourceRequestedFilter("*://internallocal.brirelor*", CoreWebView2WebResourceContext.All);
                WebView.CoreWebView2.WebResourceRequested += WebResourceRequested;
                WebView.CoreWebView2.Navigate("https://internallocal.brirelor");
            }
        }

        /// <summary>
        /// Returns false before the core exists or once Close has run.
        /// </summary>
        public bool WebViewIsReady() {

            if (WebView == null || WebView.CoreWebView2 == null || _webViewDisposed > 0) {
                return false;
            }

            return true;
        }

        public async void StartProcessing() {

            // The parent window name prefixes every later log line from this control.
            _parentWindowName = Window.GetWindow(this).Name;

            if (_webViewDisposed > 0) {
                string msg = "WebView is disposed. Stop initialization...";
                _logger.LogWarning(_parentWindowName + " " + msg);
                WebViewFailed?.Invoke(this, msg);
                return;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();

            try {
                _webViewInitTicks = Environment.TickCount;
                // The awaited call creates the core in the shared environment; the disposal check
                // in ProcessWebView covers a Close that lands during this await.
                await WebView.EnsureCoreWebView2Async(WebViewHelper.Instance);
                ProcessWebView();
            } catch (ObjectDisposedException ex) when ((ex.ObjectName == "WebView" || ex.ObjectName == "CoreWebView2") && _webViewDisposed > 0) {
                _logger.LogInfo(_parentWindowName + " " + ex.Message);
            } catch (InvalidOperationException ex) when (_webViewDisposed > 0) {
                _logger.LogInfo(_parentWindowName + " " + ex.Message);
            } catch (COMException ex) when (_webViewDisposed > 0 && ex.HResult == -2147467260) {
                _logger.LogInfo(_parentWindowName + " " + ex.Message);
            } catch (Exception ex) {
                ex.Data["_webViewDisposed"] = _webViewDisposed.ToString();
                ex.Data["BrirelorCount"] = Process.GetProcessesByName("Brirelor").Length;
                ex.Data["WebView2_version"] = WebViewHelper.GetWebview2Version();
                ex.Data["ParentWindow"] = _parentWindowName;
                SentryHelper.SendWarning(ex, ex.Message, _logger);
                WebViewFailed?.Invoke(this, ex.Message);
            } finally {
                sw.Stop();
                _logger.LogInfo($"{_parentWindowName} EnsureCoreWebView2Async Duration: {sw.ElapsedMilliseconds} milliseconds");
            }
        }

        /// <summary>
        /// Repeated calls only log the counter value. Handlers are detached before disposal, and an
        /// error while disposing is logged rather than thrown.
        /// </summary>
        public void Close() {
            if (Interlocked.Increment(ref _webViewDisposed) == 1) {
                DeAttachHandlers();
                try {
                    WebView?.Dispose();
                } catch (Exception ex) {
                    _logger.LogError(ex);
                }
            } else {
                _logger.LogWarning($"{_parentWindowName} WebViewDisposed: {_webViewDisposed}");
            }
            _logger.LogInfo(_parentWindowName + " WebView closed");
        }

        private void CoreWebView2InitCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e) {

            // Int subtraction of tick counts still gives the right span if the counter wraps
            // between the two reads.
            int duration = Environment.TickCount - _webViewInitTicks;

            if (e.IsSuccess) {
                _logger.LogInfo($"{_parentWindowName} CoreWebView2 initialization successfully completed, duration:{duration}");
            } else {
                _logger.LogError($"{_parentWindowName} CoreWebView2 initialization failed, duration:{duration} \n + {e.InitializationException}");
            }
        }

        private void ProcessWebView() {

            // Initialization can finish without a core, or Close can run during the await; both
            // cases stop here without raising WebViewFailed.
            if (WebView == null || WebView.CoreWebView2 == null) {
                _logger.LogWarning($"{_parentWindowName} CoreWebView2 initialization failed. The object reference is null. Stop processing...");
                return;
            }

            if (_webViewDisposed > 0) {
                _logger.LogWarning($"{_parentWindowName} WebView is disposed. Stop processing...");
                return;
            }

            WebView.CoreWebView2.ProcessFailed += ProcessFailed;

            WebViewMessageHandler.InjectScript();

            _logger.LogInfo("Version: " + WebView.CoreWebView2.Environment?.BrowserVersionString + ", UserDataFolder: " +
                            WebView.CoreWebView2.Environment?.UserDataFolder + ".");

            WebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            // These settings are applied before NavigateWebView, so they are already in effect
            // when the first page loads.
            WebView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;

            NavigateWebView();
        }

        private void WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e) {

            _logger.LogInfo($"{_parentWindowName} WebResourceRequested. Context: {e.ResourceContext}, Uri: {e.Request.Uri}.");

            try {
                // The document request gets HtmlContent with status 200, font requests are mapped
                // onto bundled resources, and anything else gets a 404. An exception while
                // building any response becomes a 500 plus a warning report.
                if (e.ResourceContext == CoreWebView2WebResourceContext.Document) {
                    Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(HtmlContent));
                    CoreWebView2WebResourceResponse response = WebViewHelper.Instance.CreateWebResourceResponse(stream, 200, "OK", "");
                    e.Response = response;
                } else if (e.ResourceContext == CoreWebView2WebResourceContext.Font) {
                    try {
                        // The request path is appended to the font folder under /Resources, so a
                        // path of /a.woff becomes that folder followed by /a.woff; a resource that
                        // cannot be read lands in the inner catch and becomes a 404.
                        var fullPath = $"/Resources/GTWalsheimPro{new Uri(e.Request.Uri).AbsolutePath}";
                        var res = Application.GetResourceStream(new Uri(fullPath, UriKind.Relative));
                        CoreWebView2WebResourceResponse response = WebViewHelper.Instance.CreateWebResourceResponse(res.Stream, 200, "OK", "");
                        e.Response = response;
                    } catch (Exception exp) {
                        _logger.LogError($"{_parentWindowName} WebResourceRequested: Request Uri: {e.Request.Uri}, Exception: {exp}");
                        e.Response = WebViewHelper.Instance.CreateWebResourceResponse(null, 404, "Not Found", "");
                    }
                } else {
                    e.Response = WebViewHelper.Instance.CreateWebResourceResponse(null, 404, "Not Found", "");
                }
            } catch (Exception ex) {
                ex.Data["BrirelorCount"] = Process.GetProcessesByName("Brirelor").Length;
                ex.Data["ParentWindow"] = _parentWindowName;
                _logger.LogError($"{_parentWindowName} WebResourceRequested Exception: {ex}");
                e.Response = WebViewHelper.Instance.CreateWebResourceResponse(null, 500, "Internal Server Error", "");
                SentryHelper.SendWarning(ex, "WebResourceRequested handler issue.", _logger);
            }
        }

        /// <summary>
        /// A closed view or a failed navigation raises WebViewFailed and skips sizing, so
        /// WebViewSucceeded fires only after the size has been set.
        /// </summary>
        private async void NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e) {
            if (_webViewDisposed > 0) {
                string msg = "NavigationCompleted. WebViewDisposed";
                _logger.LogWarning(_parentWindowName + " " + msg);
                WebViewFailed?.Invoke(this, msg);
                return;
            }

            if (!e.IsSuccess) {
                string msg = $"NavigationCompleted. WebErrorStatus: {e.WebErrorStatus}";
                _logger.LogError(_parentWindowName + " " + msg);
                WebViewFailed?.Invoke(this, msg);
                return;
            }

            _logger.LogInfo(_parentWindowName + " CoreWebView2 NavigationCompleted.");

            string widthString;
            string heightString;

            try {
                // ExecuteScriptAsync returns the result as JSON, so a number comes back as plain
                // digits, such as 812, that double.TryParse can read.
                widthString = await WebView.ExecuteScriptAsync("document.body.scrollWidth");
                heightString = await WebView.ExecuteScriptAsync("document.body.scrollHeight");
            } catch (InvalidOperationException ex) {
                _logger.LogError(ex, _parentWindowName + " Execution of the provided script in the top level document of the WebView2 failed.");
                WebViewFailed?.Invoke(this, ex.Message);
                return;
            }

            IsNavigationCompleted = true;

            if (!double.TryParse(widthString, out double width)) {
                _logger.LogError(_parentWindowName + " Unable to get document.body.scrollWidth");
                // Falls back to the control's maximum size so the border still gets a value.
                width = WebView.MaxWidth;
            }

            if (!double.TryParse(heightString, out double height)) {
                _logger.LogError(_parentWindowName + " Unable to get document.body.scrollHeight");
                height = WebView.MaxHeight;
            }

            var uiSettings = new WindowsUI.UISettings();
            var factor = uiSettings.TextScaleFactor;

            // Scaling by the text scale factor keeps the border in step with enlarged system text:
            // a 400 by 300 page at factor 1.25 gives a 500 by 375 border.
            WebViewBorder.Width = width * factor;
            WebViewBorder.Height = height * factor;

            WebViewSucceeded?.Invoke(this, EventArgs.Empty);
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e) {
            _logger.LogInfo(_parentWindowName + " Web browser opening request from onboarding window. URI: " + e.Uri);
            // Marking the request handled stops WebView2 from opening its own window; the URI goes
            // to Helpers.OpenUrl instead.
            e.Handled = true;
            Helpers.OpenUrl(e.Uri);
        }

        private void AttachHandlers() {
            WebView.CoreWebView2InitializationCompleted += CoreWebView2InitCompleted;
            WebView.NavigationCompleted += NavigationCompleted;
        }

        private void ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e) {

            string errMsg = $"WebviewControl Process Failed - " +
                            $"ExitCode:{e.ExitCode}, " +
                            $"ProcessDescription:{e.ProcessDescription}, " +
                            $"ProcessFailedKind:{e.ProcessFailedKind}, " +
                            $"Reason:{e.Reason}";

            SentryHelper.SendWarning(new Exception(errMsg), errMsg, _logger);

            // Close runs before WebViewFailed is raised, so listeners see a control that is
            // already marked closed.
            Close();

            WebViewFailed?.Invoke(this, errMsg);
        }

        private void DeAttachHandlers() {
            WebView.CoreWebView2InitializationCompleted -= CoreWebView2InitCompleted;
            WebView.NavigationCompleted -= NavigationCompleted;
            // The core is null when Close runs before initialization finished, and in that case
            // its handlers were never attached.
            if (WebView.CoreWebView2 != null) {
                WebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                WebView.CoreWebView2.ProcessFailed -= ProcessFailed;
            }
        }
    }
}
