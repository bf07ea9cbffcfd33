using System;

namespace Brirelor.Models
{
    /// <summary>
    /// Internal is 0, so HasFlag(Internal) is always true. BrirelorDevice is 32 and PartyDevice is
    /// 64, so BothDevices is 96.
    /// </summary>
    [Flags]
    public enum MuteStateChangeOrigin : uint
    {
        Internal        = 0,
        Initial         = 1,
        External        = 2,
        BrirelorDevice     = 1 << 5,
        PartyDevice     = 1 << 6,
        BothDevices     = BrirelorDevice | PartyDevice
    }
}
