/*
 * Event arguments for a started call, giving the display name and whether it is the first call;
 * both stay writable.
 */
using System;

namespace Brirelor.Models
{
    public class CallStartedArgs :EventArgs
    {
        public CallStartedArgs(string displayName, bool isFirstCall)
        {
            DisplayName = displayName;
            IsFirstCall = isFirstCall;
        }
        public string DisplayName { get; set; }
        public bool IsFirstCall { get; set; }
    }
}
