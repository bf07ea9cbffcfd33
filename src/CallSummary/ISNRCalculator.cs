/*
 * Declares a calculator fed NC state changes and accumulated energies that exposes SNR statistics
 * as an int-to-int dictionary.
 */
using System.Collections.Generic;

namespace Brirelor.CallSummary
{
    public interface ISNRCalculator
    {
        void OnNcStateChanged(bool ncState);
        void OnEnergyInfoChanged(int accumulatedNoiseEnergy, int accumulatedOverallEnergy);
        Dictionary<int, int> SNRStats { get; }
    }
}
