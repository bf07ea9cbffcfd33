/*
 * Reads and writes values in the current user's registry hive behind IRegistryEditor. Each method
 * opens its own key handle from the given path and disposes it before returning. No handle is kept
 * between calls, so a caller can probe a key with OpenKey and then read or write it through
 * separate calls. Failures are logged and turned into false or empty results instead of being
 * thrown.
 */
using System;
using Brirelor.Common.Abstractions;
using Microsoft.Win32;

namespace Brirelor.AppHelper
{
    public class RegistryEditor : IRegistryEditor
    {
        private readonly ILogger _logger;

        public RegistryEditor()
        {
            _logger = LogWrapper.GetLogger(nameof(RegistryEditor));
        }

        /// <summary>
        /// Checks whether the key opens with the requested rights, then closes the handle at once,
        /// so a true result grants nothing to later calls.
        /// </summary>
        public bool OpenKey(string keyPath, System.Security.AccessControl.RegistryRights accessRights)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath, accessRights))
                {
                    // OpenSubKey yields null for a missing key, which maps to false; a lack of
                    // permission throws instead and lands in the catch.
                    return key != null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogInfo($"{nameof(OpenKey)}(). Failed to open key by given {nameof(keyPath)}: {keyPath}, ExMessage: {ex.Message}");
                return false;
            }
        }

        public string[] GetSubKeyNames(string keyPath)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    // A missing key gives null, so it and the error path both return an empty
                    // array, letting callers loop without a null check.
                    return key?.GetSubKeyNames() ?? Array.Empty<string>();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"{nameof(GetSubKeyNames)}(). Error enumerating subkeys: {ex.Message}");
                return Array.Empty<string>();
            }
        }

        public bool WriteValue(string keyPath, string valueName, string value)
        {
            try
            {
                // The true argument requests a writable handle, which SetValue needs.
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue(valueName, value, RegistryValueKind.String);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogWarning($"{nameof(WriteValue)}(). Error writing to registry: {exception.Message}");
            }

            return false;
        }

        public bool WriteValue(string keyPath, string valueName, uint value)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    if (key != null)
                    {
                        // Stored as REG_DWORD, so for example 1u is written as the 32-bit value 1.
                        key.SetValue(valueName, value, RegistryValueKind.DWord);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogWarning($"{nameof(WriteValue)}(). Error writing to registry: {exception.Message}");
            }

            return false;
        }

        public bool ReadValue(string keyPath, string valueName, out string value)
        {
            value = null;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        var readValue = key.GetValue(valueName);
                        // Only string data such as REG_SZ counts as found; a missing value comes
                        // back null, and any other kind, such as a DWORD, fails the type test, so
                        // the method returns false with value still null.
                        if (readValue != null && readValue is string)
                        {
                            value = readValue as string;
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogWarning($"{nameof(ReadValue)}(). Error reading from registry: {exception.Message}");
            }

            return false;
        }

        public bool ReadValue(string keyPath, string valueName, out uint value)
        {
            value = default;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        var readValue = key.GetValue(valueName);
                        // The registry returns DWORD data as a boxed int, so that type is tested
                        // before converting to uint; any other kind returns false with value left
                        // at 0.
                        if (readValue != null && readValue is int)
                        {
                            value = Convert.ToUInt32(readValue);
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogWarning($"{nameof(ReadValue)}(). Error reading from registry: {exception.Message}");
            }

            return false;
        }
    }
}
