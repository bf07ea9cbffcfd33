/*
 * Event arguments reporting an updater state; unlike most argument types here, State stays
 * writable.
 */
using System;
using Brirelor.AppHelper;

namespace Brirelor.Models
{
    public class AppUpdaterArgs : EventArgs
    {
        public AppUpdaterArgs(UpdaterState state)
        {
            State = state;
        }

        public UpdaterState State { get; set; }
    }
}
