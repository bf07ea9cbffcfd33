/*
 * Hosts a download run by DownloadProgressViewModel: loading the window starts it, completion
 * closes the window, and the cancel button marks the result S_FALSE and cancels the token. Closing
 * turns the outcome into DialogResult, which is true only for S_OK.
 */
using System.Windows;
using Shared.Interops;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    public partial class DownloadProgressWindow
    {
        DownloadProgressViewModel _progressVM;

        public DownloadProgressWindow(DownloadProgressViewModel downloadProgressViewModel)
        {
            InitializeComponent();
            _progressVM = downloadProgressViewModel;
            _progressVM.CurrentDispatcher = Application.Current.Dispatcher;
            DataContext = _progressVM;
            _progressVM.DownloadCompleted += (s, e) =>
            {
                // InvokeAsync queues Close on the application dispatcher, so the window closes
                // even when the completion event is raised off the UI thread.
                _progressVM.CurrentDispatcher?.InvokeAsync(() =>
                {
                    Close();
                });
            };

            CancelDownload.Click += (s, e) =>
            {
                _progressVM.Result.HResult = HRESULT.S_FALSE;
                _progressVM.CancellationTokenSource?.Cancel();
            };

            // dialog return value conditions
            Closing += (s, e) =>
            {
                if (_progressVM.Result?.HResult == HRESULT.S_OK)
                    DialogResult = true;
                else
                {
                    // Any close without success, including the title bar, cancels a download whose
                    // token is not yet cancelled; exceptions from that attempt are ignored so the
                    // close is not interrupted.
                    try
                    {
                        if (_progressVM.CancellationTokenSource != null && !_progressVM.CancellationTokenSource.IsCancellationRequested)
                        {
                            _progressVM.CancellationTokenSource?.Cancel();
                        }
                    }
                    catch { }
                    DialogResult = false;
                }
            };

            // Start download when window loaded
            this.Loaded += (s, e) => _progressVM.StartDownload();
        }
    }
}
