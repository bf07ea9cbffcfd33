/*
 * Tags a headset as allowed or blocked, with the system, local or admin setting as its source.
 */
namespace Brirelor.AppHelper
{
    public enum HeadsetVcDeviceType
    {
        Undefined,
        SystemAllowed,
        SystemBlocked,
        LocalAllowed,
        AdminAllowed,
        AdminBlocked,
    }
}
