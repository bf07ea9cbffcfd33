namespace Brirelor.BackEnd
{
    /// <summary>
    /// Display data of a notification. content is Base64 text; family and frequency_limit name a
    /// notifications family and a frequency limit.
    /// </summary>
    public class NotificationData
    {
        public string family { get; set; }
        public int? visibility_duration { get; set; }
        public int? visibility_offset { get; set; }
        public string content { get; set; }
        public string experiment_id { get; set; }
        public bool? dont_show_checkbox_available { get; set; }
        public string frequency_limit { get; set; }
        public NotificationHeader header { get; set; }
        public NotificationFooter footer { get; set; }
    }
}
