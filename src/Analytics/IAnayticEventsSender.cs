namespace Brirelor.Analytics
{
	using System.Collections.Generic;
	using System.Threading;

	using Shared.Analytics.Models;

	/// <summary>
	/// Interface containing the API which sends analytics events to the server
	/// </summary>
	public interface IAnayticEventsSender
	{
		/// <summary>
		/// False means the batch may be retried. A null token source sends synchronously.
		/// </summary>
		bool Send(IEnumerable<AnalyticEvent2> entries, CancellationTokenSource cancellationTokenSource);
	}
}
