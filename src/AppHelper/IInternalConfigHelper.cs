namespace Brirelor.AppHelper
{
    /// <summary>
    /// Internal switches read from the configuration.
    /// </summary>
    public interface IInternalConfigHelper
    {
        bool UIAutomationEnabled { get; }
    }
}
