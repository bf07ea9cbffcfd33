/*
 * Carries three integer levels (voice, noise and overall) that are set once in the constructor and
 * exposed through IEnergyInfo with private setters.
 */
using Brirelor.Models;

namespace Brirelor.Core.Internals
{
    public class EnergyInfo : IEnergyInfo
    {
        public EnergyInfo(int voiceLevel, int noiseLevel, int overallLevel)
        {
            VoiceLevel = voiceLevel;
            NoiseLevel = noiseLevel;
            OverallLevel = overallLevel;
        }

        public int VoiceLevel { get; private set; }
        public int NoiseLevel { get; private set; }
        public int OverallLevel { get; private set; }
    }
}
