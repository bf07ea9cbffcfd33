/*
 * Holds immutable message and event-argument types whose values are all set in constructors and
 * exposed as readonly fields. Three messages share DeviceKindValueArg, which pairs an audio device
 * kind with one boolean. That boolean's meaning depends on the subclass: active stream, noise
 * cancellation switch, or feature availability. The other types carry a control state, a
 * force-disable flag, stream details, a page change request with its reason, headset availability
 * and state, and a device property change.
 */
using System;

namespace Brirelor.Models
{
    public class DeviceKindValueArg
    {
        public readonly AudioDeviceKind Kind;
        public readonly bool Value;
        /// <summary>
        /// The constructor is protected, so only derived message types can be created; each
        /// subclass simply forwards its arguments here.
        /// </summary>
        protected DeviceKindValueArg(AudioDeviceKind kind, bool value)
        {
            Kind = kind;
            Value = value;
        }
    }
    public class ActiveStreamChangedMessage : DeviceKindValueArg
    {
        public ActiveStreamChangedMessage(AudioDeviceKind kind, bool value) : base(kind, value)
        {
        }
    }
    public class NCSwitchedMessage : DeviceKindValueArg
    {
        public NCSwitchedMessage(AudioDeviceKind kind, bool value) : base(kind, value)
        {
        }
    }
    public class NCFeatureAvailabilityChangedMessage : DeviceKindValueArg
    {
        public NCFeatureAvailabilityChangedMessage(AudioDeviceKind kind, bool value) : base(kind, value)
        {
        }
    }

    public class DeviceKindControlStateArg
    {
        public readonly AudioDeviceKind Kind;
        public readonly ADMStateFlags State;
        public DeviceKindControlStateArg(AudioDeviceKind kind, ADMStateFlags state)
        {
            Kind = kind;
            State = state;
        }
    }
    public class AppForceDisabledMessage
    {
        public readonly bool IsDisabled;
        public AppForceDisabledMessage(bool isDisabled)
        {
            IsDisabled = isDisabled;
        }
    }

    /// <summary>
    /// Unlike the message classes, this derives from EventArgs and describes one stream by kind and
    /// ID, whether it started, and the device ID it used.
    /// </summary>
    public class StreamInfoEventArgs : EventArgs
    {
        public readonly AudioDeviceKind Kind;
        public readonly string StreamID;
        public readonly bool IsStarted;
        public readonly string UsedDeviceId;

        public StreamInfoEventArgs(AudioDeviceKind kind,string streamId,bool isStarted,string usedDeviceId)
        {
            Kind = kind;
            StreamID = streamId;
            IsStarted = isStarted;
            UsedDeviceId = usedDeviceId;
        }
    }
    
    public class ChangePageViewCommand
    {
        public readonly PageViews Page;
        public readonly string Reason;
        public ChangePageViewCommand(PageViews page, string reason)
        {
            Page = page;
            Reason = reason;
        }
    }

    public class HeadsetVcAvailabilityMessage
    {
        public readonly bool IsDisabled;
        public HeadsetVcAvailabilityMessage(bool isDisabled)
        {
            IsDisabled = isDisabled;
        }
    }
    public class HeadsetVcStateMessage
    {
        public readonly Common.HeadsetVcState HeadsetVcState;
        public HeadsetVcStateMessage(Common.HeadsetVcState headsetVcState)
        {
            HeadsetVcState = headsetVcState;
        }
    }
    public class DevicePropertyChangedMessage
    {
        public readonly UI.Models.IAudioDeviceModel AudioDevice;
        public readonly bool Selected;
        public readonly string PropertyName;
        /// <summary>
        /// Protected, as in DeviceKindValueArg, so instances come only from derived types; the
        /// device model reference, selection flag and property name are kept as given.
        /// </summary>
        protected DevicePropertyChangedMessage(UI.Models.IAudioDeviceModel audioDevice, bool selected, string propertyName)
        {
            AudioDevice = audioDevice;
            Selected = selected;
            PropertyName = propertyName;
        }
    }
}
