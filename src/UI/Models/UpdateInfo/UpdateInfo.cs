/*
 * Copies update details from a version response. If the result is Error, only ResultCode is set
 * and the other properties stay null.
 */
using System;
using Brirelor.BackEnd;

namespace Brirelor.UI.Models.UpdateInfo
{
    public class UpdateInfo
    {
        public UpdateInfo(VersionInfo versionInfo, ResultCode resultCode)
        {
            ResultCode = resultCode;
            if (ResultCode == ResultCode.Error)
            {
                return;
            }

            OS = versionInfo.os;
            ReleaseNotes = versionInfo.release_notes.url;
            Version = versionInfo.version;
            // The package is chosen by the bitness of the operating system, not of the running
            // process.
            Package = Environment.Is64BitOperatingSystem
                ? versionInfo.package_64
                : versionInfo.package_86;
        }
        public string OS { get; }
        public string ReleaseNotes { get; }
        public string Package { get; }
        public string Version { get; }
        public ResultCode ResultCode { get; set; }
    }
}
