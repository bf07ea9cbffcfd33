/*
 * Holds the state and actions shared by update prompts. Sync copies in the popup flag, the remind
 * counters and the update info. Update and ScheduleUpdatePopup only raise events for a subscriber
 * to act on. SendAnalytics reports an update-closed event built from the synced state, so Sync
 * must run first for the reported counts and version to be current; until then they are zero,
 * false and null.
 */
using System;                                        
using Brirelor.Analytics;                               
using Brirelor.AppHelper;                               
using Brirelor.Common;                                  
using Brirelor.Models;                                  
using Brirelor.Models.Update;                           
using Brirelor.Properties;                              
using Brirelor.Services;                                
using Shared.Analytics;                              
using Shared.Analytics.Models;                       
using Brirelor.UI.Models.UpdateInfo;                    

namespace Brirelor.UI.ViewModels
{
    public abstract class BaseUpdateViewModel : BindableBase
    {
        /// <summary>
        /// This value is fixed at construction, and its ToString name goes into the analytics
        /// payload.
        /// </summary>
        private readonly Strategy Strategy;
        private uint _updateRemindCount;
        private uint _updateRemindedCount;
        public event EventHandler SchedulePopupCalled;
        public event EventHandler UpdateCalled;
        public BaseUpdateViewModel(Strategy strategy)
        {
            Strategy = strategy;
        }
        public uint UpdateRemindedCount
        {
            get
            {
                return _updateRemindedCount;
            }
            set
            {
                if (_updateRemindedCount != value)
                {
                    _updateRemindedCount = value;
                    RaisePropertyChanged("UpdateRemindedCount");
                }
            }
        }

        public uint UpdateRemindCount
        {
            get
            {
                return _updateRemindCount;
            }
            set
            {
                if (_updateRemindCount != value)
                {
                    _updateRemindCount = value;
                    RaisePropertyChanged("UpdateRemindCount");
                }
            }
        }

        /// <summary>
        /// This auto-property raises no change notification, unlike the others, so bindings are not
        /// told when Sync replaces it.
        /// </summary>
        public UpdateInfo UpdateInfo { get; set; }

        private bool _popupFeatureAvailable = false;
        public bool PopupFeatureAvailable
        {
            get
            {
                return _popupFeatureAvailable;
            }
            set
            {
                if (_popupFeatureAvailable != value)
                {
                    _popupFeatureAvailable = value;
                    RaisePropertyChanged("PopupFeatureAvailable");
                }
            }
        }
        public void Update()
        {
            // With no subscriber, the null-conditional makes this a no-op; the view model performs
            // no update itself.
            UpdateCalled?.Invoke(this, EventArgs.Empty);
        }
        public void ScheduleUpdatePopup()
        {
            SchedulePopupCalled?.Invoke(this, EventArgs.Empty);
        }
        public void SendAnalytics(OpenUpdateOrigin openUpdateOrigin, CloseUpdateOrigin closeUpdateOrigin)
        {
            // The payload is read at call time, so it reflects the last Sync or the last property
            // assignments.
            UpdateData updateData = new UpdateData
            {
                strategy = Strategy.ToString(),
                popup_available = _popupFeatureAvailable,
                remind_count = UpdateRemindCount,
                reminded_count = UpdateRemindedCount
            };

            // A null UpdateInfo or a null Version yields a null version string rather than an
            // exception; AnalyticsHelper converts both origins to labels.
            AnalyticsFactory.Instance.Report(AnalyticEventComposer.UpdateClosedEvent(UpdateInfo?.Version?.ToString(),
                AnalyticsHelper.OpenUpdateOriginToAnalyticsLabel(openUpdateOrigin),
                AnalyticsHelper.CloseUpdateOriginToAnalyticsLabel(closeUpdateOrigin), updateData));
        }


        public void Sync(bool popupFeatureAvailable, uint remindCount, uint remindedCount, UpdateInfo updateInfo)
        {
            // Each setter raises PropertyChanged only for a value that differs from the current
            // one.
            PopupFeatureAvailable = popupFeatureAvailable;
            UpdateRemindCount = remindCount;
            UpdateRemindedCount = remindedCount;
            UpdateInfo = updateInfo;
        }

    }
}
