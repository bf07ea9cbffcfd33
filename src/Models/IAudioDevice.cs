using System;
using System.ComponentModel;
using Shared.Interops;

namespace Brirelor.Models
{
    /// <summary>
    /// An audio endpoint of one kind. DisplayName and EnumeratorName are never null;
    /// PropertyChanged is raised for DisplayName and DefaultWaveFormat.
    /// </summary>
    public interface IAudioDevice : INotifyPropertyChanged
    {
        string Id { get; }

        string DisplayName { get; }

        string RawDisplayName { get; }

        string InterfaceName { get; }

        string EnumeratorName { get; }

        string DeviceDescription { get; }

        Guid ContainerId { get; }

        EndpointFormFactor EndpointFormFactor { get; }

        AudioDeviceKind Kind { get; }

        WaveFormatExtensible DefaultWaveFormat { get; }

        /// <summary>
        /// Place of the device in the preference order; higher comes first.
        /// </summary>
        int PreferenceIndex { get; }

        /// <summary>
        /// Number of active audio sessions on the device.
        /// </summary>
        int SessionCount { get; }

        /// <summary>
        /// True for the wrapper that follows the system default device.
        /// </summary>
        bool TreatAsSystemDefault { get; }

        event EventHandler<SessionStateChangedEventArgs> SessionStateChanged;
    }
}
