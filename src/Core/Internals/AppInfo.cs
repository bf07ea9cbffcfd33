using Brirelor.AppHelper;
using Brirelor.Models;
using Shared.Interops.IMMDeviceAPI;
using System;
using System.Diagnostics;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The application behind an audio session, read from the session and its process.
    /// </summary>
    internal class AppInfo : IAppInfo
    {
        public string ExeName { get; private set; }

        public string DisplayName { get; private set; }

        public uint PID { get; private set; }

        /// <summary>
        /// No app is marked as preferred.
        /// </summary>
        public bool IsFiltered { get; private set; }

        /// <summary>
        /// ExeName is the process's file name ("name.exe", empty if the process is gone). DisplayName
        /// is the name the session gives itself, else the description of the executable, else the
        /// process name.
        /// </summary>
        public static IAppInfo CreateAppInfo(IAudioSessionControl2 audioSessionControl2)
        {
            audioSessionControl2.GetProcessId(out uint pid);
            audioSessionControl2.GetDisplayName(out string sessionName);
            var appInfo = new AppInfo { PID = pid, ExeName = string.Empty };

            // A name starting with "@" is a resource reference, not a name.
            if (!string.IsNullOrEmpty(sessionName) && !sessionName.StartsWith("@"))
            {
                appInfo.DisplayName = sessionName;
            }

            try
            {
                using (var process = Process.GetProcessById((int)pid))
                {
                    appInfo.ExeName = process.ProcessName + ".exe";
                    if (string.IsNullOrEmpty(appInfo.DisplayName))
                    {
                        appInfo.DisplayName = process.ProcessName;
                        // The module of an elevated or other-bitness process cannot be read.
                        var description = process.MainModule?.FileVersionInfo.FileDescription;
                        if (!string.IsNullOrEmpty(description))
                        {
                            appInfo.DisplayName = description;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.GetLogger(nameof(AppInfo)).LogWarning(ex, $"Unable to read the process {pid} of an audio session.");
            }

            appInfo.DisplayName ??= appInfo.ExeName;
            return appInfo;
        }
    }
}
