using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.Views;
using DryIoc;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The signed-out popup: its Sign In button opens the sign-in page in the browser.
    /// </summary>
    public class LoggedOutPopupViewModel : BindableBase
    {
        public void SignIn()
        {
            ServiceContainer.Instance.Resolve<IAccountManager>().RequestLogin(Helpers.OpenUrl);
        }
    }
}
