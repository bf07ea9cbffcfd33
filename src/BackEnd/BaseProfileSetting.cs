namespace Brirelor.BackEnd
{
    /// <summary>
    /// Base of the profile settings; a missing available flag stays null.
    /// </summary>
    public class BaseProfileSetting
    {
        public bool? available { get; set; }
    }
}
