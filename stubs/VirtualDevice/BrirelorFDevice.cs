// Stand-in for the app's virtual audio driver (native, Windows only), which adds the virtual
// microphone and speaker endpoints and is driven through IBrirelorFDevice. This plain stand-in adds no
// endpoint and never processes audio: it reports that no virtual endpoint exists, records the
// presence state it is given per direction and accepts any report descriptor. It is compiled into the
// program (src/Brirelor.csproj links this file), since it implements the program's interface.

using Brirelor.Models;
using Shared.Interops;
using System.Collections.Generic;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The virtual-device driver stand-in.
    /// </summary>
    internal class BrirelorFDevice : IBrirelorFDevice
    {
        private readonly Dictionary<uint, bool> _presence = new Dictionary<uint, bool>();

        /// <summary>
        /// No virtual endpoint: null.
        /// </summary>
        public IAlveLiaDevice AlveLiaMic => null;

        public IAlveLiaDevice AlveLiaSpeaker => null;

        /// <summary>
        /// Records the state of the direction ((uint)AudioDeviceKind) and succeeds.
        /// </summary>
        public bool SetPresenceState(uint dir, bool bPresense)
        {
            lock (_presence)
            {
                _presence[dir] = bPresense;
            }
            return true;
        }

        public HRESULT ResetReportDescriptor(byte[] repDesc)
        {
            return HRESULT.S_OK;
        }

        /// <summary>
        /// No virtual endpoint exists: false, with both ids null.
        /// </summary>
        public bool IsAudioDevicesExist(out string brirelorMicId, out string brirelorSpkId)
        {
            brirelorMicId = null;
            brirelorSpkId = null;
            return false;
        }

        public void Dispose()
        {
        }
    }
}
