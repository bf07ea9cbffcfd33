/*
 * Notification model with private setters, built only through two factories: one maps a back-end
 * response, and the other takes values directly.
 */
using Brirelor.AppHelper;
using Brirelor.BackEnd;

namespace Brirelor.Models.Notification
{
    public class Notification
    {
        public NotificationType Type { get; private set; }
        public bool IsAvailable { get; private set; }
        public NotificationDetails NotificationDetails { get; private set; }

        public static Notification Create(NotificationResponse backEndNotification)
        {
            // A null available flag becomes false, and the details are built from the response's
            // data section.
            return new Notification
            {
                Type = Extensions.GetNotificationType(backEndNotification),
                IsAvailable = backEndNotification.available.GetValueOrDefault(),
                NotificationDetails = NotificationDetails.Create(backEndNotification.data)
            };
        }

        public static Notification Create(NotificationType type, bool isAvailable, NotificationDetails notificationDetails)
        {
            return new Notification
            {
                Type = type,
                IsAvailable = isAvailable,
                NotificationDetails = notificationDetails
            };
        }

        /// <summary>
        /// Private so that instances come only from the Create methods.
        /// </summary>
        private Notification()
        {
        }
    }
}
