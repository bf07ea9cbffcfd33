/*
 * Declares a setter for the promoted registry value that returns a RegistryEditorResult.
 */
namespace Brirelor.AppHelper
{
    public interface IRegistryEditorFacade
    {
        RegistryEditorResult SetBrirelorIsPromotedValue(bool value);
    }
}
