using System;
using System.Runtime.InteropServices;

namespace Brirelor.Native.Common
{
    // Types of cfgmgr32.h / devpropdef.h / devpkey.h used with Brirelor.Native.PInvoke.CfgMgr32.

    /// <summary>
    /// Result of a configuration manager call.
    /// </summary>
    public enum CONFIGRET : uint
    {
        CR_SUCCESS = 0x00000000,
        CR_BUFFER_SMALL = 0x0000001A,
    }

    /// <summary>
    /// CM_LOCATE_DEVNODE_XXX flags of CM_Locate_DevNode.
    /// </summary>
    [Flags]
    public enum CM_LOCATE_DEVNODE : uint
    {
        NORMAL = 0x00000000,
    }

    /// <summary>
    /// Type of a device property value.
    /// </summary>
    public enum DEVPROPTYPE : uint
    {
        /// <summary>
        /// A null-terminated UTF-16 string.
        /// </summary>
        DEVPROP_TYPE_STRING = 0x00000012,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DEVPROPKEY
    {
        public Guid fmtid;
        public uint pid;

        public DEVPROPKEY(Guid fmtid, uint pid)
        {
            this.fmtid = fmtid;
            this.pid = pid;
        }
    }

    public static class PropertyKeys
    {
        /// <summary>
        /// Device instance id of the parent devnode.
        /// </summary>
        public static readonly DEVPROPKEY DEVPKEY_Device_Parent =
            new DEVPROPKEY(new Guid("4340A6C5-93FA-4706-972C-7B648008A5A7"), 8);
    }
}
