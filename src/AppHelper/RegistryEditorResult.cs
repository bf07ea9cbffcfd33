/*
 * Outcome of a registry edit: success, a key that could not be opened, or a path that was not
 * found.
 */
namespace Brirelor.AppHelper
{
    public enum RegistryEditorResult
    {
        Success,
        KeyOpenFailed,
        PathNotFound
    }
}
