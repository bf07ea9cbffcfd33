namespace Brirelor.BackEnd
{
    /// <summary>
    /// The latest version offered by the server, with its packages and update strategy.
    /// </summary>
    public class VersionInfo
    {
        public string version { get; set; }
        public string os { get; set; }
        public string package_64 { get; set; }
        public string package_86 { get; set; }
        public ReleaseNotes release_notes { get; set; }
        public UpdateStrategy update_strategy { get; set; }
        public bool? is_update { get; set; }
        public string release_channel { get; set; }

        public class ReleaseNotes
        {
            public string url { get; set; }
        }

        /// <summary>
        /// name is "default" or "force"; remind_count is how often the prompt may be put off.
        /// </summary>
        public class UpdateStrategy
        {
            public string name { get; set; }
            public uint remind_count { get; set; }
        }
    }
}
