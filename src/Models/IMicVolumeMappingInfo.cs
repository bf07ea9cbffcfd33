/*
 * Gives the mic volume mapping mode, the selectable options and the chosen option. Loading user
 * settings raises MicVolumeMappingTypeReloaded, and a change of type raises
 * MicVolumeMappingTypeChanged with the new type.
 */
using System;
using System.Collections.ObjectModel;

namespace Brirelor.Models
{
    public interface IMicVolumeMappingInfo
    {
        MicVolumeMappingType VolumeMappingType { get; }

        MicVolumeMappingOption SelectedOption { get; set; }

        /// <summary>
        /// An ObservableCollection, so bound views see options being added or removed.
        /// </summary>
        ObservableCollection<MicVolumeMappingOption> Options { get; }

        void LoadUserSpecificSettings();

        event EventHandler MicVolumeMappingTypeReloaded;

        event EventHandler<MicVolumeMappingType> MicVolumeMappingTypeChanged;
    }
}
