namespace Shared.Analytics.Models
{
    /// <summary>
    /// An event with the extra values value7 to value20. The parameterless constructor is for the
    /// JSON and LiteDB readers.
    /// </summary>
    public class AnalyticEventLarge : AnalyticEvent2
    {
        public AnalyticEventLarge()
        {
        }

        public AnalyticEventLarge(string name) : base(name)
        {
        }

        public int value7 { get; set; }
        public int value8 { get; set; }
        public int value9 { get; set; }
        public int value10 { get; set; }
        public int value11 { get; set; }
        public int value12 { get; set; }
        public int value13 { get; set; }
        public int value14 { get; set; }
        public int value15 { get; set; }
        public int value16 { get; set; }
        public int value17 { get; set; }
        public int value18 { get; set; }
        public int value19 { get; set; }
        public int value20 { get; set; }
    }
}
