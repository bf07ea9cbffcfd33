/*
 * Stores call summary data and reads it back by a numeric user id.
 */
namespace Brirelor.Models
{
	public interface ICallSummaryDataStorage
	{
		/// <summary>
		/// Returns a bool, so the caller learns whether storing the data succeeded.
		/// </summary>
		bool SetCallSummaryData(CallSummaryData callSummaryData);

        CallSummaryData GetCallSummaryDataById(uint userId);
    }
}
