/*
 * Turns each pair of noise and overall energy readings into an SNR in decibels. It maps that SNR
 * to one of 23 integer levels and adds a fixed duration to that level's total in SNRStats.
 * Readings are counted only while the NC flag is set.
 */
using Brirelor.AppHelper;
using Brirelor.Properties;
using Brirelor.Services;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelor.CallSummary
{
    public class SNRCalculator : ISNRCalculator
    {
        private const int SNR_DB_LOWER_THRESHOLD = -65;
        private const int SNR_DB_UPPER_THRESHOLD = 34;

        public Dictionary<int, int> SNRStats { get; }

        /// <summary>
        /// Duration credited to one level for each energy update, fixed once as BigCumulative times
        /// 10.
        /// </summary>
        private readonly int _accumulationDuration = Settings.Default.BigCumulative * 10;

        private bool _ncEnabled;

        private Dictionary<int, int> _snrDbToLevelDict { get; }

        public SNRCalculator(bool initialNcState)
        {
            _ncEnabled = initialNcState;
            
            // The table must exist before InitSNRStats runs, because InitSNRStats seeds SNRStats
            // from the table's distinct values.
            _snrDbToLevelDict = CreateLevels();
            SNRStats = new Dictionary<int,int>();
            InitSNRStats();
        }

        public void OnNcStateChanged(bool ncState)
        {
            // The assert expects a real change of state; the new value is stored after the assert
            // call either way.
            ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(_ncEnabled != ncState, "NC state should be different on change !!");
            _ncEnabled = ncState;
        }

        public void OnEnergyInfoChanged(int accumulatedNoiseEnergy, int accumulatedOverallEnergy)
        {
            AccumulateSNRData(accumulatedNoiseEnergy, accumulatedOverallEnergy);
        }


        private void AccumulateSNRData(int accumulatedNoiseEnergy, int accumulatedOverallEnergy)
        {
            if(!_ncEnabled)
            {
                return;
            }

            double snrDb = SnrDbFromEnergies(accumulatedOverallEnergy, accumulatedNoiseEnergy);
            int level = DbToLevel(snrDb);
            // SNRStats was pre-seeded with every level, so this addition never meets a missing
            // key; for example, overall 1000 and noise 10 give 20 dB, which is level 4 + 45 / 3 =
            // 19.
            SNRStats[level] += _accumulationDuration;
        }

        private int DbToLevel(double db)
        {
            // Clamping to -65..34 keeps the lookup inside the table's keys; the int cast then
            // truncates toward zero, so -40.7 dB becomes -40 and falls in level 2.
            db = Math.Min(db, SNR_DB_UPPER_THRESHOLD);
            db = Math.Max(db, SNR_DB_LOWER_THRESHOLD);

            return _snrDbToLevelDict[(int)db];
        }


        private double SnrDbFromEnergies(double voiceEnergy, double noiseEnergy)
        {
            double epsilon = 1e-10;
            // Epsilon avoids dividing by zero noise and taking the log of zero; zero overall
            // energy gives about -100 dB, which is clamped to level 0.
            return 10 * Math.Log10(epsilon + voiceEnergy / (noiseEnergy + epsilon));
        }

        private void InitSNRStats()
        {
            foreach (int level in _snrDbToLevelDict.Values.Distinct())
            {
                SNRStats[level] = 0;
            }
        }


        // Fill dicitionary with SNR Level distribution based on SNR normalization
        private Dictionary<int, int> CreateLevels()
        {
            // Every integer dB from -65 to 34 gets a key: -65 maps to 0, -64..-41 to 1, -40..-31
            // to 2, -30..-26 to 3, then -25..25 to levels 4..20 in steps of three dB, 26..33 to 21
            // and 34 to 22.
            Dictionary<int,int> snrDbToLevel = new Dictionary<int, int>() { { SNR_DB_LOWER_THRESHOLD, 0 } };

            for (int snr = -64; snr < -40; ++snr)
                snrDbToLevel[snr] = 1;

            for (int snr = -40; snr < -30; ++snr)
                snrDbToLevel[snr] = 2;

            for (int snr = -30; snr < -25; ++snr)
                snrDbToLevel[snr] = 3;

            int level = 3;
            for (int snr = -25; snr < 26; ++snr)
            {
                level = 4 + (snr + 25) / 3;
                snrDbToLevel[snr] = level;
            }

            level = level + 1;
            for (int snr = 26; snr < SNR_DB_UPPER_THRESHOLD; ++snr)
                snrDbToLevel[snr] = level;

            snrDbToLevel[SNR_DB_UPPER_THRESHOLD] = 1 + level;

            return snrDbToLevel;
        }
    }
}
