/*
 * Combines the audio device, property-change and diagnostics contracts and adds a read-only mute
 * state for a device pair. Callers can read MutedState but cannot set it through this interface.
 */
using System.ComponentModel;

namespace Brirelor.Models
{
	public interface IAlveLiaDevice : IAudioDevice, INotifyPropertyChanged, IDiagnosticsBase
	{
		DevicePairMuteState MutedState { get; }
	}
}
