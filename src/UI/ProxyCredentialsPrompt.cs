/*
 * Shows a proxy credentials dialog on the UI thread and turns its outcome into a PromptResult.
 * Prompt may be called from any thread, because it runs Show synchronously on the dispatcher
 * captured at construction. The static _instance allows only one dialog at a time. A second
 * request while the dialog is open brings it forward, and that request is reported as Cancel.
 */
using Brirelor.UI.Views.Windows;
using Brirelor.UI.ViewModels;
using Brirelor.Models;
using System.Windows.Threading;

namespace Brirelor.UI
{
    internal class ProxyCredentialsPrompt : ICredentialsPrompt
    {
        private static ProxyCredentialsPromptWindow _instance;
        /// <summary>
        /// This is the dispatcher of the thread that constructed the object, so the object must be
        /// created on the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;

        public ProxyCredentialsPrompt()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        PromptResult ICredentialsPrompt.Prompt(CredentialPromptData data)
        {
            PromptResult res = PromptResult.None;
            _dispatcher.Invoke(() =>
            {
                bool? dialogResult = Show(data);
                res = dialogResult == true ? PromptResult.OK : PromptResult.Cancel;
            }, DispatcherPriority.Send);
            return res;
        }

        public bool? Show(CredentialPromptData credData)
        {
            if (_instance is null)
            {
                _instance = new();
                _instance.DataContext = new ProxyCredentialsPromptViewModel(credData);
                // Clearing the static field on close lets the next request open a new dialog.
                _instance.Closed += (s, e) => { _instance = null; };
                return _instance.ShowDialog();
            }
            else
            {
                _instance.BringWindowToTop();
            }

            // Only a second, concurrent request reaches this line, and null maps to Cancel in
            // Prompt.
            return null;
        }
    }
}
