/*
 * Declares a notifications manager that raises an event when remaining free-minute intervals
 * change, toggles notification families and detaches its handlers.
 */
using System;
using Brirelor.Models.Notification;

namespace Brirelor.AppHelper
{
    public interface INotificationsManager
    {
        event EventHandler<RemainingFreeMinutesIntervalsChangedEventArgs> RemainingFreeMinutesIntervalsChanged;
        void DetachHandlers();

        void ChangeNotificationsFamilySetting(NotificationsFamilyType type, bool state);
    }
}
