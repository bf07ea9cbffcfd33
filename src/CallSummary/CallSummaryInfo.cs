/*
 * Plain result of an ended mic call: whole-second durations, app name, detected-noise seconds, and
 * starting NC state and balance.
 */
using Brirelor.Models;

namespace Brirelor.CallSummary
{
    public class CallSummaryInfo
    {
        public int CallDuration { get; set; }
        public int TalkTimeDuration { get; set; }
        public string AppName { get; set; }
        public NoiseDurationsData DetectedNoises { get; set; }
        public bool InitialNcState { get; set; }
        public int InitialBalance { get; set; }
    }
}
