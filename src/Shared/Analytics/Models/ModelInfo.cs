namespace Shared.Analytics.Models
{
    /// <summary>
    /// A model used during a call and for how many seconds.
    /// </summary>
    public class ModelInfo
    {
        public string name { get; set; }
        public int duration { get; set; }
    }
}
