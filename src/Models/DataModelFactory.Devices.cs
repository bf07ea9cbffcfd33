using Brirelor.AppHelper;
using Brirelor.Services;
using DryIoc;
using System.Collections.Generic;

namespace Brirelor.Models
{
    public static partial class DataModelFactory
    {
        private static readonly object _controllersLock = new object();

        /// <summary>
        /// Strong references: the device view models hold the controllers weakly.
        /// </summary>
        private static readonly Dictionary<AudioDeviceKind, Core.Internals.BrirelorController> _controllers =
            new Dictionary<AudioDeviceKind, Core.Internals.BrirelorController>();

        /// <summary>
        /// The device controller of the kind: one per kind, made on first use on the program's
        /// database. The start of the program starts it.
        /// </summary>
        public static IBrirelorController BrirelorController(AudioDeviceKind kind)
        {
            return Controller(kind);
        }

        /// <summary>
        /// The stream activity of the kind (one per kind, kept by its controller).
        /// </summary>
        public static IBrirelorControlStatus CreateBrirelorControlStatus(AudioDeviceKind kind)
        {
            return Controller(kind).Status;
        }

        private static Core.Internals.BrirelorController Controller(AudioDeviceKind kind)
        {
            lock (_controllersLock)
            {
                if (!_controllers.TryGetValue(kind, out var controller))
                {
                    controller = new Core.Internals.BrirelorController(kind, ServiceContainer.Instance.Resolve<IKLiteDB>());
                    _controllers[kind] = controller;
                }
                return controller;
            }
        }
    }
}
