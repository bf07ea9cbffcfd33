namespace Brirelor.Models
{
    /// <summary>
    /// Latest call summary stored in LiteDB, one row per user id: the summary of the user's last
    /// microphone call (durations in whole seconds, detected noise per band in seconds).
    /// </summary>
    public class CallSummaryData
    {
        public uint UserId { get; set; }
        public string AppName { get; set; }
        public int CallDuration { get; set; }
        public int TalkTimeDuration { get; set; }
        public int NoNoise { get; set; }
        public int LowNoise { get; set; }
        public int MediumNoise { get; set; }
        public int HighNoise { get; set; }
        public bool InitialNcState { get; set; }
        public int InitialBalance { get; set; }
    }
}
