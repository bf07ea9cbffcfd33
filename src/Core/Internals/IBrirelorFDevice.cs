/*
 * Declares a device that exposes mic and speaker AlveLia devices, sets presence per direction,
 * resets its report descriptor and checks whether its audio devices exist.
 */
using Brirelor.Models;
using Shared.Interops;

namespace Brirelor.Core.Internals
{
    public interface IBrirelorFDevice
    {
        IAlveLiaDevice AlveLiaMic { get; }
        IAlveLiaDevice AlveLiaSpeaker { get; }
        bool SetPresenceState(uint dir, bool bPresense);
        void Dispose();
        HRESULT ResetReportDescriptor(byte[] repDesc);
        bool IsAudioDevicesExist(out string brirelorMicId, out string brirelorSpkId);
    }
}
