using System;

namespace Brirelor.Models
{
    public class ForceDisableAppArgs : EventArgs
    {
        /// <summary>
        /// Carries whether the app is being force-disabled (true) or re-enabled (false).
        /// </summary>
        public ForceDisableAppArgs(bool isDisabled)
        {
            IsDisabled = isDisabled;
        }
        public bool IsDisabled { get; set; }
    }
}
