namespace Shared.Analytics.Models
{
    /// <summary>
    /// CallStats sends duration as value15 and tt_availability as value16 (1 or 0).
    /// </summary>
    public class TalkTimeData
    {
        public int duration { get; set; }
        public bool tt_availability { get; set; }
    }
}
