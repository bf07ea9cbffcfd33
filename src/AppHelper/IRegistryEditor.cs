/*
 * Declares registry access by key path: open with given rights, list subkeys, and read or write
 * string and uint values, with each read or write reporting success as a bool.
 */
using System.Security.AccessControl;

namespace Brirelor.AppHelper
{
    public interface IRegistryEditor
    {
        bool OpenKey(string keyPath, RegistryRights accessRights);
        string[] GetSubKeyNames(string keyPath);

        bool WriteValue(string keyPath, string valueName, string value);
        bool WriteValue(string keyPath, string valueName, uint value);

        bool ReadValue(string keyPath, string valueName, out string value);
        bool ReadValue(string keyPath, string valueName, out uint value);
    }
}
