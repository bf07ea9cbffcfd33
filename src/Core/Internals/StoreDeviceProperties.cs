/*
 * Describes a stored device's state as bit flags, so several properties can be combined in one
 * value.
 */
using System;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// Each member is its own bit (1, 2, 4, 8), so, for example, Inserted | Selected is 3 and
    /// HasFlag can test each property separately.
    /// </summary>
    [Flags]
    public enum StoreDeviceProperties
    {
        Inserted = 1,
        Selected = 2,
        SysDefault = 4,
        SelectionPriority = 8
    }
}
