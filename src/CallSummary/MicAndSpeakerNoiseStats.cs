/*
 * Two NoiseStats types, for microphone and speaker, that add nothing and pass the id and starting
 * NC state to the base.
 */
using Brirelor.Models;

namespace Brirelor.CallSummary
{
    public class MicNoiseStats : NoiseStats
    {
        public MicNoiseStats(string id, bool initialNcState)
            : base(id, initialNcState)
        {
        }
    }

    public class SpeakerNoiseStats : NoiseStats
    {
        public SpeakerNoiseStats(string id, bool initialNcState)
            : base(id, initialNcState)
        {
        }
    }
}
