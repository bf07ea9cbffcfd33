/*
 * Checks the Authenticode signatures of DLLs in the current process and keeps the results in
 * static counters and a fixed-size failure list. SetLoadOrder narrows the DLL search order.
 * CheckOne, CheckPreloaded (modules already loaded) and the loader callback set up by
 * RegisterCallBack (later loads) all check modules through TrustModuleOrExit. That method skips
 * the Windows folder, times the verification and appends failures to the list. The getters read
 * this shared state to report counts, the newest failure and the full list.
 */
using Brirelor.Common.Abstractions;
using Shared.Interops;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static Shared.Interops.SafeNativeMethods;
using SafeNativeMethods = Shared.Interops.SafeNativeMethods;

namespace Brirelor.AppHelper
{
    public class DLLHelper
    {
        /// <summary>
        /// Capacity of s_dllList; TrustModuleOrExit fills only slots 0 to 48, so at most 49
        /// failures are kept.
        /// </summary>
        private const int DLL_LIST_ARRAY_LENGTH = 50;

        private static int s_loadValidationTicks = 0;
        private static int s_checkedDLLs = 0;
        /// <summary>
        /// Failure entries of the form "path | detail"; unused slots stay null and are filtered out
        /// by GetList and GetListWithDetails.
        /// </summary>
        private static string[] s_dllList = new string[DLL_LIST_ARRAY_LENGTH];
        /// <summary>
        /// Number of stored failures, which is also the next free slot.
        /// </summary>
        private static int s_dllListIndex = 0;

