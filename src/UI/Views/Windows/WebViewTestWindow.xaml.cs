/*
 * A borderless, fully transparent WPF window that starts a WebView2 control and loads a small
 * static HTML page. After the window's content renders, OnContentRendered records the start tick
 * and begins initialization with the environment from WebViewHelper.Instance.
 * CoreWebView2InitCompleted uses that tick to log the duration, stores whether initialization
 * succeeded and hides the window. Initialization exceptions get diagnostic data attached and are
 * sent as warnings. A window-message hook logs session-end and close messages, and OnClosed
 * disposes the WebView on its first call only.
 */
using System;
using System.Windows;
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Services;
using Microsoft.Web.WebView2.Core;
using Sentry;
using Shared.Interops;
using ILogger = Brirelor.Common.Abstractions.ILogger;

namespace Brirelor.UI.Views.Windows;

public partial class WebViewTestWindow : Window
{
    /// <summary>
    /// OnClosed increments this with Interlocked, so disposal runs only when the result is 1; any
    /// higher value is logged as a warning.
    /// </summary>
    private int _webViewDisposed;
    private const bool _hide = true;
    private readonly ILogger _logger;
    private int _webViewInitTicks;
    /// <summary>
    /// Stays null until the completion event fires, then holds its IsSuccess value; OnClosed logs
    /// it, so null there means the event never arrived.
    /// </summary>
    private bool? _coreWebView2InitCompleted;

    private string _content = @"
<html>
<head>
    <meta charset=""utf-8"" />
</head>
<body>
    <div>
        <span>Blank Page</span>
    </div>
</body>

</html>";

    public WebViewTestWindow()
    {
        InitializeComponent();

        Title = nameof(WebViewTestWindow);

        _logger = LogWrapper.GetLogger(nameof(WebViewTestWindow));

        // Together these keep the window invisible and unfocused; zero opacity relies on
        // AllowsTransparency, which WPF only permits with WindowStyle.None.
        ShowInTaskbar = false;
        AllowsTransparency = true;
        Opacity = 0;
        WindowStyle = WindowStyle.None;
        ShowActivated = false;
        // Subscribed here, before OnContentRendered starts initialization, so the completion event
        // has a handler when it fires.
        WebView.CoreWebView2InitializationCompleted += CoreWebView2InitCompleted;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The HWND exists only from this point on, so the message hook cannot be attached in the
        // constructor.
        if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource source)
        {
            source.AddHook(WebTestWindowHook);
        }
    }

    /// <summary>
    /// The hook only logs: it always returns zero and never sets handled, so every message
    /// continues through normal processing.
    /// </summary>
    private IntPtr WebTestWindowHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        string msgName = null;
        try
        {
            if (msg == SafeNativeMethods.User32.WM_QUERYENDSESSION)
            {
                msgName = "WM_QUERYENDSESSION";
                _logger.LogInfo($"{nameof(SafeNativeMethods.User32.WM_QUERYENDSESSION)}:0x{lParam.ToInt64():X}");
            }
            else if (msg == SafeNativeMethods.User32.WM_ENDSESSION)
            {
                msgName = "WM_ENDSESSION";
                _logger.LogInfo($"{nameof(SafeNativeMethods.User32.WM_ENDSESSION)}:0x{lParam.ToInt64():X}");
            }
            else if (msg == SafeNativeMethods.User32.WM_CLOSE)
            {
                msgName = "WM_CLOSE";
                _logger.LogInfo($"{nameof(SafeNativeMethods.User32.WM_CLOSE)}:0x{lParam.ToInt64():X}");
            }
        }
        catch (Exception ex)
        {
            // If the exception came before any message matched, the raw message number is recorded
            // instead, e.g. "msg:16".
            msgName ??= $"msg:{msg}";
            ex.Data[nameof(msg)] = msgName;
            SentrySdk.CaptureException(ex);
            _logger.LogError(ex);
        }

        return IntPtr.Zero;
    }

    private void CoreWebView2InitCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // TickCount difference in milliseconds since OnContentRendered stored the start, e.g.
        // start 1000 and completion 1850 give 850.
        var initDuration = (Environment.TickCount - _webViewInitTicks);
        _logger.LogInfo($"{nameof(CoreWebView2InitCompleted)} - duration:{initDuration}, IsSuccess:{e.IsSuccess}");
        if (e.IsSuccess)
        {
            _coreWebView2InitCompleted = true;
            WebView.CoreWebView2.NavigateToString(_content);
        }
        else
        {
            _coreWebView2InitCompleted = false;
        }

        // The window is hidden on both success and failure.
        Hide();
    }

    /// <summary>
    /// Because this override is async void, nothing awaits it, so initialization failures are
    /// caught and reported here.
    /// </summary>
    protected override async void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);

        var stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        try
        {
            _webViewInitTicks = Environment.TickCount;
            // Uses the environment held by WebViewHelper.Instance; completion is reported both by
            // this await and by CoreWebView2InitCompleted.
            await WebView.EnsureCoreWebView2Async(WebViewHelper.Instance);
            stopwatch.Stop();
        }
        catch (System.IO.FileNotFoundException ex)
        {
            stopwatch.Stop();
            // This should never happen; report to Sentry that we couldn't load the CoreWebView2Environment.
            ex.Data["duration"] = $"{stopwatch.ElapsedMilliseconds} mls";
            ex.Data["WebView2_version"] = WebViewHelper.GetWebview2Version();
            ex.Data["FileName"] = ex.FileName;
            SentryHelper.SendWarning(ex, ex.Message, _logger);
            ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, $"Initializing Webview2 Helper Window - {ex.Message}");
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            // This should never happen, but let's catch anything as well.
            ex.Data["CoreWebView2Environment"] = WebViewHelper.GetProcessDetails();
            ex.Data["duration"] = $"{stopwatch.ElapsedMilliseconds} mls";
            ex.Data["BrirelorCount"] = System.Diagnostics.Process.GetProcessesByName("Brirelor").Length;
            ex.Data["WebView2_version"] = WebViewHelper.GetWebview2Version();
            SentryHelper.SendWarning(ex, ex.Message, _logger);
            ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, $"Initializing Webview2 Helper Window - {ex.Message}");
        }
        finally
        {
            _logger.LogInfo($"{nameof(WebView.EnsureCoreWebView2Async)} Duration:{stopwatch.ElapsedMilliseconds} milliseconds");
            _logger.LogInfo(WebViewHelper.GetProcessDetails());
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // thread safe condition
        if (System.Threading.Interlocked.Increment(ref _webViewDisposed) == 1)
        {
            // The handler is detached before disposal so the completion event no longer reaches
            // this window.
            WebView.CoreWebView2InitializationCompleted -= CoreWebView2InitCompleted;
            try
            {
                _logger.LogInfo($"{nameof(_coreWebView2InitCompleted)}:{_coreWebView2InitCompleted}");
                WebView.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
            }
        }
        else
        {
            // Reached on a second or later call, where the counter reads 2 or more.
            _logger.LogWarning($"WebViewDisposed: {_webViewDisposed}");
        }

        _logger.LogInfo($"{nameof(OnClosed)}");
    }
}
