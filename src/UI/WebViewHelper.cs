/*
 * Creates the application's single WebView2 environment the first time Instance is read. It uses a
 * runtime folder beside the executable when one exists, and the app's local folder for user data.
 * Creation is synchronous for the caller but keeps the UI message loop pumping. A failure is
 * reported and leaves Instance null. The remaining methods produce diagnostic strings and log
 * browser process changes.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Services;
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using DryIoc;
using Shared.Helpers;

namespace Brirelor.UI
{
    public class WebViewHelper
    {
        /// <summary>
        /// Lazy's default mode runs the factory once and caches its result, including null.
        /// CreateEnvironment catches its own exceptions, so no exception is cached.
        /// </summary>
        private static Lazy<CoreWebView2Environment> s_environment =
          new Lazy<CoreWebView2Environment>(() => CreateEnvironment());

        public static CoreWebView2Environment Instance => s_environment.Value;
        private static Lazy<ILogger> s_lazyLogger = new Lazy<ILogger>(() => LogWrapper.GetLogger("WebViewHelper"));

        private static ILogger s_logger => s_lazyLogger.Value;

        /// <summary>
        /// The output is the process count, then one line per process in the form "id(kind) -
        /// command line". Any failure, including a null Instance, ends the text with the exception
        /// message.
        /// </summary>
        public static string GetProcessDetails()
        {
            StringBuilder res = new StringBuilder();
            try
            {
                var processInfos = Instance.GetProcessInfos();
                res.Append(processInfos.Count);
                foreach (var process in processInfos)
                {
                    res.AppendLine();
                    res.Append($"{process.ProcessId}({process.Kind}) - {SystemInfo.GetCmdLineArgs(process.ProcessId)}");
                }
            } catch (Exception ex)
            {
                res.AppendLine(ex.Message);
            }

            return res.ToString();
        }

        public static string GetWebview2Version()
        {
            // Only the bundled runtime is checked; a runtime installed on the machine is not.
            string path = AppDomain.CurrentDomain.BaseDirectory + "WebView2\\msedgewebview2.exe";
            if (!File.Exists(path))
            {
                s_logger.LogError($"{path} is missing, Webview2 is not installed");
                return "missing";
            }
            
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;
        }

        private static CoreWebView2Environment CreateEnvironment()
        {
            CoreWebView2Environment environment = null;
            string webview2Folder = AppDomain.CurrentDomain.BaseDirectory + "WebView2\\";
            // Without the fixed runtime beside the app, the runtime installed on the machine is used.
            if (!Directory.Exists(webview2Folder))
            {
                webview2Folder = null;
            }
            
            System.Diagnostics.Stopwatch sp = new System.Diagnostics.Stopwatch();
            sp.Start();
            try
            {
                Task<CoreWebView2Environment> creation;
                if (ServiceContainer.Instance.Resolve<IInternalConfigHelper>().UIAutomationEnabled != true)
                {
                    creation = CoreWebView2Environment.CreateAsync(webview2Folder, EnvHelper.BrirelorAppLocalFolder);
                }
                else
                {
                    // Only with UI automation enabled does the browser open a remote debugging
                    // port on 8081.
                    creation = CoreWebView2Environment.CreateAsync(webview2Folder, EnvHelper.BrirelorAppLocalFolder, new CoreWebView2EnvironmentOptions("--remote-debugging-port=8081"));
                }

                // The creation completes through the message loop of the thread that first reads
                // Instance (the UI thread), so that loop keeps running while it waits.
                DispatcherFrame frame = new DispatcherFrame();
                // The continuation runs on the thread pool and ends the frame whether the task
                // succeeds, faults or is cancelled.
                creation.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                // PushFrame blocks here but keeps processing messages until the frame's Continue
                // becomes false.
                Dispatcher.PushFrame(frame);
                // A faulted creation rethrows here as an AggregateException and is handled by the
                // catch below.
                environment = creation.Result;

                if (environment is null)
                {
                    SentryHelper.SendWarning(new Exception("CoreWebView2Environment.CreateAsync returned null"), "CoreWebView2Environment.CreateAsync returned null", s_logger);
                }
                else
                {
                    s_logger.LogInfo("Version:" + environment.BrowserVersionString + " UserDataFolder:" + environment.UserDataFolder);

                    // These handlers only write logs. A change in the process list logs a fresh
                    // snapshot of all processes.
                    environment.ProcessInfosChanged += ProcessInfosChangedHandler;
                    environment.BrowserProcessExited += BrowserProcessExitedHandler;
                }
            }
            catch(Exception e)
            {
                SentryHelper.SendWarning(e, e.Message, s_logger);
            }
            finally
            {
                sp.Stop();
                // The duration is logged whether creation succeeded or failed.
                s_logger.LogInfo($"Duration:{sp.ElapsedMilliseconds} milliseconds");
            }
            return environment;
        }

        private static void BrowserProcessExitedHandler(object sender, CoreWebView2BrowserProcessExitedEventArgs e)
        {
            s_logger.LogInfo($"BrowserProcessExitedHandler:{e.BrowserProcessId} {e.BrowserProcessExitKind}");
        }

        private static void ProcessInfosChangedHandler(object sender, object e)
        {
            PrintWebViewProcessInfo(s_logger);
        }

        private static void PrintWebViewProcessInfo(ILogger logger)
        {
            // The log line is the count, then " : id(kind)" for each process in ascending id
            // order, for example "2 : 1200(Browser) : 1304(Renderer)".
            var res = Instance.GetProcessInfos();
            StringBuilder sb = new StringBuilder();
            sb.Append(res.Count);
            foreach (var process in res.OrderBy(x => x.ProcessId))
            {
                sb.Append($" : {process.ProcessId}({process.Kind})");
            }
            logger.LogInfo(sb.ToString());
        }
    }
}
