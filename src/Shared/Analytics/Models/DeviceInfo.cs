namespace Shared.Analytics.Models
{
    /// <summary>
    /// A device used during a call.
    /// </summary>
    public class DeviceInfo
    {
        public string name { get; set; }
        public int sample_rate { get; set; }
        public string headset_type { get; set; }
        public bool is_default { get; set; }
    }
}
