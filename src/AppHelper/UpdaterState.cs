/*
 * Stages and results of an update: idle, downloading, download error, canceled, completed,
 * certificate error, success.
 */
namespace Brirelor.AppHelper
{
    public enum UpdaterState
    {
        Idle,
        DownloadInProgress,
        DownloadError,
        DownloadCanceled,
        DownloadCompleted,
        CertificateError,
        Success
    }
}
