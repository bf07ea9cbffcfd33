/*
 * Holds up to three audio endpoints that share one container ID, and picks an output endpoint from
 * whichever of them are present.
 */
using Brirelor.Models;

namespace Brirelor.Core.Internals
{
    public class DeviceGroup
    {
        public IAudioDevice CaptureHeadset { get; set; }
        public IAudioDevice RenderHeadset { get; set; }
        public IAudioDevice Headphones { get; set; }
    }

    internal static class DeviceGroupExtensions
    {
        public static bool IsEmpty(this DeviceGroup group)
        {
            return group.CaptureHeadset == null && group.RenderHeadset == null && group.Headphones == null;
        }

        public static bool IsFull(this DeviceGroup group)
        {
            return group.CaptureHeadset != null && group.RenderHeadset != null && group.Headphones != null;
        }

        /// <summary>
        /// If any slot is empty, headphones win over the render headset, and null comes back when
        /// neither exists; with all three present, the render headset is chosen only while the
        /// capture headset reports at least one session.
        /// </summary>
        public static IAudioDevice GetBestSpeaker(this DeviceGroup group)
        {
            if (!group.IsFull()) return group.Headphones ?? group.RenderHeadset;

            if (group.CaptureHeadset.SessionCount > 0) return group.RenderHeadset;

            return group.Headphones;
        }
    }
}
