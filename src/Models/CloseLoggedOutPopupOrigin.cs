/*
 * Records which action closed the logged-out popup: exiting or choosing to sign in.
 */
namespace Brirelor.Models
{
    public enum CloseLoggedOutPopupOrigin
    {
        Exit,
        SignIn
    }
}
