namespace Shared.Analytics.Models
{
    /// <summary>
    /// Description of an audio endpoint for the device statistics event.
    /// </summary>
    public class DeviceData
    {
        public string DisplayName { get; set; }
        public string DeviceDescription { get; set; }
        public string EndpointFormFactor { get; set; }
        public string EnumeratorName { get; set; }
        public string InterfaceName { get; set; }
        public int SamplesPerSec { get; set; }
        public int IsJack { get; set; }
        public string HardwareId { get; set; }
    }
}
