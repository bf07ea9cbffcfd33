/*
 * Averages per-frame noise and overall energy over two window lengths read from application
 * settings and raises one event per window. Accumulate runs once per frame: the subclass first
 * adds the frame's speech status to the shared SecondarySpeechData, then the energies go into the
 * small sums. Every SmallCumulative frames the small sums are averaged, added to the big sums and
 * reported; when the frame count is also a multiple of BigCumulative, the big sums are averaged
 * and reported and the speech data cleared. Reset zeroes all sums and the frame count.
 */
using DryIoc;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;

namespace Brirelor.AppHelper
{
    public abstract class EnergyAccumulator : IEnergyAccumulator
    {
        public event EnergyInfoChangedHandler SmallCumulativeEnergyInfoChanged;
        public event EnergyInfoChangedHandler BigCumulativeEnergyInfoChanged;

        /// <summary>
        /// Window lengths in frames; a zero value makes the modulo checks throw
        /// DivideByZeroException.
        /// </summary>
        private readonly int _smallCumulative;
        private readonly int _bigCumulative;
        private int _counter;

        private int _noiseEnergySumSmall;
        private int _overallEnergySumSmall;

        private int _noiseEnergySumBig;
        private int _overallEnergySumBig;

        /// <summary>
        /// Passed to both events and cleared only after a big event, so small events see totals
        /// since the last big window.
        /// </summary>
        protected SecondarySpeechData _secondarySpeechData;

        private readonly Common.Abstractions.ILogger _logger = LogWrapper.GetLogger(nameof(EnergyAccumulator));

        protected abstract void AccumulateSecondarySpeechData(Shared.Interops.SecondarySpeechStatus secondarySpeechStatus);

        public EnergyAccumulator()
        {
            _smallCumulative = Properties.Settings.Default.SmallCumulative;
            _bigCumulative = Properties.Settings.Default.BigCumulative;
            _counter = 0;
            _noiseEnergySumSmall = 0;
            _overallEnergySumSmall = 0;
            _noiseEnergySumBig = 0;
            _overallEnergySumBig = 0;
            _secondarySpeechData = new SecondarySpeechData();
        }

        public void Accumulate(int noiseEnergy, int overallEnergy, Shared.Interops.SecondarySpeechStatus secondarySpeechStatus)
        {
            // Speech status goes in first so the frame that closes a window is part of the data
            // the event carries.
            AccumulateSecondarySpeechData(secondarySpeechStatus);
            AccumulateSmall(noiseEnergy, overallEnergy);
        }

        public void Reset()
        {
            _counter = 0;
            _noiseEnergySumSmall = 0;
            _overallEnergySumSmall = 0;
            _noiseEnergySumBig = 0;
            _overallEnergySumBig = 0;
            _secondarySpeechData.Clear();
        }

        private void AccumulateSmall(int noiseEnergy, int overallEnergy)
        {
            AccumulateEnergySmall(noiseEnergy, overallEnergy);
        }

        private void AccumulateEnergySmall(int noiseEnergy, int overallEnergy)
        {
            _counter++;
            _noiseEnergySumSmall += noiseEnergy;
            _overallEnergySumSmall += overallEnergy;

            // Example: SmallCumulative 10, BigCumulative 50. At frame 10 the small sums hold ten
            // frames, are divided by 10 and added to the big sums; at frame 50 the big sums hold
            // all fifty frames and are divided by 50, again a per-frame average. Integer division
            // drops remainders.
            if (_counter % _smallCumulative == 0)
            {
                // The big step runs before the small sums are cleared; on a frame that closes both
                // windows, the big event fires and clears the speech data before the small event
                // is raised.
                AccumulateBig(_noiseEnergySumSmall, _overallEnergySumSmall);

                SmallCumulativeEnergyInfoChanged?.Invoke(this, _noiseEnergySumSmall / _smallCumulative,
                    _overallEnergySumSmall / _smallCumulative, _secondarySpeechData);

                _noiseEnergySumSmall = 0;
                _overallEnergySumSmall = 0;
            }
        }

        private void AccumulateBig(int noiseEnergySumSmall, int overallEnergySumSmall)
        {
            _noiseEnergySumBig += noiseEnergySumSmall;
            _overallEnergySumBig += overallEnergySumSmall;

            // Checked only on small-window boundaries, so the big event fires when the frame count
            // is a multiple of both lengths.
            if (_counter % _bigCumulative == 0)
            {
                BigCumulativeEnergyInfoChanged?.Invoke(this, _noiseEnergySumBig / _bigCumulative,
                    _overallEnergySumBig / _bigCumulative, _secondarySpeechData);

                _noiseEnergySumBig = 0;
                _overallEnergySumBig = 0;
                _secondarySpeechData.Clear();
            }
        }
    }
}
