/*
 * Value-type set of four int counts; a default instance holds all zeros.
 */
namespace Brirelor.Models
{
    public struct NoiseDurationsData
    {
        public int NoNoise { get; set; }
        public int LowNoise { get; set; }
        public int MediumNoise { get; set; }
        public int HighNoise { get; set; }
    }
}
