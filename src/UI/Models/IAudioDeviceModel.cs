/*
 * Describes an audio device for the UI: its ids, names, kind and wave format, whether it is
 * selected, blocked, a headset or a default wrapper, and its headset voice type. Session state
 * changes reach listeners only between RegisterSessionStateChanged and
 * UnregisterSessionStateChanged.
 */
using Brirelor.AppHelper;
using Brirelor.Models;
using Shared.Interops;
using System;
using System.ComponentModel;

namespace Brirelor.UI.Models
{
	public interface IAudioDeviceModel
	{
		string Id { get; }

		string DisplayName { get; }

		/// <summary>
		/// DisplayName and RawDisplayName are separate, so the shown name can differ from the raw
		/// device name.
		/// </summary>
		string RawDisplayName { get; }

		string InterfaceName { get; }

		bool TreatAsSystemDefault { get; }

		bool IsDefaultWrapper { get; }

		AudioDeviceKind Kind { get; }

		WaveFormatExtensible DefaultWaveFormat { get; }

		/// <summary>
		/// The only member with a setter; all other state is read-only here.
		/// </summary>
		bool IsSelected { get; set; }

        HeadsetVcDeviceType HeadsetVcDeviceType { get; }

        bool IsHeadset { get; }

        bool IsBlocked { get; }

        string ReferencedDeviceId { get; }

        void RegisterSessionStateChanged();

        void UnregisterSessionStateChanged();

        int PreferenceIndex { get; }

        event EventHandler<SessionStateChangedEventArgs> SessionStateChanged;

		/// <summary>
		/// This PropertyChanged event passes a plain string and belongs to this interface; the
		/// interface does not implement INotifyPropertyChanged.
		/// </summary>
		event EventHandler<string> PropertyChanged;
	}
}
