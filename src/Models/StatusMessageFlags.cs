using System;

namespace Brirelor.Models
{
    /// <summary>
    /// Display flags of a status message; None is 0.
    /// </summary>
    [Flags]
    public enum StatusMessageFlags
    {
        None = 0
    }
}
