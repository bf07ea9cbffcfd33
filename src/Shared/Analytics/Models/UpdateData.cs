namespace Shared.Analytics.Models
{
    /// <summary>
    /// State of the update prompt when it was closed.
    /// </summary>
    public class UpdateData
    {
        public string strategy { get; set; }
        public bool popup_available { get; set; }
        public uint remind_count { get; set; }
        public uint reminded_count { get; set; }
    }
}
