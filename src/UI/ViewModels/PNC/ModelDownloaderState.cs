/*
 * Stages of a model download, from fetching URLs through downloading to an ending state.
 */
namespace Brirelor.UI.ViewModels.PNC
{
	public enum ModelDownloaderState
	{
		None = 0,
		FetchingUrls = 1,
		DownloadInProgress = 2,
		Error = 3,
		Success = 4,
		Cancelled = 5
	}
}
