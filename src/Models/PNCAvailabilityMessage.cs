/*
 * Message carrying a single flag saying whether PNC is disabled.
 */
namespace Brirelor.Models
{
    public class PNCAvailabilityMessage
    {
        public bool IsDisabled { get; set; }
    }
}
