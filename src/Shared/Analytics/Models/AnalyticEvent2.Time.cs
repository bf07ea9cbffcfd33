using System;
using System.Globalization;

namespace Shared.Analytics.Models
{
    public partial class AnalyticEvent2
    {
        /// <summary>
        /// Fixed-width UTC text, so events sort and compare by <c>tm</c> as strings.
        /// </summary>
        public static string FormatUTC(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        public static string FormatUTCNow()
        {
            return FormatUTC(DateTime.UtcNow);
        }
    }
}
