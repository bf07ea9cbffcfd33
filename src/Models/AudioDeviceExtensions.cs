/*
 * Sorts audio devices into built-in, USB, Bluetooth or other groups by looking up the device's
 * enumerator name in a fixed table.
 */
using Brirelor.Core.Internals;
using System.Collections.Generic;

namespace Brirelor.Models
{
    public static class AudioDeviceExtensions
    {
        /// <summary>
        /// The lookup uses the dictionary's default string comparison, so it is exact and
        /// case-sensitive; for example, "USB" gives USB, while "usb" or any unlisted name falls
        /// back to Other.
        /// </summary>
        internal static DeviceIFClassification IFClassEnum(this IAudioDevice @this)
        {
            if (IFMapEmnum.TryGetValue(@this.EnumeratorName, out DeviceIFClassification classification))
                return classification;
            return DeviceIFClassification.Other;
        }

        static Dictionary<string, DeviceIFClassification> IFMapEmnum = new Dictionary<string, DeviceIFClassification>
        {
            { "ACP", DeviceIFClassification.BuiltIn },
            { "ACPI", DeviceIFClassification.BuiltIn },
            { "PCI", DeviceIFClassification.BuiltIn },
            { "HDAUDIO", DeviceIFClassification.BuiltIn },
            { "INTELAUDIO", DeviceIFClassification.BuiltIn },
            { "USB", DeviceIFClassification.USB },
            { "BTHENUM", DeviceIFClassification.BTH },
            { "BTHHFENUM", DeviceIFClassification.BTH },
        };
    }
}
