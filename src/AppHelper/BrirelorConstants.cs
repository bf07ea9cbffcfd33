/*
 * Holds shared constants: a fetch interval of 21600000 ms (six hours), a 10 ms frame duration,
 * token and session name strings, and the executable name.
 */
namespace Brirelor.AppHelper
{
    public static class BrirelorConstants
    {
        public const uint FetchIntervalMilliSeconds = 21600000;
        public const int SINGLE_FRAME_DURATION_MS = 10;
        public const string AppTokenStr = "AppToken";
        public const string AppTokenEncryptedStr = "APT";
        public const string SessionIDStr = "SessionID";
        public const string ExeName = "Brirelor";
    }
}
