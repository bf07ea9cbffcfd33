namespace Shared.Analytics.Models
{
    /// <summary>
    /// Time of a call per detection result of one noise category.
    /// </summary>
    public class NoiseCategoryData
    {
        public string category { get; set; }
        public int undefined { get; set; }
        public int detected { get; set; }
        public int not_detected { get; set; }
    }
}
