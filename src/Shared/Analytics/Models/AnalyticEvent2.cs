using System;
using System.Globalization;

namespace Shared.Analytics.Models
{
    /// <summary>
    /// One analytics event as stored in LiteDB and sent to the server. tm is the UTC creation time
    /// as sortable text.
    /// </summary>
    public partial class AnalyticEvent2
    {
        public AnalyticEvent2()
        {
            tm = FormatUTCNow();
        }

        public AnalyticEvent2(string name) : this()
        {
            this.name = name;
        }

        /// <summary>
        /// Fixed-width UTC text, so that events sort and compare by time as strings.
        /// </summary>
        public static string FormatUTC(DateTime utc)
        {
            return utc.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        public static string FormatUTCNow()
        {
            return FormatUTC(DateTime.UtcNow);
        }

        public string name { get; set; }
        public string tm { get; set; }
        public string brirelor_version { get; set; }
        public uint? user_id { get; set; }
        public uint? team_id { get; set; }
        public string system_username { get; set; }
        public string os { get; set; }
        public string installID { get; set; }
        public string label1 { get; set; }
        public string label2 { get; set; }
        public string label3 { get; set; }
        public string label4 { get; set; }
        public string large_label1 { get; set; }
        public string large_label2 { get; set; }
        public int value1 { get; set; }
        public int value2 { get; set; }
        public int value3 { get; set; }
        public int value4 { get; set; }
        public int value5 { get; set; }
        public int value6 { get; set; }
    }
}
