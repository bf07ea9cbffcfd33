using Brirelor.Models;
using System;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The stream activity of one kind: on while the kind's working device has an active audio
    /// session. StreamActivityChanged is raised only on a change.
    /// </summary>
    internal class BrirelorControlStatus : IBrirelorControlStatus
    {
        public bool StreamLastActivityStatus { get; private set; }

        public event EventHandler<bool> StreamActivityChanged;

        internal void SetStreamActivity(bool active)
        {
            if (active == StreamLastActivityStatus)
            {
                return;
            }

            StreamLastActivityStatus = active;
            StreamActivityChanged?.Invoke(this, active);
        }
    }
}
