/*
 * Maps back-end notification data into display settings and fills in defaults where fields are
 * null: duration becomes -1, offset becomes 0, and the header and footer are shown with the logo,
 * close button and don't-show option visible. A second factory and the nested types' second
 * constructors take values directly. Family and frequency limit are derived by calls on the raw
 * data.
 */
using Brirelor.AppHelper;
using Brirelor.BackEnd;

namespace Brirelor.Models.Notification
{
    public class NotificationDetails
    {
        public NotificationsFamilyType Family { get; private set; }
        public int VisibilityDuration { get; private set; }
        public int VisibilityOffset { get; private set; }
        /// <summary>
        /// Unlike the other properties, Content has a public setter, so it can be replaced after
        /// creation.
        /// </summary>
        public string Content { get; set; }
        public string ExperimentId { get; private set; }
        public bool DontShowCheckboxAvailable { get; private set; }
        public NotificationsFrequencyLimitType FrequencyLimit { get; private set; }
        public NotificationHeaderDetails Header { get; private set; }
        public NotificationFooterDetails Footer { get; private set; }

        public static NotificationDetails Create(NotificationData notificationData)
        {
            // Only the fields mapped here with fallbacks get defaults. ExperimentId stays null
            // when absent, and header and footer defaults come from their own constructors.
            return new NotificationDetails
            {
                Family = notificationData.GetNotificationFamilyType(),
                VisibilityDuration = notificationData.visibility_duration ?? -1,
                VisibilityOffset = notificationData.visibility_offset ?? 0,
                Content = notificationData.content.DecodeBase64(),
                ExperimentId = notificationData.experiment_id,
                DontShowCheckboxAvailable = notificationData.dont_show_checkbox_available.GetValueOrDefault(),
                FrequencyLimit = notificationData.GetNotificationsFrequencyLimitType(),
                Header = new NotificationHeaderDetails(notificationData.header),
                Footer = new NotificationFooterDetails(notificationData.footer)
            };
        }

        /// <summary>
        /// Content must arrive base64-encoded, as in the back-end path. Header and footer objects
        /// are used as passed, including null.
        /// </summary>
        public static NotificationDetails Create(NotificationsFamilyType family, int visibilityDuration, int visibilityOffset, string content, string experimentId, bool dontShowCheckboxAvailable, NotificationsFrequencyLimitType frequencyLimit, NotificationHeaderDetails header, NotificationFooterDetails footer)
        {
            return new NotificationDetails
            {
                Family = family,
                VisibilityDuration = visibilityDuration,
                VisibilityOffset = visibilityOffset,
                Content = content.DecodeBase64(),
                ExperimentId = experimentId,
                DontShowCheckboxAvailable = dontShowCheckboxAvailable,
                FrequencyLimit = frequencyLimit,
                Header = header,
                Footer = footer
            };
        }

        /// <summary>
        /// Private so that instances come only from the Create factories.
        /// </summary>
        private NotificationDetails()
        {
        }

        public class NotificationHeaderDetails
        {
            public string Visibility { get; private set; }
            public string Title { get; private set; }
            public bool BrirelorLogoVisible { get; private set; }
            public bool CloseButtonVisible { get; private set; }

            /// <summary>
            /// A null header gives the same result as a header with every field null: visible, logo
            /// and close button shown, and no title.
            /// </summary>
            public NotificationHeaderDetails(NotificationHeader header)
            {
                if (header == null)
                {
                    Visibility = "visible";
                    BrirelorLogoVisible = true;
                    CloseButtonVisible = true;
                    return;
                }
                Visibility = header.visibility ?? "visible";
                Title = header.title;
                BrirelorLogoVisible = header.brirelor_logo_visible ?? true;
                CloseButtonVisible = header.close_button_visible ?? true;
            }

            /// <summary>
            /// Takes values exactly as given, with no defaults, so a null visibility stays null.
            /// </summary>
            public NotificationHeaderDetails(string visibility, string title, bool brirelorLogoVisible, bool closeButtonVisible)
            {
                Visibility = visibility;
                Title = title;
                BrirelorLogoVisible = brirelorLogoVisible;
                CloseButtonVisible = closeButtonVisible;
            }
        }

        public class NotificationFooterDetails
        {
            public string Visibility { get; private set; }
            public bool DontShowVisible { get; private set; }

            /// <summary>
            /// A null footer gives the same result as a footer with both fields null.
            /// </summary>
            public NotificationFooterDetails(NotificationFooter footer)
            {
                if (footer == null)
                {
                    Visibility = "visible";
                    DontShowVisible = true;
                    return;
                }
                Visibility = footer.visibility ?? "visible";
                DontShowVisible = footer.dont_show_visibile ?? true;
            }

            /// <summary>
            /// No defaults here either; values are stored as passed.
            /// </summary>
            public NotificationFooterDetails(string visibility, bool dontShowVisible)
            {
                Visibility = visibility;
                DontShowVisible = dontShowVisible;
            }
        }
    }
}
