/*
 * Keeps the selected microphone volume mapping option and persists it to settings storage. Options
 * holds OptimalLevel and Manual, and OptimalLevel stays selected until LoadUserSpecificSettings
 * reads the stored type. Setting SelectedOption writes to storage and raises
 * MicVolumeMappingTypeChanged. Loading raises both the reloaded and changed events, but only when
 * the stored type differs from the current selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brirelor.Models
{
    public class MicVolumeMappingInfo : IMicVolumeMappingInfo
    {
        private ISettingsStorage _settingsStorage;
        private MicVolumeMappingOption _selectedOption;
        public event EventHandler MicVolumeMappingTypeReloaded;
        public event EventHandler<MicVolumeMappingType> MicVolumeMappingTypeChanged;

        public MicVolumeMappingInfo(ISettingsStorage settingsStorage)
        {
            _settingsStorage = settingsStorage;
            Options = new ObservableCollection<MicVolumeMappingOption>()
            {
                new MicVolumeMappingOption(MicVolumeMappingType.OptimalLevel),
                new MicVolumeMappingOption(MicVolumeMappingType.Manual)
            };
            _selectedOption = Options.First();
        }

        public void LoadUserSpecificSettings()
        {
            MicVolumeMappingType micVolumeMappingSetting = _settingsStorage.MicVolumeMappingType;

            // A stored Proxy (not among Options) is replaced with OptimalLevel and loaded again; the second pass
            // ends only if storage reads back the value just written.
            if (micVolumeMappingSetting == MicVolumeMappingType.Proxy)
            {
                _settingsStorage.MicVolumeMappingType = MicVolumeMappingType.OptimalLevel;
                LoadUserSpecificSettings();
                return;
            }

            // Example: with Manual stored and OptimalLevel selected, the selection switches to the
            // Manual option and both events fire, without writing back to storage.
            if (micVolumeMappingSetting != _selectedOption.Type)
            {
                _selectedOption = Options.FirstOrDefault(itm => itm.Type == micVolumeMappingSetting);
                MicVolumeMappingTypeReloaded?.Invoke(this, EventArgs.Empty);
                MicVolumeMappingTypeChanged?.Invoke(this, micVolumeMappingSetting);
            }
        }

        public ObservableCollection<MicVolumeMappingOption> Options { get; }

        public MicVolumeMappingOption SelectedOption
        {
            get => _selectedOption;
            set
            {
                // A null value or the instance already selected is ignored, so nothing is written
                // and no event fires; options are compared by reference because the option class
                // does not override equality.
                if (_selectedOption != value && value != null)
                {
                    _selectedOption = value;
                    _settingsStorage.MicVolumeMappingType = _selectedOption.Type;
                    MicVolumeMappingTypeChanged?.Invoke(this, _selectedOption.Type);
                }
            }
        }

        public MicVolumeMappingType VolumeMappingType { get => _selectedOption.Type; }
    }
}
