namespace Shared.Analytics
{
    /// <summary>
    /// Names of the analytics events that are matched by name after they are composed.
    /// </summary>
    public static class AnalyticEventTokens
    {
        public const string ANALYTIC_EVENT_MIC_STREAM_INFO = "mic_stream_info";
        public const string ANALYTIC_EVENT_SPEAKER_STREAM_INFO = "speaker_stream_info";
        public const string ANALYTIC_EVENT_MIC_MODEL_STATS = "mic_model_stats";
        public const string ANALYTIC_EVENT_SPEAKER_MODEL_STATS = "speaker_model_stats";
    }
}
