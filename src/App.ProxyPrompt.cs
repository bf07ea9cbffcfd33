using Brirelor.BackEnd;
using Brirelor.Services;
using Brirelor.UI;
using DryIoc;

namespace Brirelor.App
{
    public partial class BrirelorApp
    {
        /// <summary>
        /// Gives the web client the proxy credentials dialog.
        /// </summary>
        private static void JoinProxyCredentialsPrompt()
        {
            // Created on the UI thread: the prompt shows its dialog through the dispatcher it captures.
            ServiceContainer.Instance.Resolve<IBrirelorWebClient>().ProxyCredentialsPrompt = new ProxyCredentialsPrompt();
        }
    }
}
