/*
 * Declares a sender that delivers a batch of analytic events and reports success as a bool.
 */
using System.Collections.Generic;
using System.Threading;
using Shared.Analytics.Models;

namespace Brirelor.Analytics
{
    public interface IAnalyticEventsSender
    {
        bool Send(IEnumerable<AnalyticEvent2> entries, CancellationTokenSource cancellationTokenSource);
    }
}
