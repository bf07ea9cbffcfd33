/*
 * Downloads an update package into a PKG folder under the app's local folder, checks its
 * signature, and launches it as an installer. StartDownload picks the target path, then starts at
 * once in manual mode or when the file is already on disk; otherwise it queues a task that waits a
 * random delay first. StartDownloadInner uses State under a lock to allow a single download at a
 * time. OnDownloadCompleted sets State from the result and the signature check, then either raises
 * DownloadFinished through FinishProcessing or queues another attempt while retries remain. Once a
 * package is ready, PrepareUpdate must succeed before Update starts the installer process.
 */
using DryIoc;
using Brirelor.Analytics;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Windows;
using Shared.Analytics;
using Shared.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DownloadProgressWindow = Brirelor.UI.Views.Windows.DownloadProgressWindow;

namespace Brirelor.AppHelper
{
    public class AppUpdater : IAppUpdater, IDisposable
    {
        /// <summary>
        /// Selects which PKG folder files DeleteFiles removes; the current package path is kept or
        /// judged by age.
        /// </summary>
        private enum FilesToDelete
        {
            AllButCurrent,
            KeepLastTwo,
        }

        public const string PkgDir = "PKG";
        private readonly string _pkgDirPath;
        private readonly ILogger _logger;
        private readonly int _downloadRetryCountConfig;
        private readonly TimeSpan _downloadStartTimeSpan;
        private readonly Dispatcher _dispatcher;
        private readonly Random _random;

        /// <summary>
        /// Counts download attempts and is raised once per StartDownloadInner call;
        /// OnDownloadCompleted queues a retry while it is at most _downloadRetryCountConfig. With a
        /// config of 3, failed attempts 1 to 3 are retried and the fourth ends processing.
        /// </summary>
        private int _downloadRetryCount;
        private string _pkgFilePath;
        private string _pkgUrl;
        private bool _manual;
        private Task _downloadTask;
        private DownloadProgressViewModel _downloadProgressViewModel;
        private DownloadProgressWindow _downloadProgressWindow;
        /// <summary>
        /// Set to wake a queued task early from its startup delay, and reset by each new queue
        /// request.
        /// </summary>
        private AutoResetEvent _autoResetEvent;
        private CancellationTokenSource _taskCancellationTokenSource { get; set; }
        private ProcessStartInfo _updateProcessStartInfo;
        private Process _updateProc;


        public UpdaterState State { get; private set; }
        public InstallationLevelType InstallationLevel { get; set; }

        public event EventHandler<AppUpdaterArgs> DownloadFinished;


        public AppUpdater(
            int downloadRetryCount,
            TimeSpan downloadStartTimeSpan,
            Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _manual = false;
            // Seeded with the current second, so only 60 seeds are possible; it is used only to
            // spread out the download start delay.
            _random = new Random(DateTime.Now.Second);
            _logger = LogWrapper.GetLogger("BrirelorUpdate");

            State = UpdaterState.Idle;
            InstallationLevel = InstallationLevelType.User;

            _downloadRetryCountConfig = downloadRetryCount;
            _downloadRetryCount = 0;
            _downloadStartTimeSpan = downloadStartTimeSpan;
            _pkgDirPath = Path.Combine(EnvHelper.BrirelorAppLocalFolder, PkgDir);
            _autoResetEvent = new AutoResetEvent(false);
            _downloadTask = null;

            if (!Directory.Exists(_pkgDirPath))
            {
                Directory.CreateDirectory(_pkgDirPath);
            }
        }


        public string PkgFilePath => _pkgFilePath;

        /// <summary>
        /// Cancels the queued task's token first; the view model's download is cancelled only if
        /// one exists. Clearing the view model makes the next StartDownloadInner create a fresh
        /// one.
        /// </summary>
        public void CancelDownload()
        {
            try
            {
                _taskCancellationTokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when canceling download");
            }

            if (_downloadProgressViewModel == null)
            {
                State = UpdaterState.DownloadCanceled;
                return;
            }

            try
            {
                // The cancelled download reports to nobody, so its end cannot touch a newer package.
                _downloadProgressViewModel.DownloadCompleted -= OnDownloadCompleted;
                _downloadProgressViewModel.CancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when canceling download, (downloadProgressVM)");
            }

            _downloadProgressViewModel = null;
            State = UpdaterState.DownloadCanceled;
        }

