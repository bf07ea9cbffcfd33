/*
 * Declares small payload types: three subclasses of BoxedValueType<bool> that only pass a bool to
 * the base constructor, and two classes whose readonly fields are set once in their constructors.
 * The three bool subclasses differ from each other only in type.
 */
using System;
using Brirelor.Common;
using Brirelor.UI.Models;

namespace Brirelor.Models
{
    /// Configuration changed messages
    public class ConfChangedMessage_SyncHIDButtons : BoxedValueType<bool>
    {
        public ConfChangedMessage_SyncHIDButtons(bool val) : base(val)
        { }
    }

    public class ConfChangedMessage_LockUpMicVolume : BoxedValueType<bool>
    {
        public ConfChangedMessage_LockUpMicVolume(bool val) : base(val)
        { }
    }

    /// VolumeMapper messages
    public class VolumeMapperMessage_RegisterResult : BoxedValueType<bool>
    {
        public VolumeMapperMessage_RegisterResult(bool val) : base(val)
        { }
    }

    /// NC notifier messages
    public class WMDeviceChangeMessage
    {
        public readonly IntPtr hwnd;
        public readonly int DBTMessage;
        public readonly string DeviceInterfacePath;

        /// <summary>
        /// The message parameter is stored as DBTMessage and devPath as DeviceInterfacePath; the
        /// hwnd field shares the parameter's name, so the field is reached through this.
        /// </summary>
        public WMDeviceChangeMessage(IntPtr hwnd, int message, string devPath)
        {
            this.hwnd = hwnd;
            DBTMessage = message;
            DeviceInterfacePath = devPath;
        }
    }

    public class TrafficAnalyticEventMessage
    {
        public readonly AudioDeviceKind AudioDeviceKind;
        public TrafficAnalyticEventMessage(AudioDeviceKind kind)
        {
            AudioDeviceKind = kind;
        }
    }
}
