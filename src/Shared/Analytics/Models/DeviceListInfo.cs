namespace Shared.Analytics.Models
{
    /// <summary>
    /// Counts of the devices present during a call.
    /// </summary>
    public class DeviceListInfo
    {
        public int device_count { get; set; }
        public int bvc_compatible { get; set; }
        public int bvc_enabled { get; set; }
    }
}
