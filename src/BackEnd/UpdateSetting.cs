namespace Brirelor.BackEnd
{
    /// <summary>
    /// Update settings of the profile. prevent_update "on" turns updates off; installation_level
    /// is "user" or "system".
    /// </summary>
    public class UpdateSetting : BaseProfileSetting
    {
        public string prevent_update { get; set; }
        public bool? auto_download { get; set; }
        public BaseProfileSetting popup { get; set; }
        public string installation_level { get; set; }
    }
}
