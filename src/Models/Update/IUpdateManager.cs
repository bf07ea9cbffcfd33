/*
 * Drives the update flow: it shows check-for-update and update windows, downloads an update,
 * closes update windows with a reason, and exposes the update info and view models. Handlers are
 * attached and detached as a pair, and ForceDisableApp tells listeners that the app must be
 * disabled.
 */
using Brirelor.BackEnd;
using Brirelor.UI.Models.UpdateInfo;
using Brirelor.UI.ViewModels;
using System;

namespace Brirelor.Models.Update
{
    public interface IUpdateManager
    {
        void OnUserProfileUpdateSettingsChanged(UpdateSetting updateSetting);

		void ShowCheckForUpdateWindow();

		/// <summary>
		/// The open origin comes from OpenUpdateOrigin, and closing takes a CloseUpdateOrigin, so
		/// each window is tracked by how it was opened and closed.
		/// </summary>
		void ShowUpdateWindow(OpenUpdateOrigin openOrigin);

		void PerformDownload();

        void AttachHandlers();

        void DetachHandlers();

        void CloseUpdateWindows(CloseUpdateOrigin closeOrigin);

        /// <summary>
        /// The property type UpdateInfo comes from the Brirelor.UI.Models.UpdateInfo namespace
        /// imported above.
        /// </summary>
        UpdateInfo UpdateInfo { get; }

		bool UpdateFeatureAvailable { get; }

        bool AutoUpdateFeatureAvailable { get; }

        DefaultUpdateViewModel DefaultUpdateViewModel { get; }

        ForceUpdateViewModel ForceUpdateViewModel { get; }

        event EventHandler<ForceDisableAppArgs> ForceDisableApp;
    }
}
