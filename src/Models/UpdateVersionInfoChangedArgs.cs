/*
 * Event arguments pairing a VersionInfo with a success flag; both are get-only and fixed in the
 * constructor, and nothing prevents VersionInfo from being null.
 */
using System;
using Brirelor.BackEnd;
using Brirelor.Common;
using Brirelor.UI.Models;

namespace Brirelor.Models
{
    /// Brirelor for Desktop version check.
    public class UpdateVersionInfoChangedArgs : EventArgs
    {
        public UpdateVersionInfoChangedArgs(VersionInfo versionInfo, bool succeeded)
        {
            VersionInfo = versionInfo;
            Succeeded = succeeded;
        }

        public VersionInfo VersionInfo { get; }

        public bool Succeeded { get; }
    }
}