        /// <summary>
        /// Message of the last exception caught in LoadModuleNotification, where exceptions are
        /// caught instead of thrown.
        /// </summary>
        public volatile static string LastError = "";
        public static void SetLoadOrder()
        {
            // Passing null resets any directory added by an earlier SetDllDirectory call; each
            // failing step throws a Win32Exception built from the last Win32 error.
            if (!SafeNativeMethods.Kernel32.SetDllDirectory(null))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            if (!SafeNativeMethods.Kernel32.SetDllDirectory(""))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // Turns on safe search mode for SearchPath so the current directory is searched after
            // the system folders; the PERMANENT flag keeps it on for the rest of the process.
            if (!SafeNativeMethods.Kernel32.SetSearchPathMode(SafeNativeMethods.Kernel32.BASE_SEARCH_PATH_ENABLE_SAFE_SEARCHMODE |
                SafeNativeMethods.Kernel32.BASE_SEARCH_PATH_PERMANENT))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Runs wintrust.dll from the system folder through TrustModuleOrExit and discards the
        /// result; a failure shows only in the failure list.
        /// </summary>
        public static void CheckOne()
        {
            TrustModuleOrExit(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\wintrust.dll");

        }

        /// <summary>
        /// Takes a Toolhelp snapshot of the current process's modules and checks each one;
        /// per-module results are discarded and failures appear only in the failure list.
        /// </summary>
        public static void CheckPreloaded()
        {
            uint pid = SafeNativeMethods.Kernel32.GetCurrentProcessId();

            IntPtr snap = SafeNativeMethods.THelp32.CreateToolhelp32Snapshot(SafeNativeMethods.THelp32.TH32CS.TH32CS_SNAPMODULE, pid);
            // If the snapshot cannot be taken, no module is checked and nothing is reported.
            if (snap == SafeNativeMethods.THelp32.INVALID_HANDLE_VALUE)
            {
                return;
            }

            SafeNativeMethods.THelp32.MODULEENTRY32 module = SafeNativeMethods.THelp32.MODULEENTRY32.Default;
            bool isCopy;
            isCopy = THelp32.Module32First(snap, ref module);
            while (isCopy)
            {
                TrustModuleOrExit(module.szExePath);
                isCopy = SafeNativeMethods.THelp32.Module32Next(snap, ref module);
            }
            SafeNativeMethods.Kernel32.CloseHandle(snap);
        }

        /// <summary>
        /// Returns true for modules under the Windows folder and for those WinVerifyTrust accepts;
        /// otherwise it records the path with the verifier's detail and returns false. Every path
        /// outside the Windows folder adds to the check count and the timing.
        /// </summary>
        public static bool TrustModuleOrExit(string moduleName, ILogger logger = null)
        {

            // Example: with a Windows folder of C:\Windows, "C:\WINDOWS\System32\x.dll" is skipped
            // while "C:\WindowsApps\x.dll" is verified, because the prefix includes the trailing
            // backslash.
            string winPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower();
            // Any path inside the Windows folder, compared case-insensitively, is accepted
            // without verification.
            if (moduleName.ToLower().StartsWith(winPath + "\\"))
            {
                // Windows folder skip
                return true;
            }

            int start = Environment.TickCount;
            string detailMsg = "";

            HRESULT resultHR;

            bool result = AuthenticodeTools.WinVerifyTrust(moduleName, out detailMsg, out resultHR);
            Console.WriteLine($"{result} - {moduleName}");

            // Subtracting two TickCount values still gives the elapsed milliseconds after
            // TickCount wraps, since int arithmetic is unchecked by default.
            Interlocked.Add(ref s_loadValidationTicks, Environment.TickCount - start);
            Interlocked.Increment(ref s_checkedDLLs);


            if (!result)
            {
                // Once 49 failures are stored, further failures still return false but are not
                // listed, and GetErrNumber stops growing.
                if (s_dllListIndex < (DLL_LIST_ARRAY_LENGTH - 1))
                {
                    // A module that fails twice is stored twice; GetList and GetListWithDetails
                    // drop the duplicates, GetErrNumber does not.
                    s_dllList[s_dllListIndex] = moduleName + " | " + detailMsg;
                    Interlocked.Increment(ref s_dllListIndex);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Held in a static field so the delegate passed to native code stays reachable while
        /// registered; a delegate referenced only from native code can be collected.
        /// </summary>
        private static NtDll.LdrDllNotification s_loadModule;
        /// <summary>
        /// Handle from LdrRegisterDllNotification; IntPtr.Zero means RegisterCallBack has not
        /// succeeded, and UnregisterCallBack then does nothing.
        /// </summary>
        private static IntPtr s_cookie = IntPtr.Zero;

        /// <summary>
        /// Called by the loader for each DLL load and unload; only loads are checked, by the full
        /// path from the notification data. Exceptions are caught so none escapes into the native
        /// caller.
        /// </summary>
        public static void LoadModuleNotification(NtDll.LDR_DLL_NOTIFICATION_REASON NotificationReason, 
            ref NtDll.LDR_DLL_NOTIFICATION_DATA NotificationData, [In][Optional] IntPtr Context)
        {
            try
            {
                switch (NotificationReason)
                {
                    case NtDll.LDR_DLL_NOTIFICATION_REASON.LDR_DLL_NOTIFICATION_REASON_LOADED:
                        TrustModuleOrExit(NtDll.UNICODE_STRING.UnicodeString(NotificationData.Loaded.FullDllName));
                        break;
                    case NtDll.LDR_DLL_NOTIFICATION_REASON.LDR_DLL_NOTIFICATION_REASON_UNLOADED:

                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
        }

        /// <summary>
        /// A failing status is logged only when a logger is passed and is never thrown.
        /// </summary>
        public static void UnregisterCallBack(ILogger logger = null)
        {
            if (s_cookie == IntPtr.Zero)
            {
                return;
            }
            var res=NtDll.LdrUnregisterDllNotification(s_cookie);
            if (res != NtDll.NtStatus.STATUS_SUCCESS && logger != null)
            {
                logger.LogError($"UnregisterCallBack failed:{res}");
            }
        }

        /// <summary>
        /// Assigns the delegate field before registering with flags 0; throws if the status is not
        /// STATUS_SUCCESS.
        /// </summary>
        public static void RegisterCallBack()
        {
            s_loadModule = LoadModuleNotification;
            NtDll.NtStatus res = NtDll.LdrRegisterDllNotification(0, s_loadModule, IntPtr.Zero, out s_cookie);
            if (res != NtDll.NtStatus.STATUS_SUCCESS)
            {
                throw new Exception($"RegisterCallBack error:{res}");
            }
        }

        /// <summary>
        /// Counts stored failures, duplicates included, capped at 49.
        /// </summary>
        public static int GetErrNumber()
        {
            return s_dllListIndex;
        }

        public static string GetLastErrorMsg()
        {
            // The newest entry sits one below the index. Example: index 3 reads slot 2. With index
            // 0, slot 0 is read, which is still null, so the result is "".
            int di = s_dllListIndex == 0 ? 0 : s_dllListIndex-1;
            if (s_dllList[di] == null)
            {
                return "";
            }
            return s_dllList[di];
        }

        /// <summary>
        /// Distinct failure entries joined with ";"; empty when nothing failed.
        /// </summary>
        public static string GetList()
        {
            return String.Join(";", s_dllList.Where(x => x != null).Distinct().ToArray());
        }

        /// <summary>
        /// A header with the checked count, stored-failure count and total ticks, then each
        /// distinct failure on its own line.
        /// </summary>
        public static string GetListWithDetails()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine($"Module validations: count:{s_checkedDLLs}, err:{s_dllListIndex}. ticks {s_loadValidationTicks}");
            result.Append(String.Join(Environment.NewLine, s_dllList.Where(x => x != null).Distinct().ToArray()));
            return result.ToString();
        }
    }
}
