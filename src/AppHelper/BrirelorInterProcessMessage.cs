/*
 * Enumerates message kinds passed between application processes; the only member is a URI command.
 */
namespace Brirelor.AppHelper
{
    public enum BrirelorInterProcessMessage
    {
        UriCommand
    }
}
