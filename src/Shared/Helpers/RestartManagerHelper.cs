using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Shared.Helpers
{
    /// <summary>
    /// Asks the Windows Restart Manager which processes hold a file open.
    /// </summary>
    public static class RestartManagerHelper
    {
        private const int RmRebootReasonNone = 0;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;
        private const int ERROR_MORE_DATA = 234;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, [In] RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// Returns the reboot reason of the Restart Manager (0: none) and the names of the processes that lock the file.
        /// </summary>
        public static uint GetFileLockers(string fullPath, out List<string> processNames)
        {
            processNames = new List<string>();
            uint rebootReasons = RmRebootReasonNone;

            int res = RmStartSession(out uint handle, 0, Guid.NewGuid().ToString());
            if (res != 0) { throw new ExternalException("RmStartSession failed", res); }

            try
            {
                res = RmRegisterResources(handle, 1, new[] { fullPath }, 0, null, 0, null);
                if (res != 0) { throw new ExternalException("RmRegisterResources failed", res); }

                uint needed;
                uint count = 0;
                res = RmGetList(handle, out needed, ref count, null, ref rebootReasons);
                if (res == ERROR_MORE_DATA)
                {
                    var infos = new RM_PROCESS_INFO[needed];
                    count = needed;
                    res = RmGetList(handle, out needed, ref count, infos, ref rebootReasons);
                    for (int i = 0; res == 0 && i < count; i++)
                    {
                        processNames.Add($"{infos[i].strAppName}({infos[i].Process.dwProcessId})");
                    }
                }
                if (res != 0) { throw new ExternalException("RmGetList failed", res); }
            }
            finally
            {
                RmEndSession(handle);
            }

            return rebootReasons;
        }
    }
}
