/*
 * Estimates how long a session's audio was active from periodic energy updates. Each counted
 * update adds 200 ms to the session's TalkTimeDuration. Every N updates it raises a change
 * notification for TalkTimePercentage, where N comes from the settings. Nothing is counted while
 * the feature flag is false.
 */
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.UI.ViewModels;
using System;

namespace Brirelor.CallSummary
{

    public class TalkTimeCalculator : BindableBase
    {
        public TalkTimeCalculator(IAudioDeviceSession session, bool talkTimeFeatureAvailable)
        {
            _session = session;
            _talkTimeFeatureAvailable = talkTimeFeatureAvailable;
            // The int cast binds before the division, so the result is whole milliseconds divided
            // by the update period; for example, 2000 ms with BigCumulative 20 gives 2000 / 200 =
            // 10 updates between notifications.
            _talkTimePercentageUpdateInterval = (int)Settings.Default.TalkTimePercentageUpdateInterval.TotalMilliseconds / (Settings.Default.BigCumulative * 10);
            _talkTimeCalculationCount = 0;
        }

        public void OnEnergyInfoChanged(int accumulatedOverallEnergy)
        {
            if (_talkTimeFeatureAvailable)
            {
                CalculateTalkTimeDuration(accumulatedOverallEnergy);
            }
        }

        public void EnableCalcuation(bool featureAvailable)
        {
            _talkTimeFeatureAvailable = featureAvailable;
        }

        public TimeSpan TalkTimeDuration
        {
            get { return _session.TalkTimeDuration; }
            set
            {
                _session.TalkTimeDuration = value;
                RaisePropertyChanged("TalkTimeDuration");
            }
        }

        public uint TalkTimePercentage
        {
            get
            {
                uint callDurationSec = (uint)_session.CallDuration.TotalSeconds;
                // Integer math on whole seconds: 45 s of talk in a 120 s call gives 4500 / 120 =
                // 37. A call shorter than one second reports 0.
                return callDurationSec == 0 ? 0 : ((uint)TalkTimeDuration.TotalSeconds * 100) / callDurationSec;
            }
        }

        private void CalculateTalkTimeDuration(int accumulatedEnergy)
        {
            // Energy equal to the threshold counts as quiet.
            if (accumulatedEnergy > Settings.Default.TalkTimeMinimalEnergyLevel)
            {
                _numberOfSilentFrames = 0;
                TalkTimeDuration += TimeSpan.FromMilliseconds(200);
            }
            else if (_numberOfSilentFrames < 4)
            {
                _numberOfSilentFrames++;
                TalkTimeDuration += TimeSpan.FromMilliseconds(200);
            }

            _talkTimeCalculationCount++;
            // The count advances only while the feature is enabled, because OnEnergyInfoChanged
            // skips this method otherwise.
            if(_talkTimeCalculationCount % _talkTimePercentageUpdateInterval == 0)
            {
                RaisePropertyChanged("TalkTimePercentage");
            }
        }

        private int _numberOfSilentFrames;
        private IAudioDeviceSession _session;
        private int _talkTimePercentageUpdateInterval;

        // when this is false, TalkTime feature is disabled (not licensed / feature switch off) and shoudn't calculate TalkTime
        private bool _talkTimeFeatureAvailable;

        private int _talkTimeCalculationCount;
    }
}