        public void Dispose()
        {
            CancelDownload();
            cleanUpProcHandlers();
        }

        /**
         * @brief Download package to local PKG dir.
         * @param[in] pkgUrl is package url to download
         * @param[in] manual Set to true to show the download progress window
         */
        public void StartDownload(string pkgUrl, bool manual)
        {
            // A null URL leaves the path, mode and state unchanged.
            if (!UpdatePkgFilePath(pkgUrl))
            {
                return;
            }

            _logger.LogInfo(string.Format("StartDownload(). pkgFilePath: {0}, manual: {1}.", _pkgFilePath, manual));

            _manual = manual;
            if (_manual)
            {
                // Puts the counter above the limit so that, after the increment in
                // StartDownloadInner, a failed manual download finishes at once. With a config of
                // 3, the count becomes 5 and 5 > 3 stops retries.
                _downloadRetryCount = _downloadRetryCountConfig + 1;
                // A download already running is only shown in the progress window, not started a
                // second time.
                if (State == UpdaterState.DownloadInProgress)
                {
                    ViewDownloadProgressWindow();
                }
                else
                {
                    StartDownloadInner();
                }
                return;
            }

            // When the file already exists, the event releases any queued task that is waiting,
            // and the file is checked at once instead of after the delay.
            if (File.Exists(_pkgFilePath))
            {
                _autoResetEvent.Set();
                StartDownloadInner();
            }
            else
            {
                QueueDownLoad();
            }
        }

        public bool PrepareUpdate()
        {
            _logger.LogInfo("Preparing update...");
            // Clearing the start info makes a later Update stop at its assert instead of running a
            // stale command.
            if (!File.Exists(_pkgFilePath))
            {
                _logger.LogError("The file: '" + _pkgFilePath + "' does not exist.");
                _updateProcessStartInfo = null;
                return false;
            }

            var exeOrMSI = new StringBuilder();
            // Named from the current file time and used only as the msiexec verbose log.
            var logFile = Path.Combine(
                Path.GetTempPath(),
                DateTime.Now.ToFileTime() + @".log");
            // Compares the extension without regard to case; every other extension, including
            // none, is run through msiexec.
            bool isEXE = String.Compare(@".exe", Path.GetExtension(_pkgFilePath) ?? "", true) == 0;

            // Defaults for the MSI path: msiexec with no window and with standard error captured
            // for UpdateErrorDataHandler.
            _updateProcessStartInfo = new ProcessStartInfo
            {
                FileName = "msiexec",
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };

            if (isEXE)
            {
                var upgradelogFile = Path.Combine(EnvHelper.BrirelorAppLogFolder, DateTime.Now.ToFileTime() + @"_upgrade.log");
                _updateProcessStartInfo.FileName = _pkgFilePath;
                // The EXE gets passive, no-restart switches and writes its log to the app log
                // folder.
                exeOrMSI.AppendFormat("/passive /norestart /Log \"{0}\"", upgradelogFile);
                // A system-level EXE install requests elevation with runas, which needs
                // UseShellExecute set to true and so no redirected standard error.
                if (InstallationLevelType.System == InstallationLevel)
                {
                    _updateProcessStartInfo.UseShellExecute = true;
                    _updateProcessStartInfo.RedirectStandardError = false;
                    _updateProcessStartInfo.Verb = "runas";
                    exeOrMSI.Append(" INSTALLPERUSER=0");
                }
            }
            else
            {
                // For a package at PKG\\x.msi, the arguments become /i with the quoted package
                // path, /passive /norestart, and /L*V with the quoted temp log, which requests a
                // verbose msiexec log.
                exeOrMSI.AppendFormat(
                    "/i \"{0}\" /passive /norestart /L*V \"{1}\"",
                    _pkgFilePath, logFile);
            }

            _updateProcessStartInfo.Arguments = exeOrMSI.ToString();
            return true;
        }

        public void Update()
        {
            // Requires a successful PrepareUpdate first.
            if (_updateProcessStartInfo == null)
            {
                ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, "UpdateBrirelor called when _updateProcessStartInfo is null");
                return;
            }

