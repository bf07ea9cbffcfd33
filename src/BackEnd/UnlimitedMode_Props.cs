/*
 * Carries the unlimited mode banner texts sent inside the profile's plan mode
 * (UserProfileInfo.PlanMode.props).
 */
namespace Brirelor.BackEnd
{
    /// <summary>
    /// Texts of the unlimited mode banner.
    /// </summary>
    public class UnlimitedMode_Props
    {
        /// <summary>
        /// May be missing like any nested profile part, so check it for null before reading the
        /// texts.
        /// </summary>
        public UIInfo ui_info { get; set; }

        public class UIInfo
        {
            public string text1 { get; set; }
            public string text2 { get; set; }
            public string button_name { get; set; }
            public string button_res_name { get; set; }
        }
    }
}
