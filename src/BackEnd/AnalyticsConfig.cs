using System.Collections.Generic;

namespace Brirelor.BackEnd
{
    /// <summary>
    /// Batching and timing of the analytics upload. Intervals are in seconds.
    /// </summary>
    public class AnalyticsConfig
    {
        public uint BatchCount { get; set; }
        public uint MaxCacheCount { get; set; }
        public int FirstLaunch { get; set; }
        public int Interval { get; set; }
        public int QuickInterval { get; set; }
        public IEnumerable<int> RetryIntervals { get; set; }
        public IEnumerable<int> QuickRetryIntervals { get; set; }
    }
}
