/*
 * Declares the persisted settings the application reads and writes: update version tracking,
 * feature states, the headset voice device lists, counters for shown banners, notifications and
 * reminders, and update popup timing. Every member is a get/set property, so implementers decide
 * how and when values are saved.
 */
using Brirelor.BackEnd;
using Brirelor.Common;
using Brirelor.Models.Update;
using System;
using System.Collections.Generic;
using KBase = Brirelor.Common;

namespace Brirelor.Models
{
	public interface ISettingsStorage
	{
		#region properties

		string LastAvailableVersion { get; set; }

		Strategy LastAvailableVersionStrategy { get; set; }

		KBase.PNCFeatureState PNCFeatureState { get; set; }

		HeadsetVcState HeadsetVcState { get; set; }

		UIModelSelStrategy ModelSelStrategy { get; set; }

		bool FirstLatestCallSummaryShown { get; set; }

		/// <summary>
		/// The local, admin allowed, admin blocked and admin manual device lists are each a mutable
		/// List&lt;string&gt;.
		/// </summary>
		List<string> HeadsetVcLocalAllowedDevices { get; set; }

		List<string> HeadsetVcAdminAllowedDevices { get; set; }

		List<string> HeadsetVcAdminBlockedDevices { get; set; }

		List<string> HeadsetVcAdminManualDevices { get; set; }

		/// <summary>
		/// Stored as a string, not a DateTime, and RefreshAdminLists also takes its lastUpdated
		/// value as a string.
		/// </summary>
		string HeadsetVcAdminListsLastUpdated { get; set; }

		/// <summary>
		/// The show counters are uint, so they are never negative; unchecked increments past
		/// uint.MaxValue wrap to 0.
		/// </summary>
		uint HeadsetVcBannerShowCount { get; set; }

		uint HeadsetVcNotificationShowCount { get; set; }

		uint UpdateRemindedCount { get; set; }

		/// <summary>
		/// Nullable, so it can hold no scheduled time as well as a time.
		/// </summary>
		DateTime? UpdatePopupNextShowTime { get; set; }

		bool NeverShowUpdatePopup { get; set; }

		bool EchoCancellationState { get; set; }

		MicVolumeMappingType MicVolumeMappingType { get; set; }
		#endregion
	}
}
