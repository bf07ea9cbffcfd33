/*
 * Exposes three integer levels read from audio: voice, noise and overall.
 */
namespace Brirelor.Models
{
    public interface IEnergyInfo
    {
        int VoiceLevel { get; }
        
        int NoiseLevel { get; }

        int OverallLevel { get; }
    }
}
