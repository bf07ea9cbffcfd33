namespace Brirelor.BackEnd
{
    /// <summary>
    /// A notification as the server sends it; type names a notification type.
    /// </summary>
    public class NotificationResponse
    {
        public string type { get; set; }
        public bool? available { get; set; }
        public NotificationData data { get; set; }
    }
}