            // Pending analytics events are sent with force before the installer starts.
            AnalyticsFactory.Instance.SubmitCachedEvents(force: true);

            _logger.LogInfo($"Start update process. FileName: {_updateProcessStartInfo.FileName}, UseShellExecute: {_updateProcessStartInfo.UseShellExecute}" +
                $", CreateNoWindow: {_updateProcessStartInfo.CreateNoWindow}, Verb: {_updateProcessStartInfo.Verb}, Arguments: {_updateProcessStartInfo.Arguments}");

            // Any previous installer process is detached and disposed before a new one replaces
            // it.
            if (_updateProc != null)
            {
                cleanUpProcHandlers();
            }
            _updateProc = new Process();
            _updateProc.StartInfo = _updateProcessStartInfo;
            // Without this, Process does not raise Exited, and UpdateExitedHandler would never
            // run.
            _updateProc.EnableRaisingEvents = true;
            _updateProc.Exited += UpdateExitedHandler;
            _updateProc.ErrorDataReceived += UpdateErrorDataHandler;

            _updateProc.Start();
            // BeginErrorReadLine needs redirected standard error, which the runas path turns off.
            if (_updateProcessStartInfo.RedirectStandardError)
            {
                _updateProc.BeginErrorReadLine();
            }
        }

        private void UpdateExitedHandler(object sender, EventArgs e)
        {
            // A zero exit code is ignored. Any other code is turned into its system message text
            // by Win32Exception and sent to Sentry, with the package file name stored under
            // "Version".
            var exitCode = (sender as Process)?.ExitCode;
            int exitCodeInt = exitCode.Value;
            if (exitCodeInt != 0)
            {
                string exitCodeError = new Win32Exception(exitCodeInt).Message;
                var ex = new Exception(exitCodeError)
                {
                    Data = { { "Version", Path.GetFileName(_pkgFilePath) } }
                };
                SentryHelper.SendError(
                    ex,
                    $"UpdateExitedHandler ({exitCodeInt})",
                    _logger);
                _logger.LogError($"UpdateExitedHandler : ({exitCodeInt}), {exitCodeError}");
            }
        }

        private void cleanUpProcHandlers()
        {
            if (_updateProc != null)
            {
                // Cancels the error read and removes the handlers only while the process is still
                // running; an exited process is just disposed.
                if (!_updateProc.HasExited)
                {
                    if (_updateProc.StartInfo.RedirectStandardError)
                    {
                        _updateProc.CancelErrorRead();
                    }
                    _updateProc.Exited -= UpdateExitedHandler;
                    _updateProc.ErrorDataReceived -= UpdateErrorDataHandler;
                }
                _updateProc.Dispose();
                _updateProc = null;
            }
        }

        private void UpdateErrorDataHandler(object sender, DataReceivedEventArgs error)
        {
            if (!string.IsNullOrWhiteSpace(error.Data))
            {
                _logger.LogError("______ Error _______ " + error.Data);
            }
        }

        /**
         * @brief Set PKG file pathname get remote pkg url file name and updates it in local dir
         * @param[in] pkgUrl remote fil to download
         */
        private bool UpdatePkgFilePath(string pkgUrl)
        {
            if (pkgUrl == null)
            {
                _logger.LogError("pkgUrl is null!");
                return false;
            }

            // Before the path changes, the PKG folder is pruned to its two newest files.
            DeleteFiles(FilesToDelete.KeepLastTwo);

            _pkgUrl = pkgUrl;

            // Path.GetFileName keeps the text after the last slash, so the local file takes the
            // URL's file name.
            var pkgFileName = Path.GetFileName(_pkgUrl);
            var pkgFilePath = Path.Combine(_pkgDirPath, pkgFileName);

            _logger.LogInfo("UpdatePkgFilePath(). pkgFileName: " + pkgFileName);
            // A different package resets the retry count and cancels the old download; on the
            // first call the path is null, so nothing is cancelled.
            if (_pkgFilePath != null && pkgFilePath != _pkgFilePath)
            {
                _downloadRetryCount = 0;
                CancelDownload();
            }

            _pkgFilePath = pkgFilePath;

            return true;
        }


