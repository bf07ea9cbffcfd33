namespace Brirelor.BackEnd
{
    /// <summary>
    /// dont_show_visibile is spelled as the server's key.
    /// </summary>
    public class NotificationFooter
    {
        public string visibility { get; set; }
        public bool? dont_show_visibile { get; set; }
    }
}
