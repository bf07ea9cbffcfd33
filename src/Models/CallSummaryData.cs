namespace Brirelor.Models
{
    /// <summary>
    /// Latest call summary stored in LiteDB, one row per user id.
    /// </summary>
    public class CallSummaryData
    {
        public uint UserId { get; set; }
    }
}
