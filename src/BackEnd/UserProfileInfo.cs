namespace Brirelor.BackEnd
{
    /// <summary>
    /// The signed-in user's profile as the server sends it. Every nested part may be missing, so
    /// readers walk it with null checks.
    /// </summary>
    public class UserProfileInfo
    {
        public uint id { get; set; }
        public string email { get; set; }
        public string ref_string { get; set; }
        public TeamInfo team { get; set; }
        public PlanMode mode { get; set; }
        public ProfileSettings settings { get; set; }

        public class TeamInfo
        {
            public uint id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// plan_type is numbered as the plan modes of the page data.
        /// </summary>
        public class PlanMode
        {
            public int? plan_type { get; set; }
            public UnlimitedMode_Props props { get; set; }
        }

        public class ProfileSettings
        {
            public BaseProfileSetting quit { get; set; }
            public BaseProfileSetting send_usage_data { get; set; }
            public BaseProfileSetting send_system_user_data { get; set; }
            public UpdateSetting update { get; set; }
            public TalkTimeSettings talk_time { get; set; }
            public BaseProfileSetting widget { get; set; }
            public NcOutSettings nc_out { get; set; }
            public NcInSettings nc_in { get; set; }
        }

        public class NcOutSettings
        {
            public bool? use_cc_models { get; set; }
            public MinutesSettings minutes_settings { get; set; }
            public HeadsetVcSettings headset_vc { get; set; }
            public DefaultDeviceSetting brirelor_mic_as_default { get; set; }
        }

        public class NcInSettings
        {
            public bool? use_cc_models { get; set; }
            public DefaultDeviceSetting brirelor_speaker_as_default { get; set; }
        }

        public class MinutesSettings
        {
            public double? balance { get; set; }
        }

        public class HeadsetVcSettings : BaseProfileSetting
        {
            public TeamDevices team_devices { get; set; }
        }

        /// <summary>
        /// last_updated changes whenever the admin headset lists change.
        /// </summary>
        public class TeamDevices
        {
            public string last_updated { get; set; }
        }

        /// <summary>
        /// state is "always", "never" or "none".
        /// </summary>
        public class DefaultDeviceSetting
        {
            public string state { get; set; }
        }
    }
}
