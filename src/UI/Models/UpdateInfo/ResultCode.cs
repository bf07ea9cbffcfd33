/*
 * Reports the result of an update check.
 */
using Brirelor.BackEnd;
using Brirelor.Models;

namespace Brirelor.UI.Models.UpdateInfo
{
	public enum ResultCode
	{
		/// <summary>
		/// Error is -1 and UpToDate is 0, so an unset ResultCode reads as UpToDate.
		/// </summary>
		Error      = -1,
        UpToDate          = 0,
        WaitingAutoDownload = 1,
        UpdateAvailable   = 2
    }
}
