/*
 * Adds one frame's duration to the SecondarySpeechData bucket matching the frame's speech status,
 * giving the time spent in each status since the data was last cleared.
 */
using Shared.Interops;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.AppHelper
{
    public class MicEnergyAccumulator : EnergyAccumulator
    {
        /// NOTE: for now we keep speech data sanity accountable for mic only
        protected override void AccumulateSecondarySpeechData(SecondarySpeechStatus secondarySpeechStatus)
        {
            // NOISE counts as Undefined. Any other value fails an assertion through the resolved
            // IAssertHelper and adds no time.
            switch (secondarySpeechStatus)
            {
                case SecondarySpeechStatus.NOISE:
                    _secondarySpeechData.Undefined += BrirelorConstants.SINGLE_FRAME_DURATION_MS;
                    break;
                case SecondarySpeechStatus.SPEECH:
                    _secondarySpeechData.Detected += BrirelorConstants.SINGLE_FRAME_DURATION_MS;
                    break;
                case SecondarySpeechStatus.NO_SPEECH:
                    _secondarySpeechData.NotDetected += BrirelorConstants.SINGLE_FRAME_DURATION_MS;
                    break;
                default:
                    ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, "Invalid speech status received.");
                    break;
            }
        }
    }
}
