/*
 * Declares a device that exposes AlveLia mic and speaker objects and controls presence state and
 * the report descriptor. It can also check for its audio devices, returning their IDs.
 */
namespace Brirelor.Models
{
	using Shared.Interops;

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
