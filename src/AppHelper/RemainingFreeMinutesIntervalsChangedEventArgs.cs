using System;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Raised by the notifications manager when the free minutes balance of the profile changes.
    /// </summary>
    public class RemainingFreeMinutesIntervalsChangedEventArgs : EventArgs
    {
    }
}
