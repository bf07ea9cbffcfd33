/*
 * Represents an audio device that stands in for a default device, adding an Auto switch, the id of
 * the device it refers to, and a way to update its display name from a chosen device. It also
 * carries the audio device, property-change and diagnostics contracts.
 */
using System.ComponentModel;

namespace Brirelor.Models
{
	public interface IAudioDefaultDevice : IAudioDevice, INotifyPropertyChanged, IDiagnosticsBase
	{
		bool Auto { get; set; }
		/// <summary>
		/// Read-only here; callers can see which device is referenced but cannot change the
		/// reference.
		/// </summary>
		string ReferencedDeviceId { get; }
		void TryToChangeDisplayName(IAudioDevice selDev);
	}
}
