using System;

namespace Brirelor.Models
{
    /// <summary>
    /// Control state of a device kind; None is 0.
    /// </summary>
    [Flags]
    public enum ADMStateFlags
    {
        None = 0
    }
}
