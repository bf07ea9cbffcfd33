/*
 * Runs a DownloadProgressViewModel against package URLs on the back-end fixture and checks three
 * outcomes in one test: a full download, a package the server lacks, and a cancelled download.
 * Each case builds its own view model and awaits the result through Run. Run subscribes to
 * DownloadCompleted before calling StartDownload. Downloaded files go to a temp folder for each
 * test instance, which Dispose removes.
 */
using Brirelor.AppHelper;
using Brirelor.Tests.BackEnd;
using Brirelor.UI.ViewModels;
using Shared.Interops;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.Updates
{
    /// <summary>
    /// The package download (DownloadProgressViewModel, which AppUpdater and the progress window
    /// drive) from the back-end stand-in into a package folder.
    /// </summary>
    public class PackageDownloadTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture _backend;
        /// <summary>
        /// The PKG folder sits under a parent named with a GUID, so concurrent runs never share
        /// files. Dispose deletes that parent, not just PKG.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-packages-" + Guid.NewGuid().ToString("N"), "PKG");

        public PackageDownloadTests(BackendFixture backend)
        {
            _backend = backend;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deletes recursively from the GUID parent, taking PKG and every downloaded file with
            // it.
            Directory.Delete(Path.GetDirectoryName(_folder), true);
        }

        private static Task<HttpAsyncDownloadResult> Run(DownloadProgressViewModel download)
        {
            var completed = new TaskCompletionSource<HttpAsyncDownloadResult>();
            // The handler is attached before StartDownload, so a completion raised during that
            // call is not missed. TrySetResult ignores any later raise instead of throwing.
            download.DownloadCompleted += (sender, result) => completed.TrySetResult(result);
            download.StartDownload();
            return completed.Task;
        }

        [Fact]
        public async Task Download_WritesThePackageWithProgress_OrReportsTheFailureOrTheCancel()
        {
            var url = _backend.Url + "/packages/Brirelor-1.1.0-x64.msi";
            var path = Path.Combine(_folder, Path.GetFileName(url));
            var download = new DownloadProgressViewModel(url, path);

            var result = await Run(download);
            Assert.Equal(HRESULT.S_OK, result.HResult);
            Assert.Same(result, download.Result);
            using (var http = new HttpClient())
            {
                // Compares the written file byte for byte with a fresh fetch of the same URL.
                Assert.Equal(await http.GetByteArrayAsync(url), File.ReadAllBytes(path));
            }
            // A finished download must report 100 percent and equal received and total byte
            // counts.
            Assert.Equal(100, download.Percent);
            Assert.Equal(download.TotalBytes, download.ReceivedBytes);

            // A package the server does not have.
            var missing = await Run(new DownloadProgressViewModel(_backend.Url + "/packages/none.msi", Path.Combine(_folder, "none.msi")));
            Assert.NotEqual(HRESULT.S_OK, missing.HResult);
            // The failure message is expected to carry the server's status code.
            Assert.Contains("404", missing.Message);

            // Cancelled: the HResult of OperationCanceledException, which AppUpdater takes for a cancel.
            var cancelled = new DownloadProgressViewModel(url, Path.Combine(_folder, "cancelled.msi"));
            // The token is cancelled before the download starts, so no S_OK result can come back.
            cancelled.CancellationTokenSource.Cancel();
            // The view model's HResult is cast to int to compare it with the exception's HResult.
            Assert.Equal(new OperationCanceledException().HResult, (int)(await Run(cancelled)).HResult);
        }
    }
}
