using Brirelor.Common.Abstractions;
using System.Configuration;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Saves the user settings and reads values of the program's config file.
    /// </summary>
    public static class AppConfigHelper
    {
        private static readonly ILogger _logger = LogWrapper.GetLogger(nameof(AppConfigHelper));

        /// <summary>
        /// Saves <see cref="Properties.Settings.Default"/>; the setting name is only logged.
        /// </summary>
        public static void SettingsDefaultSave(string settingName = null)
        {
            _logger.LogDebug($"Settings saved ({settingName})");
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The <c>appSettings</c> value of the key, or the default when the key is not set.
        /// </summary>
        public static string GetConfigStringValue(string key, string defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
