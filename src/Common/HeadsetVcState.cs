/*
 * Two-state setting for headset VC: automatic or off.
 */
namespace Brirelor.Common
{
    public enum HeadsetVcState
    {
        Auto,
        Off
    }
}
