using Brirelor.Models;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The proxy credentials dialog: shows the prompt's title and message and writes the entered
    /// user name and password into the prompt's credentials.
    /// </summary>
    public class ProxyCredentialsPromptViewModel : BindableBase
    {
        private readonly CredentialPromptData _data;

        public ProxyCredentialsPromptViewModel(CredentialPromptData data)
        {
            _data = data;
        }

        public string Title => _data.Title;

        public string Message => _data.Message;

        public string UserName
        {
            get => _data.Credentials.UserName;
            set => _data.Credentials.UserName = value;
        }

        /// <summary>
        /// Set by the window from its PasswordBox when the user submits.
        /// </summary>
        public string Password
        {
            set => _data.Credentials.Password = value;
        }
    }
}
