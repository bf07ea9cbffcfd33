/*
 * Event arguments that describe the mute state of a device pair, filled in according to the change
 * origin; equality and hashing compare only the two mute states and ignore Origin.
 */
using System;

namespace Brirelor.Models
{
    public class DevicePairMuteState : EventArgs
    {
        public bool? BrirelorMuteState { get; private set; }
        public bool? PartyMuteState { get; private set; }
        public MuteStateChangeOrigin Origin;

        /// <summary>
        /// An origin flagged PartyDevice leaves BrirelorMuteState null, and one flagged
        /// BrirelorDevice leaves PartyMuteState null. An origin with neither flag sets both to
        /// state, and one with both flags sets neither.
        /// </summary>
        public DevicePairMuteState(MuteStateChangeOrigin origin, bool? state)
        {
            Origin = origin;
            if (!Origin.HasFlag(MuteStateChangeOrigin.PartyDevice))
                BrirelorMuteState = state;
            if (!Origin.HasFlag(MuteStateChangeOrigin.BrirelorDevice))
                PartyMuteState = state;
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePairMuteState state &&
                   PartyMuteState == state.PartyMuteState &&
                   BrirelorMuteState == state.BrirelorMuteState;
        }

        public override int GetHashCode()
        {
            var hashCode = 274899876;
            hashCode = hashCode * -1521134295 + BrirelorMuteState.GetHashCode();
            hashCode = hashCode * -1521134295 + PartyMuteState.GetHashCode();
            return hashCode;
        }
    }
}
