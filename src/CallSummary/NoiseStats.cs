/*
 * Accumulates one call's noise time into none, low, medium and high buckets as energy updates
 * arrive, plus secondary-speech time. Every update counts as detected, and while NC is on it also
 * counts as removed. Internal counters are in milliseconds. DetectedNoises, RemovedNoises and
 * SecondarySpeechData return new copies floored to whole seconds and log them on each read.
 * OnNcStateChanged switches whether the removed buckets grow, and the Normalize methods trim the
 * largest non-quiet bucket after the call.
 */
using System;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.CallSummary
{
    public abstract class NoiseStats
    {
        private readonly ILogger _logger;

        public string Id { get; private set; }

        /// <summary>
        /// Each read builds a new object, so changing the result leaves the counters alone.
        /// Example: 2999 ms of low noise reads as 2 s, so each bucket can lose up to a second.
        /// </summary>
        public NoiseDurationsData DetectedNoises
        {
            get
            {
                NoiseDurationsData tmpDetectedNoises = new NoiseDurationsData
                {
                    NoNoise = _detectedNoises.NoNoise / 1000,
                    LowNoise = _detectedNoises.LowNoise / 1000,
                    MediumNoise = _detectedNoises.MediumNoise / 1000,
                    HighNoise = _detectedNoises.HighNoise / 1000
                };

                _logger.LogInfo(
                    $"Get DetectedNoiseDurations(). Id: {Id}. NoNoise: {tmpDetectedNoises.NoNoise}, LowNoise: {tmpDetectedNoises.LowNoise}, " +
                    $"MediumNoise: {tmpDetectedNoises.MediumNoise}, HighNoise: {tmpDetectedNoises.HighNoise}.");

                return tmpDetectedNoises;
            }
        }

        public NoiseDurationsData RemovedNoises
        {
            get
            {
                NoiseDurationsData tmpRemovedNoises = new NoiseDurationsData
                {
                    NoNoise = _removedNoises.NoNoise / 1000,
                    LowNoise = _removedNoises.LowNoise / 1000,
                    MediumNoise = _removedNoises.MediumNoise / 1000,
                    HighNoise = _removedNoises.HighNoise / 1000
                };

                _logger.LogInfo(
                    $"Get RemovedNoiseDurations(). Id: {Id}. NoNoise: {tmpRemovedNoises.NoNoise}, LowNoise: {tmpRemovedNoises.LowNoise}, " +
                    $"MediumNoise: {tmpRemovedNoises.MediumNoise}, HighNoise: {tmpRemovedNoises.HighNoise}.");

                return tmpRemovedNoises;
            }
        }

        public SecondarySpeechData SecondarySpeechData
        {
            get
            {
                SecondarySpeechData tmpSecondarySpeechData = new SecondarySpeechData()
                {
                    Undefined = _secondarySpeechData.Undefined / 1000,
                    Detected = _secondarySpeechData.Detected / 1000,
                    NotDetected = _secondarySpeechData.NotDetected / 1000,
                };

                _logger.LogInfo(
                    $"Get SecondarySpeechData(). Id: {Id}. Undefined: {tmpSecondarySpeechData.Undefined}, Detected: {tmpSecondarySpeechData.Detected}, " +
                    $"NotDetected: {tmpSecondarySpeechData.NotDetected}.");

                return tmpSecondarySpeechData;
            }
        }

        private bool _ncEnabled;
        /// <summary>
        /// Read from settings once per instance; AccumulateNoiseData tests them in order, so each
        /// limit only matters for energy at or above the one before it.
        /// </summary>
        private readonly int _noNoiseUpperLimit = Settings.Default.NoNoiseUpperLimit;
        private readonly int _lowNoiseUpperLimit = Settings.Default.LowNoiseUpperLimit;
        private readonly int _mediumNoiseUpperLimit = Settings.Default.MediumNoiseUpperLimit;
        /// <summary>
        /// Amount added to a bucket per energy update, BigCumulative × 10; a setting of 50 adds 500
        /// per update.
        /// </summary>
        private readonly int _accumulationDuration = Settings.Default.BigCumulative * 10;

        private NoiseDurationsData _detectedNoises;
        private NoiseDurationsData _removedNoises;
        private SecondarySpeechData _secondarySpeechData;

        protected NoiseStats(string id, bool initialNcState)
        {
            _logger = LogWrapper.GetLogger("NoiseStats");
            Id = id;
            _ncEnabled = initialNcState;

            _detectedNoises = new NoiseDurationsData();
            _removedNoises = new NoiseDurationsData();
            _secondarySpeechData = new SecondarySpeechData();
        }

        /// <summary>
        /// The assert flags a call that does not change the state; the new state is stored either
        /// way and affects only later updates.
        /// </summary>
        public void OnNcStateChanged(bool ncState)
        {
            ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(_ncEnabled != ncState, "NC state should be different on change !!");
            _ncEnabled = ncState;
        }

        /// <summary>
        /// Secondary speech is recorded before noise; each call adds one update's amount to exactly
        /// one detected bucket.
        /// </summary>
        public void OnEnergyInfoChanged(int accumulatedNoiseEnergy, SecondarySpeechData secondarySpeechData)
        {
            AccumulateSecondarySpeechData(secondarySpeechData);
            AccumulateNoiseData(accumulatedNoiseEnergy);
        }

        /// <summary>
        /// Takes the whole amount from the largest of low, medium and high; NoNoise is never
        /// trimmed, and ties go to low, then medium. Example: low 5000, medium 9000 and high 9000
        /// with a 2 s trim set medium to 7000.
        /// </summary>
        public void NormalizeDetectedNoiseDurations(int normalizationSizeSec)
        {
            int normalizationSizeMls = normalizationSizeSec * 1000;
            int maxVal = Math.Max(_detectedNoises.LowNoise, Math.Max(_detectedNoises.MediumNoise, _detectedNoises.HighNoise));

            if (_detectedNoises.LowNoise == maxVal)
            {
                _detectedNoises.LowNoise = _detectedNoises.LowNoise - normalizationSizeMls;
                return;
            }
            if (_detectedNoises.MediumNoise == maxVal)
            {
                _detectedNoises.MediumNoise = _detectedNoises.MediumNoise - normalizationSizeMls;
                return;
            }
            if (_detectedNoises.HighNoise == maxVal)
            {
                _detectedNoises.HighNoise = _detectedNoises.HighNoise - normalizationSizeMls;
                return;
            }
        }

        /// <summary>
        /// Same rule as NormalizeDetectedNoiseDurations, applied to the removed buckets.
        /// </summary>
        public void NormalizeRemovedNoiseDurations(int normalizationSizeSec)
        {
            int normalizationSizeMls = normalizationSizeSec * 1000;
            int maxVal = Math.Max(_removedNoises.LowNoise, Math.Max(_removedNoises.MediumNoise, _removedNoises.HighNoise));

            if (_removedNoises.LowNoise == maxVal)
            {
                _removedNoises.LowNoise = _removedNoises.LowNoise - normalizationSizeMls;
                return;
            }
            if (_removedNoises.MediumNoise == maxVal)
            {
                _removedNoises.MediumNoise = _removedNoises.MediumNoise - normalizationSizeMls;
                return;
            }
            if (_removedNoises.HighNoise == maxVal)
            {
                _removedNoises.HighNoise = _removedNoises.HighNoise - normalizationSizeMls;
                return;
            }
        }

        /// <summary>
        /// Limits are checked in order with strict less-than. Example: with limits 10, 20 and 30,
        /// energy 20 lands in medium, and 30 or more goes to high.
        /// </summary>
        private void AccumulateNoiseData(int accumulatedNoiseEnergy)
        {
            if (accumulatedNoiseEnergy < _noNoiseUpperLimit)
            {
                _detectedNoises.NoNoise += _accumulationDuration;
                if (_ncEnabled)
                {
                    _removedNoises.NoNoise += _accumulationDuration;
                }
            }
            else if (accumulatedNoiseEnergy < _lowNoiseUpperLimit)
            {
                _detectedNoises.LowNoise += _accumulationDuration;
                if (_ncEnabled)
                {
                    _removedNoises.LowNoise += _accumulationDuration;
                }
            }
            else if (accumulatedNoiseEnergy < _mediumNoiseUpperLimit)
            {
                _detectedNoises.MediumNoise += _accumulationDuration;
                if (_ncEnabled)
                {
                    _removedNoises.MediumNoise += _accumulationDuration;
                }
            }
            else
            {
                _detectedNoises.HighNoise += _accumulationDuration;
                if (_ncEnabled)
                {
                    _removedNoises.HighNoise += _accumulationDuration;
                }
            }
        }

        /// <summary>
        /// A detected reading at or above the threshold counts the whole update as detected and
        /// drops its other parts; below it, the three raw values are added as given.
        /// </summary>
        private void AccumulateSecondarySpeechData(SecondarySpeechData secondarySpeechData)
        {
            if (secondarySpeechData.Detected >= Settings.Default.SecondarySpeechDetectedThreshold)
            {
                _secondarySpeechData.Detected += _accumulationDuration;
                return;
            }

            _secondarySpeechData.Undefined += secondarySpeechData.Undefined;
            _secondarySpeechData.Detected += secondarySpeechData.Detected;
            _secondarySpeechData.NotDetected += secondarySpeechData.NotDetected;
        }
    }
}
