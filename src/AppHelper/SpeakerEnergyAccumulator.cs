using Shared.Interops;

namespace Brirelor.AppHelper
{
    public class SpeakerEnergyAccumulator : EnergyAccumulator
    {
        /// NOTE: for now we keep speech data sanity accountable for mic only
        protected override void AccumulateSecondarySpeechData(SecondarySpeechStatus secondarySpeechStatus)
        {
            //No-op for Speaker
        }
    }
}
