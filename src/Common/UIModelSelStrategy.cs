/*
 * Strategy choices offered in the UI; numbering starts at 1, so 0 is not a defined member.
 */
namespace Brirelor.Common
{
    public enum UIModelSelStrategy
    {
        Auto = 1,
        BestVoiceQuality = 2,
        LowPower = 3
    }
}
