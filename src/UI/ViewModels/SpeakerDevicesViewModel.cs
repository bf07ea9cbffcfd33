/*
 * Speaker-specific device list built on DevicesViewModel: it supplies the speaker kind, a named
 * logger and the speaker controller, and listens to each device's session-state changes. Handler
 * attachment is guarded by a flag, so repeated attach or detach calls reach the base class only
 * once per state change. Selection changes go out on the shared message hub as speaker-selection
 * messages.
 */
namespace Brirelor.UI.ViewModels
{
    using Brirelor.AppHelper;
    using Brirelor.Models;

    using System;

    public class SpeakerDevicesViewModel : DevicesViewModel
    {
        /// <summary>
        /// True between a successful AttachHandlers and the next DeAttachHandlers.
        /// </summary>
        private bool _handlersAttached;
        private static SpeakerDevicesViewModel _instance;

        public static SpeakerDevicesViewModel Instance
        {
            get
            {
                // Created on first access; the constructor is public, so other instances can still
                // exist.
                if (_instance == null)
                    _instance = new SpeakerDevicesViewModel();
                return _instance;
            }
        }

        public SpeakerDevicesViewModel() : base(LogWrapper.GetLogger("SpeakerDevicesViewModel")){}

        public override void AttachHandlers()
        {
            if (!_handlersAttached)
            {
                base.AttachHandlers();
                _handlersAttached = true;
            }
        }

        public override void DeAttachHandlers()
        {
            if (_handlersAttached)
            {
                base.DeAttachHandlers();
                _handlersAttached = false;
            }
        }

        protected override void AttachDeviceListeners(string id)
        {
            var device = FindDeviceModelById(id);
            // Ids with no matching device model are ignored.
            if (device == null)
                return;

            device.SessionStateChanged += Device_SessionStateChanged;
            device.RegisterSessionStateChanged();
        }

        protected override void DetachDeviceListeners(string id)
        {
            var device = FindDeviceModelById(id);
            if (device == null)
                return;

            // Undoes both steps of AttachDeviceListeners for the same device.
            device.SessionStateChanged -= Device_SessionStateChanged;
            device.UnregisterSessionStateChanged();
        }

        protected override void SendSelectedDeviceChangedMessage()
        {
            // Nothing is sent while no device is selected.
            if (_selectedDevice != null)
            {
                DataModelFactory.MessageHub.Send(new SelectedSpeakerDeviceChangedMessage(_selectedDevice.AudioDevice));
            }
        }

        protected override WeakReference<IBrirelorController> GetBrirelorController()
        {
            // The weak reference lets the controller be collected even while this view model holds
            // it.
            return new WeakReference<IBrirelorController>(DataModelFactory.BrirelorController(AudioDeviceKind.Speaker));
        }

        protected override AudioDeviceKind Kind => AudioDeviceKind.Speaker;
    }
}
