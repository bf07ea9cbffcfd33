using System;

namespace Brirelor.Models
{
    /// <summary>
    /// Common base of the account and app core result event arguments.
    /// </summary>
    public class ActionResultArgs : EventArgs
    {
    }
}
