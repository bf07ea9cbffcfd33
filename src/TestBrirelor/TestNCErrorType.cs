/*
 * Lists the error types a noise cancellation test can report.
 */
namespace Brirelor.TestBrirelor
{
	public enum TestNCErrorType
	{
		/// <summary>
		/// Unknown is 0 and the others follow in order, 1 to 4.
		/// </summary>
		Unknown = 0,
		SPError,
        MicInUse,
        Disconnected,
        FailedToPlay
	}
}
