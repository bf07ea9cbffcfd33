/*
 * Holds the custom URI scheme name and three path or parameter words as static strings.
 */
namespace Brirelor.AppHelper
{
    public static class BrirelorSchemeConstants
    {
        public static string Scheme  = "aikrispapp";
        public static string Login   = "login";
        public static string Refresh = "refresh";
        public static string Token   = "token";
    }
}
