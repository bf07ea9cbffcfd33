using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Shared.Interops;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// Downloads an update package to a file on a thread of its own, with progress and
    /// cancellation. <see cref="DownloadCompleted"/> reports the outcome, also kept in
    /// <see cref="Result"/>: S_OK, or the failure (a cancellation gives the HResult of
    /// OperationCanceledException).
    /// </summary>
    public class DownloadProgressViewModel : BindableBase
    {
        private static readonly HttpClient s_httpClient = new HttpClient();

        private readonly ILogger _logger;
        private readonly string _pkgUrl;
        private readonly string _pkgFilePath;
        private int _percent;
        private long _receivedBytes;
        private long _totalBytes;

        public event EventHandler<HttpAsyncDownloadResult> DownloadCompleted;

        public DownloadProgressViewModel(string pkgUrl, string pkgFilePath)
        {
            _logger = LogWrapper.GetLogger(nameof(DownloadProgressViewModel));
            _pkgUrl = pkgUrl;
            _pkgFilePath = pkgFilePath;
            CancellationTokenSource = new CancellationTokenSource();
            // Not S_OK until the download has succeeded, so closing the window before counts as a
            // failure.
            Result = new HttpAsyncDownloadResult(HRESULT.S_FALSE);
        }

        /// <summary>
        /// The dispatcher of the window showing this download (set by the window).
        /// </summary>
        public Dispatcher CurrentDispatcher { get; set; }

        public HttpAsyncDownloadResult Result { get; private set; }

        public CancellationTokenSource CancellationTokenSource { get; }

        /// <summary>
        /// 0 to 100; stays 0 while the server gives no length.
        /// </summary>
        public int Percent
        {
            get => _percent;
            private set
            {
                if (_percent != value)
                {
                    _percent = value;
                    RaisePropertyChanged();
                }
            }
        }

        public long ReceivedBytes
        {
            get => _receivedBytes;
            private set
            {
                if (_receivedBytes != value)
                {
                    _receivedBytes = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The length the server gives, 0 when it gives none.
        /// </summary>
        public long TotalBytes
        {
            get => _totalBytes;
            private set
            {
                if (_totalBytes != value)
                {
                    _totalBytes = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts the download and returns at once.
        /// </summary>
        public void StartDownload()
        {
            Task.Run(() => DownloadAsync(CancellationTokenSource.Token));
        }

        private async Task DownloadAsync(CancellationToken token)
        {
            _logger.LogInfo($"Download of '{_pkgUrl}' to '{_pkgFilePath}' started");
            HttpAsyncDownloadResult result;
            try
            {
                using (var response = await s_httpClient.GetAsync(_pkgUrl, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    TotalBytes = response.Content.Headers.ContentLength ?? 0;
                    using (var source = await response.Content.ReadAsStreamAsync(token))
                    using (var target = new FileStream(_pkgFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, token);
                            ReceivedBytes += read;
                            if (TotalBytes > 0)
                            {
                                Percent = (int)(ReceivedBytes * 100 / TotalBytes);
                            }
                        }
                    }
                }
                result = new HttpAsyncDownloadResult(HRESULT.S_OK);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Download of '{_pkgUrl}' failed");
                result = new HttpAsyncDownloadResult(ex);
            }

            Result = result;
            DownloadCompleted?.Invoke(this, result);
        }
    }
}
