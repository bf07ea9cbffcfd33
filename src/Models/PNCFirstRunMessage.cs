/*
 * Message carrying a single flag about the PNC first run.
 */
namespace Brirelor.Models
{
    public class PNCFirstRunMessage
    {
        public bool PNCFirstRun { get; set; }
    }
}
