/*
 * Call record for the speaker side. It resolves the speaker energy accumulator and feeds only
 * noise statistics through the base handler, with no talk-time or SNR tracking.
 */
using Brirelor.AppHelper;
using Brirelor.CallSummary;
using Brirelor.Services;

using DryIoc;

namespace Brirelor.Models.CallInfo
{
    public class SpeakerCallInfo : CallInfo
    {
        public SpeakerCallInfo(IAudioDeviceSession session, bool initialNcState, bool isFirstCall) : base(
            session,
            isFirstCall,
            ServiceContainer.Instance.Resolve<SpeakerEnergyAccumulator>())
        {
            NoiseStats = new SpeakerNoiseStats(s_nullID, initialNcState);
            _energyAccumulator.BigCumulativeEnergyInfoChanged += OnEnergyInfoChanged;
        }
    }
}