        private bool CheckSign()
        {
            FileInfo fileInfo = null;
            long fileSize = -1;
            bool res = false;
            string criticalResult;
            string fileDelete = "";
            try
            {
                res = UpdateHelper.CheckForBrirelorSign(_pkgFilePath,
                    _logger,
                    out criticalResult,
                    out Shared.Interops.HRESULT hr);

                // For these three HRESULT values, the file's size is recorded and then the file is
                // deleted, so the next attempt downloads it again.
                if ((int)hr == -2146869232
                    || (int)hr == -2146762496
                    || (int)hr == -2146762749
                    )
                {
                    fileInfo = new FileInfo(_pkgFilePath);
                    fileSize = fileInfo.Length;
                    DeleteCurrentFile(out fileDelete);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, @"file:" + _pkgFilePath);
                criticalResult = exception.Message;
                res = false;
            }

            if (res)
            {
                return true;
            }

            // When the file was not measured before deletion, its size is read now if it still
            // exists; otherwise the size stays -1.
            if (fileInfo == null)
            {
                fileInfo = new FileInfo(_pkgFilePath);
                if (fileInfo.Exists)
                {
                    fileSize = fileInfo.Length;
                }
            }

            // Reported details look like " <result> [size:1048576] : File deleted", where the last
            // part is empty when no delete was tried.
            AnalyticsFactory.Instance.Report(
                    AnalyticEventComposer.UpdateErrorEvent(
                        Path.GetFileName(_pkgFilePath),
                        "pkg_sanity_error",
                        string.Format(" {0} [size:{1}] : {2}", criticalResult, fileSize, fileDelete))
                    );

            return false;
        }


        private void ViewDownloadProgressWindow()
        {
            // Logs a warning when the window is requested outside manual mode, but still
            // continues.
            if (!_manual)
            {
                SentryHelper.SendInternalWarning(
                    new Exception("Assert"),
                    "_manual should be set to true beforehand",
                    _logger);
            }

            if (_downloadProgressViewModel == null)
            {
                _logger.LogWarning("_downloadProgressViewModel is null");
                return;
            }

            // Releases a queued task that may be waiting on its startup delay.
            _autoResetEvent.Set();
            // Without a dispatcher, no window can be shown, so the download is started directly.
            if (_dispatcher == null)
            {
                _logger.LogError("_dispatcher is null. Skipping ShowDialog");
                _downloadProgressViewModel.StartDownload();
                return;
            }


            // Invoke runs on the UI thread and blocks the caller until the modal dialog closes.
            _dispatcher?.Invoke(
                delegate
                {
                    if (_downloadProgressWindow == null)
                    {
                        _downloadProgressWindow
                            = new DownloadProgressWindow(_downloadProgressViewModel);

                        // Any result other than true is treated as a download error and ends
                        // processing.
                        if (_downloadProgressWindow.ShowDialog() != true)
                        {
                            _logger.LogError("Download error. " + _downloadProgressViewModel?.Result?.Message);
                            State = UpdaterState.DownloadError;
                            FinishProcessing();
                        }
                        // Cleared after the dialog closes, so the next request builds a new
                        // window; a request that comes while it is still open only activates it.
                        _downloadProgressWindow = null;
                    }
                    else
                    {
                        _downloadProgressWindow.Activate();
                    }
                });
        }


        /// <summary>
        /// Returns true only when an existing file was deleted; if the file was absent the message
        /// stays empty, and if the delete failed it holds the exception message.
        /// </summary>
        private bool DeleteCurrentFile(out string fileDelete)
        {
            fileDelete = "";
            try
            {
                if (File.Exists(_pkgFilePath))
                {
                    File.Delete(_pkgFilePath);
                    fileDelete = "File deleted";
                    return true;
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception);
                fileDelete = exception.Message;
            }

            return false;
        }

