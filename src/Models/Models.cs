/*
 * Groups three small enums: where an update window was opened from, why the login state changed,
 * and how a prompt ended.
 */
namespace Brirelor.Models
{
	public enum OpenUpdateOrigin
	{
		Manual,
		CheckForUpdate,
		CallEnd,
		Scheduled
	}

    public enum StateChangeReason
    {
        Uninitialized,
        LoggedOutAuto,
        LoggedOutManual,
        LoggedOutMissingAppToken,
        LoggedOutWaitingTimeOut
    }

    /// <summary>
    /// None is 0, so an unset PromptResult means neither OK nor Cancel.
    /// </summary>
    public enum PromptResult
    {
        None,
        OK,
        Cancel
    }
}
