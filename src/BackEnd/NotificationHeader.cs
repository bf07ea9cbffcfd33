/*
 * Header display settings of a notification; each flag is nullable, so it can be left unset.
 */
namespace Brirelor.BackEnd
{
    public class NotificationHeader
    {
        public string visibility { get; set; }
        public string title { get; set; }
        public bool? brirelor_logo_visible { get; set; }
        public bool? close_button_visible { get; set; }
    }
}