        private bool DeleteFiles(FilesToDelete which)
        {
            try
            {
                switch (which)
                {
                    case FilesToDelete.AllButCurrent:
                        var directory = new DirectoryInfo(_pkgDirPath);
                        // Deletes every file except the current package path, compared without
                        // regard to case.
                        var files = directory.GetFiles().OrderByDescending(f => f.CreationTimeUtc);
                        foreach (var file in files)
                        {
                            if (!file.FullName.Equals(_pkgFilePath, StringComparison.InvariantCultureIgnoreCase))
                            {
                                file.Delete();
                            }
                        }
                        break;
                    case FilesToDelete.KeepLastTwo:
                        var directory2 = new DirectoryInfo(_pkgDirPath);
                        var files2 = directory2.GetFiles().OrderByDescending(f => f.CreationTimeUtc);
                        // Files are sorted newest first and numbered from 1, so the first two are
                        // kept; with five files, the three oldest are deleted. An exception stops
                        // the loop and returns false.
                        int index = 0;
                        foreach (var file in files2)
                        {
                            ++index;
                            if (index > 2)
                            {
                                file.Delete();
                            }
                        }
                        break;
                    default:
                        _logger.LogError(string.Format("FilesToDelete: wrong {0}", which));
                        return false;
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, string.Format("FilesToDelete:{0}", which));
                return false;
            }
            return true;
        }


        private object _locker = new object();
        private void StartDownloadInner()
        {
            // The lock makes the state check and the switch to DownloadInProgress one step, so two
            // concurrent callers cannot both start a download.
            lock (_locker)
            {
                if (State == UpdaterState.DownloadInProgress)
                {
                    _logger.LogInfo("DownloadInProgress. Wait for previous lunch");
                    return;
                }
                State = UpdaterState.DownloadInProgress;
            }

            ++_downloadRetryCount;
            // CheckIfGoodFileExists returns true only after setting Success or CertificateError;
            // either way processing finishes without downloading.
            if (CheckIfGoodFileExists())
            {
                if (State == UpdaterState.Success || State == UpdaterState.CertificateError)
                {
                    FinishProcessing();
                    return;
                }
            }

            // The view model is created and subscribed only when none exists; OnDownloadCompleted
            // and CancelDownload clear it.
            if (_downloadProgressViewModel == null)
            {
                _downloadProgressViewModel = new DownloadProgressViewModel(_pkgUrl, _pkgFilePath);
                _downloadProgressViewModel.DownloadCompleted += OnDownloadCompleted;
            }

            if (_manual)
            {
                ViewDownloadProgressWindow();
            }
            else
            {
                _downloadProgressViewModel.StartDownload();
            }
        }


        private bool CheckIfGoodFileExists()
        {
            // A missing file means a download is needed.
            if (File.Exists(_pkgFilePath))
            {
                _logger.LogInfo("Package file exists. Skipping Download.");
                if (CheckSign())
                {
                    State = UpdaterState.Success;
                    return true;
                }
                else
                {
                    // A file that fails the signature check is deleted (if the check has not deleted
                    // it already) so the next attempt downloads it again. If the delete fails,
                    // retries stop, because the same bad file would be found every time.
                    if (File.Exists(_pkgFilePath) && !DeleteCurrentFile(out _))
                    {
                        State = UpdaterState.CertificateError;
                        _logger.LogWarning("Couldn't delete file. Stopping retires.");
                        ShowInvalidCertificationWindow();
                        return true;
                    }
                    return false;
                }
            }

            // Fallthrough
            return false;
        }


        private void QueueDownLoad()
        {
            // Resets the event so that a Set left over from an earlier request cannot skip this
            // delay.
            _autoResetEvent.Reset();
            _taskCancellationTokenSource = new CancellationTokenSource();
            // A new task is started only when there is none or the previous one has ended; a
            // queued or running task is left alone.
            if (_downloadTask == null
                || _downloadTask.Status == TaskStatus.RanToCompletion
                || _downloadTask.Status == TaskStatus.Canceled
                || _downloadTask.Status == TaskStatus.Faulted
                )
            {
                // The delay is a random whole number of seconds in [0, TotalSeconds). For a
                // 10-minute span this is 0 to 599 seconds; a span under one second gives 0.
                int delay = (int)_downloadStartTimeSpan.TotalSeconds;
                delay = _random.Next(0, delay);
                _logger.LogInfo(string.Format("Download startup delay: {0} seconds", delay));
                _downloadTask = Task.Run(
                    () =>
                    {
                        // Returns early when StartDownload or ViewDownloadProgressWindow sets the
                        // event; otherwise it waits out the full delay.
                        if (_autoResetEvent.WaitOne(delay * 1000))
                        {
                            _logger.LogInfo("_autoResetEvent was set.");
                        }

                        // A cancel during the delay stops the download, unless a later queue
                        // request has put a new source in place.
                        if (_taskCancellationTokenSource.IsCancellationRequested)
                        {
                            _logger.LogInfo("Queued download canceled.");
                            return;
                        }
                        StartDownloadInner();
                    },
                    _taskCancellationTokenSource.Token);
            }
            else
            {
                _logger.LogInfo("DownLoad already in queue");
            }
        }


