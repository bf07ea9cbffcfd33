/*
 * Keeps the latest notification configs from the server and decides, for each trigger, whether one
 * is shown. Each profile fetch updates the free-minutes balance, raises an event when it differs,
 * and requests the configs. The response replaces the whole dictionary, and Preferences then gets
 * the family states. A trigger goes through SelectNotification, records the show time of
 * daily-limited types, collects general data as JSON and waits its offset before reaching the web
 * view. Signing out empties the set. The family switches and show times live in one database row
 * per user, read fresh on every use and changed under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.Notifications;
using Brirelor.Services;
using Brirelor.UI;
using DryIoc;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// The notification flow: reads the notification configs of the server after each profile fetch,
    /// tells Preferences which families are on and available (NotificationsFamiliesStatesMessage),
    /// keeps the user's family switches, and shows a triggered notification (NotificationTriggerMessage)
    /// through the web view when its family is on and available and its frequency limit allows it.
    /// The switches and the last show times are kept per user in the database.
    /// </summary>
    public class NotificationsManager : INotificationsManager
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(NotificationsManager));

        /// <summary>
        /// Rows are looked up only under this collection name, so rows stored under another name
        /// are not read.
        /// </summary>
        private const string SETTINGS_COLLECTION = "NotificationsSettings";

        private readonly IAccountManager _accountManager;
        private readonly IBrirelorWebClient _brirelorWebClient;
        private readonly IKLiteDB _kLiteDB;
        private readonly IBrirelorDataHelper _brirelorDataHelper;
        /// <summary>
        /// Serializes each read, change and write of the user row, so that two changes made at once
        /// do not overwrite each other.
        /// </summary>
        private readonly object _settingsLocker = new object();

        /// <summary>
        /// Replaced as a whole on each config received, so readers on other threads see one version.
        /// </summary>
        private Dictionary<NotificationType, Notification> _notifications = new Dictionary<NotificationType, Notification>();
        /// <summary>
        /// Null until a profile carries a balance, so the first balance raises the event; a profile
        /// without a balance after one with a number raises it as well.
        /// </summary>
        private double? _freeMinutesBalance;

        public event EventHandler<RemainingFreeMinutesIntervalsChangedEventArgs> RemainingFreeMinutesIntervalsChanged;

        public NotificationsManager(IAccountManager accountManager, IBrirelorWebClient brirelorWebClient, IKLiteDB kLiteDB,
            IBrirelorDataHelper brirelorDataHelper)
        {
            _accountManager = accountManager;
            _brirelorWebClient = brirelorWebClient;
            _kLiteDB = kLiteDB;
            _brirelorDataHelper = brirelorDataHelper;

            _accountManager.UserProfileInfoChanged += HandleUserProfileInfoChanged;
            _accountManager.StateChanged += HandleAccountManagerStateChanged;
            DataModelFactory.MessageHub.Register<NotificationsManager, NotificationTriggerMessage>(this,
                (r, e) => r.HandleNotificationTrigger(e));
        }

        /// <summary>
        /// One row per user: the families switched off and when each notification type was last shown.
        /// </summary>
        private class NotificationsUserSettings
        {
            public long Id { get; set; }
            /// <summary>
            /// ChangeNotificationsFamilySetting removes a family before it adds one, so each family
            /// appears at most once in this list.
            /// </summary>
            public List<NotificationsFamilyType> DisabledFamilies { get; set; } = new List<NotificationsFamilyType>();
            /// <summary>
            /// Keyed by the name of the notification type, so renaming an enum member loses its
            /// last show time.
            /// </summary>
            public Dictionary<string, DateTime> LastShown { get; set; } = new Dictionary<string, DateTime>();
        }

        public void DetachHandlers()
        {
            _accountManager.UserProfileInfoChanged -= HandleUserProfileInfoChanged;
            _accountManager.StateChanged -= HandleAccountManagerStateChanged;
            DataModelFactory.MessageHub.UnRegister<NotificationTriggerMessage>(this);
        }

        public void ChangeNotificationsFamilySetting(NotificationsFamilyType type, bool state)
        {
            _logger.LogInfo($"Notifications family {type}: {(state ? "on" : "off")}");
            // Removing first and adding back only when switching off keeps the result the same
            // when a switch is repeated: off twice leaves one entry, and on twice leaves none.
            ChangeUserSettings(settings =>
            {
                settings.DisabledFamilies.Remove(type);
                if (!state)
                {
                    settings.DisabledFamilies.Add(type);
                }
            });
            // Sent after the row is written, so Preferences reads the new switch.
            SendFamiliesStates();
        }

        /// <summary>
        /// The notification to show for a trigger, or null: the server sent none of that type, it is
        /// unavailable, its family is switched off, or it is limited to one a day and was shown today.
        /// </summary>
        internal Notification SelectNotification(NotificationType type)
        {
            if (!_notifications.TryGetValue(type, out var notification) || !notification.IsAvailable)
            {
                return null;
            }

            var settings = ReadUserSettings();
            if (settings.DisabledFamilies.Contains(notification.NotificationDetails.Family))
            {
                return null;
            }

            // The check compares local calendar dates, not a 24-hour span: a notification shown at
            // 23:50 may show again at 00:10.
            if (notification.NotificationDetails.FrequencyLimit == NotificationsFrequencyLimitType.Daily &&
                settings.LastShown.TryGetValue(type.ToString(), out var lastShown) && lastShown.Date == DateTime.Now.Date)
            {
                return null;
            }

            return notification;
        }

        private void HandleNotificationTrigger(NotificationTriggerMessage message)
        {
            var notification = SelectNotification(message.Type);
            if (notification == null)
            {
                _logger.LogInfo($"Notification {message.Type} is not shown: unavailable, switched off or shown today.");
                return;
            }

            // The show time is stored before the offset wait, so a notification cancelled during
            // the wait still counts as shown for that day.
            if (notification.NotificationDetails.FrequencyLimit == NotificationsFrequencyLimitType.Daily)
            {
                ChangeUserSettings(settings => settings.LastShown[message.Type.ToString()] = DateTime.Now);
            }

            // A trigger without data still gets the general info, serialized from a new object.
            var brirelorData = message.BrirelorData ?? new BrirelorData();
            _brirelorDataHelper.CollectGeneralInfo(brirelorData);
            var brirelorDataJson = _brirelorDataHelper.SerializeAsJson(brirelorData);
            // An offset in the message overrides the one in the config; zero or a negative value
            // shows the notification at once.
            var offset = message.Offset ?? notification.NotificationDetails.VisibilityOffset;
            ShowNotification(notification, brirelorDataJson, offset, message.CancellationToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Waits the offset (seconds), then hands the notification to the web view. Nothing awaits
        /// this async void method, so every failure is caught here.
        /// </summary>
        private async void ShowNotification(Notification notification, string brirelorDataJson, int offset, CancellationToken token)
        {
            try
            {
                if (offset > 0)
                {
                    // Cancelling the token during the wait throws OperationCanceledException, and
                    // the notification is not shown.
                    await Task.Delay(TimeSpan.FromSeconds(offset), token);
                }

                ServiceContainer.Instance.Resolve<IWebViewEnvironment>().TryShowNotification(notification.Type,
                    notification.NotificationDetails, brirelorDataJson, token);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInfo($"Notification {notification.Type} cancelled.");
            }
            catch (Exception ex)
            {
                ex.SendWarning($"Notification {notification.Type} could not be shown.", _logger);
            }
        }

        private void HandleUserProfileInfoChanged(object sender, UserProfileInfo profile)
        {
            // Any missing level of the profile gives a null balance.
            var balance = profile?.settings?.nc_out?.minutes_settings?.balance;
            if (balance != _freeMinutesBalance)
            {
                _freeMinutesBalance = balance;
                RemainingFreeMinutesIntervalsChanged?.Invoke(this, new RemainingFreeMinutesIntervalsChangedEventArgs());
            }

            // The configs are fetched again after every profile change, and the answer arrives in
            // FetchNotificationsResponseHandler.
            _brirelorWebClient.DoAsyncRequest<List<NotificationResponse>>(new FetchNotificationsRequestInfo(),
                FetchNotificationsResponseHandler);
        }

        /// <summary>
        /// Signed out, no notification is shown and Preferences shows every family unavailable.
        /// </summary>
        private void HandleAccountManagerStateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            if (e.State == AccountManagerState.LoggedOut)
            {
                // A new empty dictionary replaces the old one instead of clearing it, so readers
                // that hold the old one are not affected.
                _notifications = new Dictionary<NotificationType, Notification>();
                SendFamiliesStates();
            }
        }

        private void FetchNotificationsResponseHandler(BrirelorWebClientResponse<List<NotificationResponse>> response, object err)
        {
            // A failed request keeps the set received before, and Preferences is not told
            // anything.
            if (err != null || response?.data == null)
            {
                _logger.LogError("FetchNotifications failed; the notifications received before stay.");
                return;
            }

            try
            {
                var notifications = new Dictionary<NotificationType, Notification>();
                // Entries without data are skipped; when two entries have the same type, the later
                // one wins.
                foreach (var notificationResponse in response.data.Where(x => x?.data != null))
                {
                    var notification = Notification.Create(notificationResponse);
                    notifications[notification.Type] = notification;
                }

                // Assigned only after every entry is built, so an exception from Create leaves the
                // previous set in place.
                _notifications = notifications;
            }
            catch (Exception ex)
            {
                ex.SendWarning("Wrong notifications received.", _logger);
                return;
            }

            SendFamiliesStates();
        }

        private void SendFamiliesStates()
        {
            // Taken once, so the states are built from one version even if a new set arrives
            // meanwhile.
            var notifications = _notifications.Values;
            var disabledFamilies = ReadUserSettings().DisabledFamilies;
            // Families are taken from the configs and Undefined is left out. For example, family A
            // with one available and one unavailable notification is shown available, and family B
            // with no available notification is shown unavailable.
            var states = notifications.Select(x => x.NotificationDetails.Family)
                .Where(x => x != NotificationsFamilyType.Undefined)
                .Distinct()
                .Select(family => new NotificationsFamiliesStatesMessage.NotificationsFamilyState
                {
                    FamilyType = family,
                    IsEnabled = !disabledFamilies.Contains(family),
                    IsAvailable = notifications.Any(x => x.NotificationDetails.Family == family && x.IsAvailable)
                })
                .ToList();

            DataModelFactory.MessageHub.Send(new NotificationsFamiliesStatesMessage(states));
        }

        private NotificationsUserSettings ReadUserSettings()
        {
            // Without a profile the id is 0, so settings read or changed while signed out share
            // the row with id 0.
            long userId = _accountManager.UserProfileInfo?.id ?? 0;
            try
            {
                var settings = _kLiteDB.GetCollection<NotificationsUserSettings>(SETTINGS_COLLECTION).FindById(userId);
                if (settings != null)
                {
                    return settings;
                }
            }
            catch (Exception ex)
            {
                ex.SendWarning("Notifications settings could not be read.", _logger);
            }

            // A missing row or a failed read gives defaults, which are not stored until
            // ChangeUserSettings writes them.
            return new NotificationsUserSettings { Id = userId };
        }

        private void ChangeUserSettings(Action<NotificationsUserSettings> change)
        {
            lock (_settingsLocker)
            {
                var settings = ReadUserSettings();
                change(settings);
                try
                {
                    _kLiteDB.GetCollection<NotificationsUserSettings>(SETTINGS_COLLECTION).Upsert(settings);
                    _kLiteDB.Checkpoint();
                }
                catch (Exception ex)
                {
                    // The row is read fresh on each use, so a failed write loses the change;
                    // readers keep seeing the stored row.
                    ex.SendWarning("Notifications settings could not be written.", _logger);
                }
            }
        }
    }
}
