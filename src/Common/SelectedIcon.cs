/*
 * Bit flags for the icons shown, several of which may be set at once; None (0) means no icon.
 */
using System;

namespace Brirelor.Common
{
    [Flags]
    public enum SelectedIcon
    {
        None = 0,
        FullBand = 1,
        EcoMode = 2,
        HDNotSupported = 4,
        BvcDefault = 8,
        BvcSuccess = 16,
        BvcQuestionmark = 32,
        BvcWarning = 64
    }
}
