namespace Shared.Analytics.Models
{
    /// <summary>
    /// Time of a call per noise level.
    /// </summary>
    public class NoiseStats
    {
        public int none { get; set; }
        public int low { get; set; }
        public int medium { get; set; }
        public int high { get; set; }
    }
}
