/*
 * Decides whether a headset works with the headset voice feature by checking device interface
 * names against system, admin and local device lists. Callers refresh the system and admin lists,
 * edit the locally allowed list, and listen for ListsChanged and DeviceHvcTypeChanged to learn
 * when results may differ.
 */
using Brirelor.AppHelper;
using System;
using System.Collections.Generic;

namespace Brirelor.Models
{
    public interface IHeadsetListManager
    {
		#region methods

		/// <summary>
		/// Both lookups take the interface name together with the sample rate, so the same device
		/// name can be judged differently at a different rate.
		/// </summary>
		bool IsHeadsetVcCompatible(string interfaceName, uint nSamplesPerSec);

		HeadsetVcDeviceType GetHeadsetVcDeviceType(string interfaceName, uint nSamplesPerSec);

		/// <summary>
		/// force defaults to false, so a plain call can be skipped by the implementer, while
		/// passing true asks for a refresh regardless.
		/// </summary>
		void RefreshSystemLists(bool force = false);

		/// <summary>
		/// Takes a lastUpdated string together with an optional force flag; ISettingsStorage keeps
		/// a string of the same kind as HeadsetVcAdminListsLastUpdated.
		/// </summary>
		void RefreshAdminLists(string lastUpdated, bool force = false);

		void AddLocalAllowedDevice(string deviceInterfaceName);

		void RemoveLocalAllowedDevice(string deviceInterfaceName);

		void ClearLocalAllowedDevices();

		/// <summary>
		/// Read loads the local list, while Get returns it as a List&lt;string&gt; that the caller
		/// can modify.
		/// </summary>
		void ReadLocalAllowedDevices();

		List<string> GetLocalAllowedDevices();

		#endregion

		#region events

		event EventHandler ListsChanged;

		/// <summary>
		/// Carries a string argument, unlike ListsChanged, which carries none.
		/// </summary>
		event EventHandler<string> DeviceHvcTypeChanged;

		#endregion
	}
}
