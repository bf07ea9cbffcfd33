/*
 * Bit flags describing a model's state; None (0) means no flag is set.
 */
using System;

namespace Brirelor.Common
{
    [Flags]
    public enum ModelState
    {
        None = 0,
        ActiveStream = 1,
        FullBand = 2,
        EcoMode = 4,
        HDNotSupported = 8,
        HeadsetVC = 16
    }
}
