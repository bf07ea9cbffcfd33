namespace Shared.Analytics
{
    /// <summary>
    /// Sent lower-cased as label1 of the banner dismissed event; renaming changes reports.
    /// </summary>
    public enum HeadsetVcDiscoveryBannerDismissedSource
    {
        DISMISSED_BY_USER,
        DISMISSED_BY_TURNING_BVC_OFF,
        DISMISSED_BY_LIMIT_REACHED
    }
}
