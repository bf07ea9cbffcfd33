using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Shared.Interops
{
    /// <summary>
    /// Authenticode signature check of a file through wintrust.dll.
    /// </summary>
    public static class AuthenticodeTools
    {
        #region Native declarations
        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2 (softpub.h).
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 1;
        private const uint WTD_STATEACTION_CLOSE = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true)]
        private static extern int WinVerifyTrustNative(IntPtr hwnd, [In] ref Guid pgActionID, ref WINTRUST_DATA pWVTData);
        #endregion

        /// <summary>
        /// Verifies the embedded Authenticode signature of a file without any UI and without
        /// revocation checks.
        /// </summary>
        /// <param name="fileName">Full path of the file.</param>
        /// <param name="detailMsg">Empty on success, otherwise the result code and its system text.</param>
        /// <param name="hr">The result WinVerifyTrust returned.</param>
        /// <returns>True when the signature is present and trusted.</returns>
        public static bool WinVerifyTrust(string fileName, out string detailMsg, out HRESULT hr)
        {
            IntPtr path = IntPtr.Zero;
            IntPtr fileInfo = IntPtr.Zero;
            Guid action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
            var data = new WINTRUST_DATA();

            try
            {
                path = Marshal.StringToHGlobalUni(fileName);

                var file = new WINTRUST_FILE_INFO
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                    pcwszFilePath = path,
                };
                fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(file, fileInfo, false);

                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = WTD_UI_NONE;
                data.fdwRevocationChecks = WTD_REVOKE_NONE;
                data.dwUnionChoice = WTD_CHOICE_FILE;
                data.pFile = fileInfo;
                data.dwStateAction = WTD_STATEACTION_VERIFY;

                hr = (HRESULT)WinVerifyTrustNative(IntPtr.Zero, ref action, ref data);
            }
            finally
            {
                // The verify call keeps state data that only the close action releases.
                if (data.hWVTStateData != IntPtr.Zero)
                {
                    data.dwStateAction = WTD_STATEACTION_CLOSE;
                    WinVerifyTrustNative(IntPtr.Zero, ref action, ref data);
                }

                if (fileInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileInfo);
                }

                if (path != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(path);
                }
            }

            if (hr == HRESULT.S_OK)
            {
                detailMsg = "";
                return true;
            }

            detailMsg = $"0x{(int)hr:X8} {new Win32Exception((int)hr).Message}";
            return false;
        }
    }
}
