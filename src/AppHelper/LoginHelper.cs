using Brirelor.Models;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// How the installation signs in, from the appSettings of the program's config file:
    /// "LoginMode" (Default or Oidc, default Default) and "FqdnBasedInstallId" (true or false,
    /// default false).
    /// </summary>
    public class LoginHelper : ILoginHelper
    {
        public LoginMode LoginMode =>
            System.Enum.TryParse(AppConfigHelper.GetConfigStringValue(nameof(LoginMode), null), true, out LoginMode mode) ? mode : LoginMode.Default;

        public bool FqdnBasedInstallId =>
            bool.TryParse(AppConfigHelper.GetConfigStringValue(nameof(FqdnBasedInstallId), null), out var value) && value;
    }
}
