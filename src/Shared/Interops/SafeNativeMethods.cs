using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Shared.Interops
{
    /// <summary>
    /// Win32 entry points the program calls, grouped by the system library that exports them.
    /// </summary>
    public static class SafeNativeMethods
    {
        #region User32
        public static class User32
        {
            public const int WM_CLOSE = 0x0010;
            public const int WM_QUERYENDSESSION = 0x0011;
            public const int WM_ENDSESSION = 0x0016;
            public const int WM_COPYDATA = 0x004A;

            /// <summary>
            /// The block that WM_COPYDATA passes in its lParam.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct COPYDATASTRUCT
            {
                public IntPtr dwData;
                public int cbData;
                public IntPtr lpData;
            }

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool BringWindowToTop(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DestroyIcon(IntPtr hIcon);
        }
        #endregion

        #region Kernel32
        public static class Kernel32
        {
            public const uint BASE_SEARCH_PATH_ENABLE_SAFE_SEARCHMODE = 0x00000001;
            public const uint BASE_SEARCH_PATH_PERMANENT = 0x00008000;

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetDllDirectory(string lpPathName);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetSearchPathMode(uint Flags);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern uint GetCurrentProcessId();

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CloseHandle(IntPtr hObject);
        }
        #endregion

        #region THelp32
        /// <summary>
        /// Tool Help snapshots (tlhelp32.h), exported by kernel32.
        /// </summary>
        public static class THelp32
        {
            public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            [Flags]
            public enum TH32CS : uint
            {
                TH32CS_SNAPMODULE = 0x00000008,
            }

            /// <summary>
            /// MODULEENTRY32W. dwSize must be set before the first call; Default does that.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct MODULEENTRY32
            {
                private const int MAX_MODULE_NAME32 = 255;
                private const int MAX_PATH = 260;

                public uint dwSize;
                public uint th32ModuleID;
                public uint th32ProcessID;
                public uint GlblcntUsage;
                public uint ProccntUsage;
                public IntPtr modBaseAddr;
                public uint modBaseSize;
                public IntPtr hModule;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_MODULE_NAME32 + 1)]
                public string szModule;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
                public string szExePath;

                public static MODULEENTRY32 Default
                {
                    get { return new MODULEENTRY32 { dwSize = (uint)Marshal.SizeOf(typeof(MODULEENTRY32)) }; }
                }
            }

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr CreateToolhelp32Snapshot(TH32CS dwFlags, uint th32ProcessID);

            [DllImport("kernel32.dll", EntryPoint = "Module32FirstW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Module32First(IntPtr hSnapshot, ref MODULEENTRY32 lpme);

            [DllImport("kernel32.dll", EntryPoint = "Module32NextW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Module32Next(IntPtr hSnapshot, ref MODULEENTRY32 lpme);
        }
        #endregion

        #region NtDll
        /// <summary>
        /// Loader notifications of DLL loads and unloads (LdrRegisterDllNotification).
        /// </summary>
        public static class NtDll
        {
            public enum NtStatus : uint
            {
                STATUS_SUCCESS = 0x00000000,
            }

            public enum LDR_DLL_NOTIFICATION_REASON : uint
            {
                LDR_DLL_NOTIFICATION_REASON_LOADED = 1,
                LDR_DLL_NOTIFICATION_REASON_UNLOADED = 2,
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct UNICODE_STRING
            {
                /// <summary>
                /// Length in bytes, without a terminating null.
                /// </summary>
                public ushort Length;
                public ushort MaximumLength;
                public IntPtr Buffer;

                /// <summary>
                /// Reads the string that a PCUNICODE_STRING points to; null for a null pointer.
                /// </summary>
                public static string UnicodeString(IntPtr pUnicodeString)
                {
                    if (pUnicodeString == IntPtr.Zero)
                    {
                        return null;
                    }

                    var us = Marshal.PtrToStructure<UNICODE_STRING>(pUnicodeString);
                    if (us.Buffer == IntPtr.Zero)
                    {
                        return string.Empty;
                    }

                    return Marshal.PtrToStringUni(us.Buffer, us.Length / 2);
                }
            }

            /// <summary>
            /// LDR_DLL_LOADED_NOTIFICATION_DATA; the unloaded data has the same layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct LDR_DLL_LOADED_NOTIFICATION_DATA
            {
                public uint Flags;
                /// <summary>
                /// PCUNICODE_STRING: read it with UNICODE_STRING.UnicodeString.
                /// </summary>
                public IntPtr FullDllName;
                public IntPtr BaseDllName;
                public IntPtr DllBase;
                public uint SizeOfImage;
            }

            /// <summary>
            /// The native union of the loaded and unloaded data, which share one layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct LDR_DLL_NOTIFICATION_DATA
            {
                public LDR_DLL_LOADED_NOTIFICATION_DATA Loaded;
            }

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void LdrDllNotification(LDR_DLL_NOTIFICATION_REASON NotificationReason,
                ref LDR_DLL_NOTIFICATION_DATA NotificationData, IntPtr Context);

            [DllImport("ntdll.dll")]
            public static extern NtStatus LdrRegisterDllNotification(uint Flags, LdrDllNotification NotificationFunction,
                IntPtr Context, out IntPtr Cookie);

            [DllImport("ntdll.dll")]
            public static extern NtStatus LdrUnregisterDllNotification(IntPtr Cookie);
        }
        #endregion

        #region Shell32
        public static class Shell32
        {
            /// <summary>
            /// lpIconPath must hold MAX_PATH characters: it may receive the path of the file that
            /// holds the icon.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr ExtractAssociatedIcon(HandleRef hInst, StringBuilder lpIconPath, ref int lpiIcon);

            public const int NIM_ADD = 0x0;
            public const int NIM_DELETE = 0x2;
            public const int NIF_MESSAGE = 0x1;
            public const int NIF_ICON = 0x2;
            public const int NIF_TIP = 0x4;

            /// <summary>
            /// A notification-area icon (NOTIFYICONDATAW): uCallbackMessage is sent to hWnd with the
            /// mouse message in lParam.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct NOTIFYICONDATA
            {
                public int cbSize;
                public IntPtr hWnd;
                public int uID;
                public int uFlags;
                public int uCallbackMessage;
                public IntPtr hIcon;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szTip;
                public int dwState;
                public int dwStateMask;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szInfo;
                public int uTimeoutOrVersion;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szInfoTitle;
                public int dwInfoFlags;
                public Guid guidItem;
                public IntPtr hBalloonIcon;
            }

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Shell_NotifyIcon(int dwMessage, ref NOTIFYICONDATA lpData);
        }
        #endregion
    }
}
