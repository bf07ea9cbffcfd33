/*
 * Holds the echo cancellation settings: whether the feature is available, the user's choice, an
 * optional admin override and the resulting current state. Each input has its own change event,
 * and the user choice can be reloaded from settings, which raises UserChoiceStateReloaded.
 */
using System;

namespace Brirelor.Models
{
    public interface IEchoCancellationInfo
    {
        bool Availability { get; set; }

        bool UserChoiceState { get; set; }

        /// <summary>
        /// Nullable, so besides true or false it can hold no admin-enforced value at all.
        /// </summary>
        bool? AdminEnforcedState { get; set; }

        /// <summary>
        /// Has only a getter, so callers cannot set it directly.
        /// </summary>
        bool CurrentState { get; }

        void ReloadUserChoiceStateFromSettings();

        event EventHandler AvailabilityChanged;

        event EventHandler AdminEnforcedStateChanged;

        event EventHandler UserChoiceStateChanged;

        event EventHandler UserChoiceStateReloaded;
    }
}
