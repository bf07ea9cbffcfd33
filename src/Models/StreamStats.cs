/*
 * Record for a single stream whose properties are all settable, so it can be filled in piece by
 * piece and read back whole. The two-argument constructor stamps the version, id, kind and UTC
 * start time and leaves the rest at their defaults.
 */
using System;
using Brirelor.Common;
using Shared.Helpers;
using Brirelor.UI.Models;

namespace Brirelor.Models
{
    public class StreamStats
    {
        /// <summary>
        /// The constructor starts State at None; Sent and Discarded are never assigned in this
        /// file.
        /// </summary>
        public enum Status
        {
            None,
            Sent,
            Discarded
        };

        public string Id { get; set; }
        public AudioDeviceKind Kind { get; set; }
        public DateTime Start { get; set; }
        public string LastStats { get; set; }
        public bool InnerReady { get; set; }
        public string StrWfex { get; set; }
        public uint SamplesPerSec { get; set; }
        public string UsedDeviceDisplayName { get; set; }
        public uint Cln_dur { get; set; }
        public string SdkModelName { get; set; }
        public string ModelSelStrategy { get; set; }
        public TimeSpan StreamDuration { get; set; }
        public Status State { get; set; }
        public string TM { get; set; }
        public uint? UserId { get; set; }
        public uint? TeamId { get; set; }
        public string BrirelorVersion { get; set; }

        /// <summary>
        /// For LiteDB, which needs a constructor without parameters to read a record back.
        /// </summary>
        public StreamStats() { }

        /// <summary>
        /// Start uses UtcNow at construction, so comparing it with local times needs a conversion.
        /// The null, false and None assignments equal the defaults, and StreamDuration stays at
        /// zero.
        /// </summary>
        public StreamStats(string guid, AudioDeviceKind kind)
        {
            BrirelorVersion = EnvHelper.BrirelorVersion.ToString();
            Id = guid;
            Start = DateTime.UtcNow;
            Kind = kind;
            LastStats = null;
            InnerReady = false;
            State = Status.None;
            TM = null;
        }
    }
}
