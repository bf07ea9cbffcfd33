/*
 * Bit flags for model-selection strategies, so several can combine; zero means none is set up.
 */
using System;

namespace Brirelor.Common
{
    [Flags]
    public enum ModelSelStrategy
    {
        NotSetUp = 0,
        BestNC = 1,
        BestVoiceQuality = 2,
        LowPower = 4,
        HeadsetVC = 8
    }
}
