/*
 * Declares cfgmgr32.dll calls that find a devnode by its instance id, step to its parent and read
 * a devnode property. Reading a property takes two calls: the first has no buffer and learns the
 * size, the second fills a buffer of that size, and string values come back as text.
 */
using System.Runtime.InteropServices;
using Brirelor.Native.Common;

namespace Brirelor.Native.PInvoke
{
    /// <summary>
    /// Configuration manager (cfgmgr32.dll) calls on devnodes.
    /// </summary>
    public static class CfgMgr32
    {
        [DllImport("cfgmgr32.dll", EntryPoint = "CM_Locate_DevNodeW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern CONFIGRET CM_Locate_DevNode(out uint pdnDevInst, string pDeviceID, CM_LOCATE_DEVNODE ulFlags);

        [DllImport("cfgmgr32.dll", ExactSpelling = true)]
        public static extern CONFIGRET CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, int ulFlags);

        [DllImport("cfgmgr32.dll", ExactSpelling = true)]
        private static extern CONFIGRET CM_Get_DevNode_PropertyW(uint dnDevInst, ref DEVPROPKEY PropertyKey,
            out DEVPROPTYPE PropertyType, [Out] byte[] PropertyBuffer, ref uint PropertyBufferSize, uint ulFlags);

        /// <summary>
        /// Reads a devnode property. A string value is returned as a string, any other type as its
        /// raw bytes; null when the property cannot be read.
        /// </summary>
        public static object CM_Get_DevNode_Property(uint dnDevInst, DEVPROPKEY propertyKey, out DEVPROPTYPE propertyType)
        {
            uint size = 0;
            // With a null buffer and a size of 0, a property that can be read reports
            // CR_BUFFER_SMALL and sets size to the bytes it needs, so any other result gives null.
            CONFIGRET r = CM_Get_DevNode_PropertyW(dnDevInst, ref propertyKey, out propertyType, null, ref size, 0);
            if (r != CONFIGRET.CR_BUFFER_SMALL)
            {
                return null;
            }

            var buffer = new byte[size];
            // The size goes in by ref, so after this call it holds the number of bytes actually
            // written.
            r = CM_Get_DevNode_PropertyW(dnDevInst, ref propertyKey, out propertyType, buffer, ref size, 0);
            if (r != CONFIGRET.CR_SUCCESS)
            {
                return null;
            }

            if (propertyType == DEVPROPTYPE.DEVPROP_TYPE_STRING)
            {
                // The size is in bytes and UTF-16 uses two per character, so 10 bytes give 5
                // characters; the terminating null characters are trimmed, so "abcd\0" becomes
                // "abcd".
                return System.Text.Encoding.Unicode.GetString(buffer, 0, (int)size).TrimEnd('\0');
            }

            return buffer;
        }
    }
}
