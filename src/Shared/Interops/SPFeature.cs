using System;

namespace Shared.Interops
{
    /// <summary>
    /// Processing features of a stream session; combined as flags.
    /// </summary>
    [Flags]
    public enum SPFeature
    {
        SP_FEATURE_NONE = 0,
        SP_FEATURE_NC = 1,
    }
}
