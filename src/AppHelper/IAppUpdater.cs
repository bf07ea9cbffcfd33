/*
 * Declares a disposable updater that downloads a package by URL, signals completion through
 * DownloadFinished, exposes its state and installation level, then prepares and applies the
 * update.
 */
using System;
using Brirelor.Models;

namespace Brirelor.AppHelper
{
    public interface IAppUpdater: IDisposable
    {
        event EventHandler<AppUpdaterArgs> DownloadFinished;

        UpdaterState State { get; }

        InstallationLevelType InstallationLevel { get; set; }

        void StartDownload(string pkgUrl, bool manual);

        void CancelDownload();

        bool PrepareUpdate();

        void Update();
    }
}
