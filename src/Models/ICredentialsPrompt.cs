/*
 * Shows a credentials prompt for the given data and returns how the user answered it.
 */
namespace Brirelor.Models
{
    public interface ICredentialsPrompt
    {
        PromptResult Prompt(CredentialPromptData data);
    }
}
