/*
 * States of the device: missing, unplugged, plugged or resetting.
 */
namespace Brirelor.Core.Internals
{
    internal enum KFDeviceState
    {
        Missing,
        UnPlugged,
        Plugged,
        Reseting
    }
}
