/*
 * Keeps an optional forced value for an NC switch per enforcement reason and works out which one
 * applies. A dictionary holds one entry per active reason, and setting a reason to null clears it.
 * The lookup methods scan the enum in ascending numeric order, which for these implicitly numbered
 * members is declaration order, so earlier reasons take priority.
 */
using System;
using System.Collections.Generic;

namespace Brirelor.UI.ViewModels
{
    public class NCSwitchValueEnforcements
    {
        public enum EnforcementReason
        {
            Undefined,
            UnhealtyState,
            ForceUpdate,
            NoInternet,
            MinutesExpired,
            NoStreamOnMic,
            InitialDelay,
            Admin,
        }
        /// <summary>
        /// A missing key means the reason imposes nothing, and a present key holds the value that
        /// reason forces.
        /// </summary>
        private Dictionary<EnforcementReason, bool> _enforcements = new Dictionary<EnforcementReason, bool>();

        public static string EnforcementReasonToString(EnforcementReason reason, bool ncSwitch)
        {
            switch (reason)
            {
                case EnforcementReason.UnhealtyState: return ncSwitch ? "recover" : "error";
                case EnforcementReason.ForceUpdate: return ncSwitch ? "force_update_invalidated" : "force_update";
                case EnforcementReason.NoInternet: return ncSwitch ? "recover" : "error";
                case EnforcementReason.MinutesExpired: return ncSwitch ? "renew" : "limit";
                case EnforcementReason.NoStreamOnMic: return "no_stream_on_mic";
                case EnforcementReason.InitialDelay: return ncSwitch ? "initial_delay_invalidated" : "initial_delay";
                case EnforcementReason.Admin: return "admin";
            }
            // Undefined, and any value outside the listed cases, falls through to an empty string.
            return "";
        }

        public bool SetEnforcement(EnforcementReason reason, bool? newValue)
        {
            var res = _enforcements.TryGetValue(reason, out bool enforcement);

            if (newValue != null)
            {
                _enforcements[reason] = (bool)newValue;

                // Reports a change when the key is new or its value differs. For example, if false
                // is stored and false is set again, the result is false.
                return !res || enforcement != (bool)newValue;
            }
            else
            {
                // Clearing counts as a change only when the reason was present before.
                _enforcements.Remove(reason);

                if (res)
                {
                    return true;
                }
            }

            return false;
        }

        public bool? GetEnforcement(EnforcementReason reason)
        {
            bool enforcement = false;
            if (_enforcements.TryGetValue(reason, out enforcement))
            {
                return enforcement;
            }

            return null;
        }

        public bool? GetMostImportantEnforcementValue()
        {
            // The first reason that has any value wins. For example, with NoInternet set to true
            // and MinutesExpired set to false, the result is true because NoInternet is scanned
            // first.
            foreach (EnforcementReason reason in Enum.GetValues(typeof(EnforcementReason)))
            {
                bool? value = GetEnforcement(reason);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        public bool HasNegativeEnforcement()
        {
            foreach (EnforcementReason reason in Enum.GetValues(typeof(EnforcementReason)))
            {
                bool? value = GetEnforcement(reason);
                // An unset reason yields null, which does not equal false, so it is skipped.
                if (value == false)
                {
                    return true;
                }
            }
            return false;
        }

        public EnforcementReason? GetMostImportantEnforcementReason()
        {
            // Uses the same priority scan as GetMostImportantEnforcementValue but returns the
            // winning reason instead of its value.
            foreach (EnforcementReason reason in Enum.GetValues(typeof(EnforcementReason)))
            {
                bool? value = GetEnforcement(reason);
                if (value != null)
                {
                    return reason;
                }
            }
            return null;
        }
    }
}
