/*
 * Sets the IsPromoted flag for the notification area entry whose executable path names
 * Brirelor.exe, using IRegistryEditor for every registry access. It lists the subkeys under the
 * notify icon settings key. For each subkey it probes access, reads ExecutablePath, checks the
 * name and writes IsPromoted, moving on to the next subkey when any step fails. The first
 * successful write ends the search.
 */
using System;
using Brirelor.Common.Abstractions;

namespace Brirelor.AppHelper
{
    public class RegistryEditorFacade : IRegistryEditorFacade
    {
        private readonly IRegistryEditor _registryEditor;
        private readonly ILogger _logger;

        public RegistryEditorFacade(IRegistryEditor registryEditor)
        {
            _registryEditor = registryEditor;
            _logger = LogWrapper.GetLogger(nameof(RegistryEditorFacade));
        }

        public RegistryEditorResult SetBrirelorIsPromotedValue(bool value)
        {
            var keyPath = @"Control Panel\\NotifyIconSettings";
            var keyNames = _registryEditor.GetSubKeyNames(keyPath);
            foreach (string keyName in keyNames)
            {
                var path = $@"{keyPath}\{keyName}";
                // This is only a probe: OpenKey closes its handle, and the read and write below
                // each reopen the same path.
                if (!_registryEditor.OpenKey(path, System.Security.AccessControl.RegistryRights.ReadKey |
                                                   System.Security.AccessControl.RegistryRights.ReadPermissions |
                                                   System.Security.AccessControl.RegistryRights.WriteKey))
                {
                    _logger.LogInfo($@"{nameof(SetBrirelorIsPromotedValue)}(). Failed to open subkey for writing at path: {path}.");
                    continue;
                }

                if (!_registryEditor.ReadValue(path, "ExecutablePath", out string brirelorPath))
                {
                    _logger.LogError($"{nameof(SetBrirelorIsPromotedValue)}(). Failed to read value from path: {path}, key: ExecutablePath.");
                    continue;
                }

                // Contains is an ordinal, case-sensitive match, so a path spelled brirelor.exe is
                // skipped.
                if (!brirelorPath.Contains("Brirelor.exe"))
                {
                    _logger.LogDebug($"{nameof(SetBrirelorIsPromotedValue)}(). Executable path does not contain expected path key: Brirelor.exe, path: {brirelorPath}.");
                    continue;
                }

                // True becomes 1u and false becomes 0u, stored as a DWORD.
                var valueToInt = (uint)(value ? 1 : 0);
                var writeResult = _registryEditor.WriteValue(path, "IsPromoted", valueToInt);
                if (!writeResult)
                {
                    continue;
                }

                _logger.LogInfo($"{nameof(SetBrirelorIsPromotedValue)}(). Successfully set the IsPromoted value at path: {path}, key: IsPromoted, value: {valueToInt}.");
                return RegistryEditorResult.Success;
            }

            // Also returned when there are no subkeys or when every matching entry failed to be
            // written, so the caller cannot tell these cases apart.
            return RegistryEditorResult.PathNotFound;
        }
    }
}
