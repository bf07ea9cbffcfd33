/*
 * Holds string identifiers for menu commands.
 */
namespace Brirelor.UI
{
    public static class Constants
    {
        /// <summary>
        /// These are const, so their values are copied into every assembly that uses them at
        /// compile time; changing a value means rebuilding those callers.
        /// </summary>
        public const string ABOUT = "About";

        public const string PREFERENCES = "Preferences";

        public const string CHECK_FOR_UPDATE = "CheckForUpdate";

        /// <summary>
        /// Some values differ from their constant names, such as "ReportAProblem" and
        /// "SetupBrirelor", so code matching on strings must use the values.
        /// </summary>
        public const string REPORT_PROBLEM = "ReportAProblem";

        public const string GET_DEBUG_LOGS = "GetDebugLogs";

        public const string CONTACT_SUPPORT = "ContactSupport";

        public const string WHATS_NEW = "WhatsNew";

        public const string SETUP_BRIRELOR = "SetupBrirelor";

        public const string SIGN_OUT = "SignOut";

        public const string QUIT = "Quit";

        public const string RELAUNCH = "Relaunch";
    }
}
