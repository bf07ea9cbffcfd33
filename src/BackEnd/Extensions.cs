/*
 * Turns raw server values into typed ones: an HTTP status into a success flag, the name strings of
 * update settings, update strategies and notifications into enums, and Base64 text into a string.
 * Each enum getter reads its field through a null-conditional, so a null object, like a null or
 * empty name, reaches ParseName as null and yields the enum's default.
 */
using System;
using System.Net;
using System.Text;
using Brirelor.AppHelper;
using Brirelor.Models.Notification;
using Brirelor.Models.Update;

namespace Brirelor.BackEnd
{
    /// <summary>
    /// Readings of the server data. Names are matched ignoring case and underscores, so
    /// "brirelor_is_on" gives BrirelorIsOn; a missing or unknown name gives the enum's zero value.
    /// </summary>
    public static class Extensions
    {
        public static bool IsSuccess(this HttpStatusCode statusCode)
        {
            // Only the 2xx range counts: 204 succeeds, while 199 and 300 both fail.
            return (int)statusCode >= 200 && (int)statusCode < 300;
        }

        public static InstallationLevelType GetInstallationLevelType(this UpdateSetting updateSetting)
        {
            return ParseName<InstallationLevelType>(updateSetting?.installation_level);
        }

        public static Strategy GetStrategy(this VersionInfo.UpdateStrategy updateStrategy)
        {
            return ParseName<Strategy>(updateStrategy?.name);
        }

        public static NotificationType GetNotificationType(this NotificationResponse notificationResponse)
        {
            return ParseName<NotificationType>(notificationResponse?.type);
        }

        public static NotificationsFamilyType GetNotificationFamilyType(this NotificationData notificationData)
        {
            return ParseName<NotificationsFamilyType>(notificationData?.family);
        }

        public static NotificationsFrequencyLimitType GetNotificationsFrequencyLimitType(this NotificationData notificationData)
        {
            return ParseName<NotificationsFrequencyLimitType>(notificationData?.frequency_limit);
        }

        /// <summary>
        /// Base64 text to UTF-8 text; null stays null.
        /// </summary>
        public static string DecodeBase64(this string base64Text)
        {
            if (base64Text == null)
            {
                return null;
            }

            // Text that is not valid Base64 throws FormatException here, uncaught; an empty string
            // decodes to an empty string.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64Text));
        }

        private static T ParseName<T>(string name) where T : struct, Enum
        {
            if (string.IsNullOrEmpty(name))
            {
                return default;
            }

            // Matching ignores case once underscores are dropped; a digit string such as "3" also
            // parses, to that number, even when no member has it.
            return Enum.TryParse(name.Replace("_", string.Empty), true, out T value) ? value : default;
        }
    }
}
