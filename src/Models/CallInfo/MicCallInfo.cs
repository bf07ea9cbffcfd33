/*
 * Call record for the microphone side. It resolves the mic energy accumulator from the service
 * container. On each energy event it raises a change notification for CallDuration and feeds
 * talk-time, SNR and noise statistics.
 */
using System;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.CallSummary;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.Models.CallInfo
{
    public class MicCallInfo : CallInfo
    {
        public MicCallInfo(
            IAudioDeviceSession session,
            bool talkTimeFeatureAvailable,
            bool initialNcState,
            int initialBalance,
            bool isFirstCall) : base(session, isFirstCall, ServiceContainer.Instance.Resolve<MicEnergyAccumulator>())
        {
            TalkTimeCalculator = new TalkTimeCalculator(Session, talkTimeFeatureAvailable);
            SNRCalculator = new SNRCalculator(initialNcState);
            // All energy consumers are created before the subscription below, since the handler
            // uses each of them.
            NoiseStats = new MicNoiseStats(s_nullID, initialNcState);
            InitialNcState = initialNcState;
            InitialBalance = initialBalance;
            _energyAccumulator.BigCumulativeEnergyInfoChanged += OnEnergyInfoChanged;
        }

        public TalkTimeCalculator TalkTimeCalculator { get; }
        public ISNRCalculator SNRCalculator { get; }
        public bool InitialNcState { get; }
        public int InitialBalance { get; }

        public TimeSpan CallDuration => Session.CallDuration;

        protected override void OnEnergyInfoChanged(
            object sender,
            int accumulatedNoiseEnergy,
            int accumulatedOverallEnergy,
            SecondarySpeechData secondarySpeechData)
        {
            // CallDuration is read from the session and has no setter, so it is announced again on
            // every energy event for bindings to re-read.
            RaisePropertyChanged(nameof(CallDuration));
            // Talk time uses only overall energy, while SNR uses both noise and overall energy.
            TalkTimeCalculator.OnEnergyInfoChanged(accumulatedOverallEnergy);
            SNRCalculator.OnEnergyInfoChanged(accumulatedNoiseEnergy, accumulatedOverallEnergy);
            base.OnEnergyInfoChanged(sender, accumulatedNoiseEnergy, accumulatedOverallEnergy, secondarySpeechData);
        }
    }
}
