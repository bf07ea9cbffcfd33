namespace Shared.Analytics
{
    /// <summary>
    /// Sent lower-cased as "mybrirelorapp" in label1 of latest_call_summary.
    /// </summary>
    public enum LatestCallSummarySource
    {
        MyBrirelorApp
    }
}
