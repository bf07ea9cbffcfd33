/*
 * Message carrying a single flag about the first microphone call ending.
 */
namespace Brirelor.Models
{
    public class FirstMicCallEndMessage
    {
        public bool FirstMicCallEnd { get; set; }
    }
}
