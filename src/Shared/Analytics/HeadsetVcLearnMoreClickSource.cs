namespace Shared.Analytics
{
    /// <summary>
    /// Sent lower-cased, e.g. "discovery_banner" or "preferences"; renaming changes reported
    /// labels.
    /// </summary>
    public enum HeadsetVcLearnMoreClickSource
    {
        DISCOVERY_BANNER,
        Preferences
    }
}
