using System;
using Shared.Analytics.Models;

namespace Brirelor.Analytics
{
    /// <summary>
    /// Collects analytics events and sends them in batches. Report returns false when the event
    /// could not be stored.
    /// </summary>
    public interface IBrirelorAnalytics : IDisposable
    {
        bool Report(AnalyticEvent2 aEvent);

        /// <summary>
        /// Sends the cached events now; returns the result of the send.
        /// </summary>
        bool SubmitCachedEvents(bool force);
    }
}
