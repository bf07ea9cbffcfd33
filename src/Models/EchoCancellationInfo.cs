/*
 * Tracks echo cancellation as three values: availability, the user's choice and an optional
 * admin-enforced state. Each setter raises its change event only when the value actually differs.
 * Only the user choice is written to settings storage. CurrentState gives the effective state,
 * where any admin-enforced value overrides the user choice.
 */
using Brirelor.Common;
using System;

namespace Brirelor.Models
{

    public class EchoCancellationInfo : IEchoCancellationInfo
    {
        private ISettingsStorage _settingsStorage;
        private bool _availability;
        private bool _userChoiceState;
        private bool? _adminEnforcedState;
        public event EventHandler AvailabilityChanged;
        public event EventHandler AdminEnforcedStateChanged;
        public event EventHandler UserChoiceStateChanged;
        public event EventHandler UserChoiceStateReloaded;
        /// <summary>
        /// Starts available, with the user choice on and no admin value; the stored choice is read
        /// only when ReloadUserChoiceStateFromSettings is called.
        /// </summary>
        public EchoCancellationInfo(ISettingsStorage settingsStorage)
        {
            _settingsStorage = settingsStorage;
            _availability = true;
            _userChoiceState = true;
            _adminEnforcedState = null;
        }

        /// <summary>
        /// Raises UserChoiceStateReloaded rather than UserChoiceStateChanged, and does so even when
        /// the stored value matches the current one; nothing is written back to storage.
        /// </summary>
        public void ReloadUserChoiceStateFromSettings()
        {
            _userChoiceState = _settingsStorage.EchoCancellationState;
            UserChoiceStateReloaded?.Invoke(this, EventArgs.Empty);
        }

        public bool Availability
        {
            get => _availability;
            set
            {
                if (_availability != value)
                {
                    _availability = value;
                    AvailabilityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool UserChoiceState
        {
            get => _userChoiceState;
            set
            {
                if (_userChoiceState != value)
                {
                    _userChoiceState = value;
                    _settingsStorage.EchoCancellationState = value;
                    UserChoiceStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool? AdminEnforcedState
        {
            get => _adminEnforcedState;
            set
            {
                if (_adminEnforcedState != value)
                {
                    _adminEnforcedState = value;
                    AdminEnforcedStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool CurrentState
        {
            // Example: AdminEnforcedState false with UserChoiceState true gives false, and setting
            // AdminEnforcedState back to null gives true again.
            get => AdminEnforcedState.HasValue ? (AdminEnforcedState.Value) : UserChoiceState;
        }
    }
}
