/*
 * Declares an accumulator fed noise energy, overall energy and secondary speech status. It raises
 * separate events carrying the totals for small and big cumulative windows, and offers a Reset
 * method.
 */
using Brirelor.Models;
using Shared.Interops;

namespace Brirelor.AppHelper
{
    public delegate void EnergyInfoChangedHandler(object sender, int accumulatedNoiseEnergy, int accumulatedOverallEnergy, SecondarySpeechData secondarySpeechData);

    public interface IEnergyAccumulator
    {
        event EnergyInfoChangedHandler SmallCumulativeEnergyInfoChanged;
        event EnergyInfoChangedHandler BigCumulativeEnergyInfoChanged;
        void Accumulate(int noiseEnergy, int overallEnergy, SecondarySpeechStatus secondarySpeechStatus);
        void Reset();
    }
}
