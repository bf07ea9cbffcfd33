using Brirelor.Notifications;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Fills BrirelorData with general info and serializes it to JSON.
    /// </summary>
    public interface IBrirelorDataHelper
    {
        void CollectGeneralInfo(BrirelorData brirelorData);
        string SerializeAsJson(BrirelorData brirelorData);
    }
}