        private void OnDownloadCompleted(object sender, HttpAsyncDownloadResult e)
        {
            _logger.LogInfo($"OnDownloadCompleted. {e.Message}, {e.HResult}");
            try
            {
                // Any HRESULT other than S_OK counts as a failure. The partial file is deleted and
                // the error is reported.
                if (e.HResult != Shared.Interops.HRESULT.S_OK)
                {
                    // This specific HRESULT is treated as a cancellation; every other failure is
                    // treated as an error.
                    if ((int)e.HResult == -2146233029)
                    {
                        State = UpdaterState.DownloadCanceled;
                    }
                    else
                    {
                        State = UpdaterState.DownloadError;
                    }

                    DeleteCurrentFile(out var fileDelete);
                    var errorDetails = $"[{e.HResult}] - {e.Message}; {fileDelete}";

                    AnalyticsFactory.Instance.Report(
                        AnalyticEventComposer.UpdateErrorEvent(Path.GetFileName(_pkgFilePath), "Download", errorDetails)
                        );

                    if (_manual)
                    {
                        _dispatcher?.Invoke(
                            delegate
                            {
                                // For S_FALSE, only the message is shown, without the "Update
                                // Error." prefix.
                                UI.Views.Windows.MessageBox.Show((e.HResult == Shared.Interops.HRESULT.S_FALSE ? "" : "Update Error.") + " " + e.Message);
                            });
                    }
                    return;
                }
                // An interim state; the checks below replace it with an error, a certificate error
                // or Success.
                State = UpdaterState.DownloadCompleted;
                if (!File.Exists(_pkgFilePath))
                {
                    AnalyticsFactory.Instance.Report(
                       AnalyticEventComposer.UpdateErrorEvent(Path.GetFileName(_pkgFilePath), "file_not_found", "")
                    );

                    _logger.LogWarning("File not found: '" + _pkgFilePath + "'");
                    if (_manual)
                    {
                        _dispatcher?.Invoke(
                        delegate {
                            UI.Views.Windows.MessageBox.Show("Update Error. FileNotFound.");
                        });
                    }
                    State = UpdaterState.DownloadError;
                    return;
                }

                if (!CheckSign())
                {
                    State = UpdaterState.CertificateError;
                    ShowInvalidCertificationWindow();
                }
                else
                {
                    State = UpdaterState.Success;
                }
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                return;
            }
            finally
            {
                // Always cleared so that a retry builds a new view model.
                _downloadProgressViewModel = null;
                // Success and cancellation finish at once. Errors, including a certificate error,
                // are queued again until the retry count exceeds the configured limit, and then
                // processing finishes.
                if (State == UpdaterState.Success || State == UpdaterState.DownloadCanceled)
                {
                    FinishProcessing();
                }
                else if (_downloadRetryCount > _downloadRetryCountConfig)
                {
                    FinishProcessing();
                }
                else
                {
                    QueueDownLoad();
                }
            }
        }


        private void ShowInvalidCertificationWindow()
        {
            // Shown only for manual downloads, as a modal dialog on the UI thread.
            if (_manual)
            {
                _dispatcher?.Invoke(
                    delegate
                    {
                        var wnd = new InvalidCertificationWindow();
                        wnd.ShowDialog();
                    });
            }
        }

        private void FinishProcessing()
        {
            _logger.LogInfo($"FinishProcessing:{State}");
            // Clears manual mode so that later automatic runs show no windows, then reports the
            // final State to DownloadFinished subscribers.
            _manual = false;
            DownloadFinished?.Invoke(this, new AppUpdaterArgs(State));
        }
    }
}
