namespace Brirelor.AppHelper
{
    /// <summary>
    /// Internal switches from the appSettings of the program's config file; "UIAutomationEnabled"
    /// (true or false) defaults to false.
    /// </summary>
    public class InternalConfigHelper : IInternalConfigHelper
    {
        public bool UIAutomationEnabled =>
            bool.TryParse(AppConfigHelper.GetConfigStringValue(nameof(UIAutomationEnabled), null), out var value) && value;
    }
}
