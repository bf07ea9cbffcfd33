/*
 * Holds the data for a credential prompt: the NetworkCredential given at construction plus title,
 * message, save-checkbox options and an error code, all writable afterwards.
 */
using System.Net;

namespace Brirelor.Models
{
    public class CredentialPromptData
    {
        public CredentialPromptData(NetworkCredential cred)
        {
            Credentials = cred;
        }

        public NetworkCredential Credentials { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public bool SaveChecked { get; set; }

        public bool GenericCredentials { get; set; }

        public bool ShowSaveCheckBox { get; set; }

        public int ErrorCode { get; set; }
    }
}
