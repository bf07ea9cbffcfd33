/*
 * A status message text with its type and flags, all writable.
 */
namespace Brirelor.Models
{
    public class StatusMessage
    {
        public string Message { get; set; }

        public StatusMessageType StatusType { get; set; }

        public StatusMessageFlags Flags { get; set; }

    }
}
