using System;
using System.Runtime.InteropServices;
using Shared.Interops.IMMDeviceAPI;

namespace Shared.Interops.Extensions
{
    /// <summary>
    /// Typed helpers over the Core Audio declarations.
    /// </summary>
    public static class IMMDeviceAPIExtensions
    {
        /// <summary>
        /// CLSCTX_ALL: in-process, local and remote servers.
        /// </summary>
        private const uint CLSCTX_ALL = 0x17;

        private const ushort VT_EMPTY = 0;
        private const ushort VT_UI4 = 19;
        private const ushort VT_LPWSTR = 31;
        private const ushort VT_BLOB = 65;
        private const ushort VT_CLSID = 72;

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear(ref PROPVARIANT pvar);

        /// <summary>
        /// Activates the interface T (by its interface id) on the device. obj is null unless the
        /// result is a success code.
        /// </summary>
        public static HRESULT Activate<T>(this IMMDevice device, out T obj) where T : class
        {
            Guid iid = typeof(T).GUID;
            HRESULT hr = device.Activate(ref iid, CLSCTX_ALL, IntPtr.Zero, out object ppInterface);
            obj = (int)hr >= 0 ? (T)ppInterface : null;
            return hr;
        }

        /// <summary>
        /// Reads a property and frees the PROPVARIANT. Handles VT_LPWSTR (string), VT_UI4 (uint),
        /// VT_CLSID (Guid) and VT_BLOB (a structure T, or byte[]); an empty value gives default(T).
        /// </summary>
        public static T GetValue<T>(this IPropertyStore store, PROPERTYKEY key)
        {
            store.GetValue(ref key, out PROPVARIANT pv);
            try
            {
                switch (pv.vt)
                {
                    case VT_EMPTY:
                        return default;
                    case VT_LPWSTR:
                        return (T)(object)Marshal.PtrToStringUni(pv.data1);
                    case VT_UI4:
                        return (T)(object)unchecked((uint)pv.data1.ToInt64());
                    case VT_CLSID:
                        return (T)(object)Marshal.PtrToStructure<Guid>(pv.data1);
                    case VT_BLOB:
                        if (typeof(T).IsValueType)
                        {
                            return Marshal.PtrToStructure<T>(pv.data2);
                        }
                        var blob = new byte[unchecked((uint)pv.data1.ToInt64())];
                        Marshal.Copy(pv.data2, blob, 0, blob.Length);
                        return (T)(object)blob;
                    default:
                        throw new NotSupportedException($"PROPVARIANT type {pv.vt} is not supported.");
                }
            }
            finally
            {
                PropVariantClear(ref pv);
            }
        }
    }
}
