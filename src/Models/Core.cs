/*
 * Apart from the nested NotificationsFamilyState, every field declared in these types is readonly
 * and assigned only in a constructor, so each instance keeps the payload it was built with. Many
 * types hold no fields at all, so the type alone is the payload. Mic and Speaker variants derive
 * from a shared base and add nothing but a distinct type, so a handler can tell the two sides
 * apart by type. SelectedDeviceChangedMessage and ModelNameChangedEventArgsBase have protected
 * constructors, so they are built only through subclasses.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brirelor.Models
{
    // CORE

    public class MicDevicePropertyChangedMessage : DevicePropertyChangedMessage
    {
        /// <summary>
        /// Forwards all three arguments unchanged to DevicePropertyChangedMessage and adds no
        /// members of its own.
        /// </summary>
        public MicDevicePropertyChangedMessage(UI.Models.IAudioDeviceModel audioDevice, bool selected, string propertyName) : base(audioDevice, selected, propertyName)
        {
        }
    }

    /// <summary>
    /// Same shape as the Mic variant above; only the type differs.
    /// </summary>
    public class SpeakerDevicePropertyChangedMessage : DevicePropertyChangedMessage
    {
        public SpeakerDevicePropertyChangedMessage(UI.Models.IAudioDeviceModel audioDevice, bool selected, string propertyName) : base(audioDevice, selected, propertyName)
        {
        }
    }

    public class SelectedDeviceChangedMessage
    {
        public readonly UI.Models.IAudioDeviceModel AudioDevice;

        /// <summary>
        /// Because this constructor is protected, the class is built only through a subclass such
        /// as the two below, and the device is stored as given, null included.
        /// </summary>
        protected SelectedDeviceChangedMessage(UI.Models.IAudioDeviceModel audioDevice)
        {
            AudioDevice = audioDevice;
        }
    }

    public class SelectedMicDeviceChangedMessage : SelectedDeviceChangedMessage
    {
        /// <summary>
        /// The Mic and Speaker subclasses add no data, only a distinct type.
        /// </summary>
        public SelectedMicDeviceChangedMessage(UI.Models.IAudioDeviceModel audioDevice) : base(audioDevice)
        {
        }
    }

    public class SelectedSpeakerDeviceChangedMessage : SelectedDeviceChangedMessage
    {
        public SelectedSpeakerDeviceChangedMessage(UI.Models.IAudioDeviceModel audioDevice) : base(audioDevice)
        {
        }
    }

    public class UIModelSelStrategyMessage
    {
        public readonly Common.UIModelSelStrategy UIModelSelStrategy;

        public UIModelSelStrategyMessage(Common.UIModelSelStrategy uiModelSelStrategy)
        {
            UIModelSelStrategy = uiModelSelStrategy;
        }
    }

    public class ModelSelStrategyMessage
    {
        public readonly Common.ModelSelStrategy ModelSelStrategy;

        public ModelSelStrategyMessage(Common.ModelSelStrategy modelSelStrategy)
        {
            ModelSelStrategy = modelSelStrategy;
        }
    }

    public class PerformanceModeEnforcementChanged
    {
        public readonly bool Enforced;

        public PerformanceModeEnforcementChanged(bool enforced)
        {
            Enforced = enforced;
        }
    }

    // MAIN WINDOW

    public class CallStartedMessage
    {
        /// <summary>
        /// CallStartedMessage and CallEndedMessage share Kind and DisplayName; only the start
        /// message adds IsFirstCall, which is taken from the caller and not computed here.
        /// </summary>
        public readonly AudioDeviceKind Kind;
        public readonly string DisplayName;
        public readonly bool IsFirstCall;

        public CallStartedMessage(AudioDeviceKind kind, string displayName, bool isFirstCall)
        {
            Kind = kind;
            DisplayName = displayName;
            IsFirstCall = isFirstCall;
        }
    }

    public class CallEndedMessage
    {
        public readonly AudioDeviceKind Kind;
        public readonly string DisplayName;

        public CallEndedMessage(AudioDeviceKind kind, string displayName)
        {
            Kind = kind;
            DisplayName = displayName;
        }
    }


    /// <summary>
    /// Empty classes carry no data; creating one and matching on its type is the whole signal.
    /// </summary>
    public class ActiveMicCallsInfoRequestedMessage { }

    public class ActiveSpeakerCallsInfoRequestedMessage { }

    public class OpenTestNCRequestedMessage { }

    public class ShowWidgetRequestedMessage { }

    // WIDGET

    public class OpenPreferencesRequestedMessage { }

    public class OpenBrirelorAppRequestedMessage { }

    // NOTIFICATIONS

    public class LatestCallSummaryDataReadyMessage
    {
        public readonly bool Ready;

        public LatestCallSummaryDataReadyMessage(bool ready)
        {
            Ready = ready;
        }
    }

    public class BrirelorIsOnNotificationCompletedMessage { }

    public class CallSummaryNotificationCompletedMessage { }

    // UPDATE FLOW

    public class ModelStateChangedMessage
    {
        /// <summary>
        /// The field holds whatever ModelState the constructor received; no check is made on it.
        /// </summary>
        public readonly Common.ModelState ModelState;

        public ModelStateChangedMessage(Common.ModelState modelState)
        {
            ModelState = modelState;
        }
    }

    public class ModelNameChangedEventArgsBase : EventArgs
    {
        public readonly string ModelName;

        /// <summary>
        /// The constructor is protected, so instances come from subclasses such as the Mic and
        /// Speaker classes below; the name is stored unchanged and may be null.
        /// </summary>
        protected ModelNameChangedEventArgsBase(string modelName)
        {
            ModelName = modelName;
        }
    }

    /// <summary>
    /// The Mic and Speaker event args differ only in type, which shows which side the name belongs
    /// to.
    /// </summary>
    public class MicModelNameChangedEventArgs : ModelNameChangedEventArgsBase
    {
        public MicModelNameChangedEventArgs(string modelName) : base(modelName) { }
    }

    public class SpeakerModelNameChangedEventArgs : ModelNameChangedEventArgsBase
    {
        public SpeakerModelNameChangedEventArgs(string modelName) : base(modelName) { }
    }

    public class UpdateInfoMessage
    {
        public readonly UI.Models.UpdateInfo.UpdateInfo UpdateInfo;

        /// <summary>
        /// The expression-bodied constructor stores the reference it receives.
        /// </summary>
        public UpdateInfoMessage(UI.Models.UpdateInfo.UpdateInfo updateInfo) => UpdateInfo = updateInfo;
    }

    public class ShowUpdatePopupTriggerMessage
    {
        /// <summary>
        /// Nullable, so null means the sender gave no token, which is distinct from a default
        /// CancellationToken value.
        /// </summary>
        public readonly CancellationToken? CancellationToken;

        public ShowUpdatePopupTriggerMessage(CancellationToken? cancellationToken)
        {
            CancellationToken = cancellationToken;
        }
    }

    public class NotificationTriggerMessage
    {
        public readonly Notification.NotificationType Type;
        public readonly int? Offset;
        public readonly CancellationToken? CancellationToken;
        public readonly Notifications.BrirelorData BrirelorData;

        /// <summary>
        /// Only the type is required; for example, new NotificationTriggerMessage(type) leaves
        /// Offset, CancellationToken and BrirelorData all null.
        /// </summary>
        public NotificationTriggerMessage(Notification.NotificationType type, int? offset = null, CancellationToken? cancellationToken = null, Notifications.BrirelorData brirelorData = null)
        {
            Type = type;
            Offset = offset;
            CancellationToken = cancellationToken;
            BrirelorData = brirelorData;
        }
    }

    public class NotificationsFamiliesStatesMessage
    {
        /// <summary>
        /// The constructor stores the list reference without copying, so later changes the sender
        /// makes to the list show through this field.
        /// </summary>
        public readonly List<NotificationsFamilyState> NotificationsFamilyStateList;

        public NotificationsFamiliesStatesMessage(List<NotificationsFamilyState> notificationsFamilyStateList)
        {
            NotificationsFamilyStateList = notificationsFamilyStateList;
        }

        /// <summary>
        /// Unlike the surrounding types, its properties are settable, so entries can be filled by
        /// an object initializer after construction.
        /// </summary>
        public class NotificationsFamilyState
        {
            public Notification.NotificationsFamilyType FamilyType { get; set; }
            public bool IsEnabled { get; set; }
            public bool IsAvailable { get; set; }
        }
    }

    public class DisableNotificationsFamilyMessage
    {
        public readonly Notification.NotificationsFamilyType FamilyType;

        public DisableNotificationsFamilyMessage(Notification.NotificationsFamilyType familyType)
        {
            FamilyType = familyType;
        }
    }

    public class BrirelorWindowOpenedMessage { }

    public class NotificationReadyToShowMessage { }
}
