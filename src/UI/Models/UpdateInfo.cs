/*
 * Flattens backend version info into UI-bindable update details. It picks the installer package
 * for the OS bitness and uses -2 as the result code when no info is available.
 */
using Brirelor.BackEnd;
using System;

namespace Brirelor.UI.Models
{
    using BackEndVersionInfo = BackEnd.VersionInfo;
    public class UpdateInfo
    {
        public UpdateInfo()
        {
            RetrivingResult = -2;
        }
        public UpdateInfo(BackEndVersionInfo versionInfo)
        {
            if (versionInfo != null)
            {
                OS = versionInfo.os;
                ReleaseNotes = versionInfo.release_notes.url;
                Version = versionInfo.version;
                // This checks the operating system, not the process, so a 32-bit process on 64-bit
                // Windows still gets package_64.
                Package = Environment.Is64BitOperatingSystem ? versionInfo.package_64 : versionInfo.package_86;
                RetrivingResult = versionInfo.resultCode;
            }
            else
            {
                // -2 matches the parameterless constructor, so "no version info" reads the same
                // either way.
                RetrivingResult = -2;
            }
        }

        public String OS { get; set; }
        public String ReleaseNotes { get; set; }
        public String Package { get; set; }
        public String Version { get; set; }

        public int RetrivingResult { get; set; }
    }

}
