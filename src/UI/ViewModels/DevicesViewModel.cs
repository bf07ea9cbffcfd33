/*
 * Keeps an observable list of device entries that mirrors the controller's AllDevices for one
 * device kind, ordered by PreferenceIndex, and tracks which entry is selected. AttachHandlers
 * resolves the controller through a weak reference, subscribes to its collection and
 * working-device events, and rebuilds the list with a synthetic Reset. DeAttachHandlers cancels
 * the shared token, unsubscribes and clears the list. Collection events are marshalled onto the
 * dispatcher captured at construction. Selection changes either come from the user through
 * SelectedDeviceItem, which asks the controller to switch, or from the controller through
 * OnWorkingDeviceChanged, which updates the selection without calling the controller back.
 */
using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.Models;
using Brirelor.Common.Abstractions;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Brirelor.UI.ViewModels
{
    public abstract class DevicesViewModel : BindableBase
    {
        /// <summary>
        /// Raised by Device_SessionStateChanged with this view model as the sender.
        /// </summary>
        public EventHandler<SessionStateChangedEventArgs> DeviceSessionStateChanged;

        /// <summary>
        /// Taken from Dispatcher.CurrentDispatcher in the constructor, so the constructing thread
        /// decides which dispatcher receives list updates.
        /// </summary>
        protected readonly Dispatcher _dispatcher;
        protected readonly ILogger _logger;

        protected DeviceViewModel _selectedDevice;

        private WeakReference<IBrirelorController> _weakBrirelorController;
        /// <summary>
        /// Re-resolves the weak target on every read. It yields null before AttachHandlers has
        /// stored the reference or once the controller has been collected, which is why callers use
        /// ?. on it.
        /// </summary>
        private IBrirelorController _brirelorController
        {
            get
            {
                IBrirelorController brirelorController = null;
                _weakBrirelorController?.TryGetTarget(out brirelorController);
                return brirelorController;
            }
        }
        /// <summary>
        /// True between a successful AttachHandlers and the next DeAttachHandlers. It makes
        /// repeated calls no-ops and makes OnDeviceCollectionChanged ignore events while detached.
        /// </summary>
        private bool _handlersAttached;
        /// <summary>
        /// Id of the last working device handled by OnWorkingDeviceChanged, used to skip a repeated
        /// notification for the same device. It is cleared by ClearDevices and when a removed
        /// selection is dropped.
        /// </summary>
        private string _workingDeviceId;
        /// <summary>
        /// Created on attach and cancelled and nulled on detach. Its token goes with every
        /// InvokeOnDispatcher call, so queued dispatcher work is dropped after detach.
        /// </summary>
        private CancellationTokenSource _cancelToDeAttachHandlers;
        private bool _ncSwitch;

        protected abstract WeakReference<IBrirelorController> GetBrirelorController();
        protected abstract void AttachDeviceListeners(string id);
        protected abstract void DetachDeviceListeners(string id);
        protected abstract void SendSelectedDeviceChangedMessage();
        protected abstract AudioDeviceKind Kind { get; }

        public DeviceViewModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Only a non-null, different value changes the selection. The listeners are
                // detached from the controller's current working device, the old entry is unmarked
                // and the new one is marked. The remaining steps are queued asynchronously:
                // raising SelectedDeviceItem, asking the controller to switch, and reattaching
                // listeners to the working device captured before the switch, unless that device
                // is treated as the system default.
                if (value != null && _selectedDevice != value) // SelectedDevice SET
                {
                    _logger.LogInfo($"SelectedDeviceChanged. oldValue: {_selectedDevice?.DisplayName} - {_selectedDevice?.Id} , newValue: {value.DisplayName} - {value.Id}");

                    IAudioDevice workingDeviceCopy = _brirelorController?.WorkingDevice;
                    if(workingDeviceCopy != null)
                    {
                        DetachDeviceListeners(workingDeviceCopy?.Id);
                    }

                    if (_selectedDevice != null)
                    {
                        _selectedDevice.IsSelected = false;
                    }

                    _selectedDevice = value;
                    _selectedDevice.IsSelected = true;

                    InvokeOnDispatcher(() =>
                    {
                        RaisePropertyChanged("SelectedDeviceItem");

                        _brirelorController?.ChangeSelectedDevice(_selectedDevice.AudioDevice.Id);

                        if (workingDeviceCopy != null && !workingDeviceCopy.TreatAsSystemDefault)
                        {
                            AttachDeviceListeners(workingDeviceCopy?.Id);
                        }
                        
                    }, true, "SelectedDevice_Set");
                }
                else if (value == null && _selectedDevice != null && !AllDevices.Contains(_selectedDevice))
                {
                    _selectedDevice = null;
                    _workingDeviceId = null;
                }
            }
        }

        public DeviceViewModel SelectedDeviceItem
        {
            get { return SelectedDevice; }
            // The selected-device message is sent on every set, even for null or an unchanged
            // value. The id is stored only for a new non-null value, and because the controller
            // switch in SelectedDevice is queued, storing can happen before ChangeSelectedDevice
            // runs.
            set
            {
                var oldValue = SelectedDevice;
                SelectedDevice = value;


                SendSelectedDeviceChangedMessage();


                if (value != null && oldValue != value)
                {
                    _brirelorController?.StoreSelectedDeviceID(SelectedDevice?.AudioDevice.Id);
                }
            }
        }

        /// <summary>
        /// The noise-cancellation switch of the kind (off at start), bound by the signed-in page and
        /// the widget. Each change is sent on the hub (NCSwitchedMessage), which the stream
        /// processor, the call watcher and the web pages follow.
        /// </summary>
        public bool NCSwitch
        {
            get { return _ncSwitch; }
            set
            {
                if (_ncSwitch != value)
                {
                    _ncSwitch = value;
                    RaisePropertyChanged();
                    DataModelFactory.MessageHub.Send(new NCSwitchedMessage(Kind, value));
                }
            }
        }

        /// <summary>
        /// Ordered by descending PreferenceIndex, with ties kept in arrival order (see AddItem).
        /// </summary>
        public ObservableCollection<DeviceViewModel> AllDevices { get; }

        protected DevicesViewModel(ILogger logger)
        {
            AllDevices = new ObservableCollection<DeviceViewModel>();

            _dispatcher = Dispatcher.CurrentDispatcher;
            _logger = logger;
            _handlersAttached = false;
        }

        /// <summary>
        /// Unsubscribes the collection handler only if the weakly held controller is still alive.
        /// </summary>
        ~DevicesViewModel()
        {
            if(_brirelorController != null)
            {
                try
                {
                    _brirelorController.AllDevices.CollectionChanged -= OnDeviceCollectionChanged;
                }
                catch (System.NullReferenceException ex)
                {
                    _logger.LogWarning(ex, "brirelorController is null");
                }
            }
        }

        /// <summary>
        /// Does nothing when already attached. If the controller cannot be resolved, it logs and
        /// stays detached, so a later call can try again.
        /// </summary>
        public virtual void AttachHandlers()
        {
            if(_handlersAttached)
            {
                return;
            }

            _weakBrirelorController = GetBrirelorController();
            if(_brirelorController == null)
            {
                _logger.LogError("BrirelorController is null!!!");

                return;
            }

            try
            {
                _logger.LogInfo("AttachHandlers().");

                _brirelorController.AllDevices.CollectionChanged += OnDeviceCollectionChanged;
                _brirelorController.WorkingDeviceChanged += OnWorkingDeviceChanged;

                _cancelToDeAttachHandlers = new System.Threading.CancellationTokenSource();
                // Set before the first Reset, which OnDeviceCollectionChanged ignores while detached.
                _handlersAttached = true;

                // The synthetic Reset with a null sender rebuilds the list from the controller
                // synchronously on the dispatcher.
                OnDeviceCollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (System.NullReferenceException ex)
            {
                _logger.LogWarning(ex, "AttachHandlers(). brirelorController is null");
            }
        }

        /// <summary>
        /// Cancels first, so dispatcher work queued with the token is dropped, then unsubscribes
        /// and clears the list. The clear disposes each model and forgets the working device id.
        /// </summary>
        public virtual void DeAttachHandlers()
        {
            if (!_handlersAttached)
            {
                return;
            }

            _cancelToDeAttachHandlers?.Cancel();
            _cancelToDeAttachHandlers = null;
            _handlersAttached = false;

            if (_brirelorController != null)
            {
                try
                {
                    _brirelorController.WorkingDeviceChanged -= OnWorkingDeviceChanged;
                    _brirelorController.AllDevices.CollectionChanged -= OnDeviceCollectionChanged;
                }
                catch (System.NullReferenceException ex)
                {
                    _logger.LogWarning(ex, "DeAttachHandlers(). brirelorController is null");
                }
            }

            ClearDevices();
        }

        /// <summary>
        /// Looks the device up by id. If it is missing, it adds the device from the controller's
        /// list when it is there, then searches again. It returns false for a null device or for an
        /// id unknown to both lists.
        /// </summary>
        private bool CanBeSelected(IAudioDevice dev, out DeviceViewModel found)
        {
            found = null;
            if (dev != null)
            {
                found = AllDevices.FirstOrDefault(d => d.Id == dev.Id);
                if(found == null)
                {
                    IAudioDevice worckigDevice = _brirelorController.AllDevices.FirstOrDefault(f => f.Id == dev.Id);
                    if(worckigDevice != null)
                    {
                        OnAdd(worckigDevice);
                    }
                }
                found = AllDevices.FirstOrDefault(d => d.Id == dev.Id);
            }
            return found != null;
        }

        /// <summary>
        /// Skips null and, with a warning, an id already listed. Otherwise it wraps the device in a
        /// new model and entry and inserts it by preference.
        /// </summary>
        protected void OnAdd(IAudioDevice audioDevice)
        {
            if (audioDevice == null)
                return;

            var dev = FindDeviceViewModelById(audioDevice.Id);
            if (dev != null)
            {
                _logger.LogWarning("DevicesCollectionChanged: the device: " + dev.Id + " already exist in list.");
                return;
            }

            AudioDeviceModel deviceModel = new AudioDeviceModel(audioDevice);
            DeviceViewModel newDevice = new DeviceViewModel(deviceModel);
            AddItem(newDevice);
        }

        /// <summary>
        /// An id not in the list is a no-op; audioDevice itself must not be null.
        /// </summary>
        protected void OnRemove(IAudioDevice audioDevice)
        {
            var dev = FindDeviceViewModelById(audioDevice.Id);
            if (dev != null)
            {
                RemoveItem(dev);
            }
        }

        /// <summary>
        /// Disposes and drops every entry, then re-adds the controller's devices one by one through
        /// AddItem, so the final order comes from PreferenceIndex rather than from the controller.
        /// </summary>
        protected void OnReset()
        {
            ClearDevices();

            if (_brirelorController != null)
            {
                try
                {
                    foreach (var device in _brirelorController.AllDevices)
                    {
                        AddItem(new DeviceViewModel(new AudioDeviceModel(device)));
                    }
                }
                catch (System.NullReferenceException ex)
                {
                    _logger.LogWarning(ex, "OnReset(). brirelorController is null");
                }
            }
        }


        /// <summary>
        /// Ignored while detached. Otherwise it runs synchronously on the dispatcher. Only the
        /// first of NewItems or OldItems is applied, and Replace and Move fall through the switch
        /// and change nothing.
        /// </summary>
        protected void OnDeviceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(!_handlersAttached || _cancelToDeAttachHandlers == null)
            {
                _logger.LogInfo($"OnDeviceCollectionChanged ignore, handlersAttached: {_handlersAttached}, {e.Action} action.");
                return;
            }
            InvokeOnDispatcher(() =>
            {
                try
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add: OnAdd((IAudioDevice)e.NewItems[0]); break;
                        case NotifyCollectionChangedAction.Remove: OnRemove((IAudioDevice)e.OldItems[0]); break;
                        case NotifyCollectionChangedAction.Reset: OnReset(); break;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Error occurred when processing {e.Action} action.");
                }
            }, false, "OnDeviceCollectionChanged");
        }

        /// <summary>
        /// Exceptions never leave this method. A cancellation is logged under the caller label when
        /// one is given.
        /// </summary>
        private void InvokeOnDispatcher(Action callback, bool bAsync = false, string caller = null)
        {
            try
            {
                // The async path queues the callback and returns at once, so its exceptions are
                // not seen here. The sync path blocks until the callback has run on the
                // dispatcher.
                if (bAsync)
                {
                    _dispatcher.InvokeAsync(callback, DispatcherPriority.Normal, _cancelToDeAttachHandlers.Token);
                }
                else
                {
                    _dispatcher.Invoke(callback, DispatcherPriority.Normal, _cancelToDeAttachHandlers.Token);
                }
            }
            catch(System.Threading.Tasks.TaskCanceledException)
            {
                if( caller != null)
                {
                    _logger.LogWarning("The " + caller + " canceled.");
                } else
                {
                    _logger.LogWarning("The dispatcher's task canceled.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unknown error on dispatcher invokes.");
            }
        }

        protected void OnWorkingDeviceChanged(object sender, IAudioDevice audioDevice)
        {
            // A repeated notification for the device already handled returns at once. A null
            // device is rejected by CanBeSelected below and only logged.
            if (audioDevice != null && audioDevice.Id == _workingDeviceId)
            {
                return;
            }

            DeviceViewModel foundDevice = null;
            if(!CanBeSelected(audioDevice, out foundDevice))
            {
                _logger.LogWarning("Changed working device({0}) can't be selected. (AllDevices.Count = {1})", audioDevice?.Id ?? "-1", AllDevices.Count);
                return;
            }
            _logger.LogInfo("Change working device({0}). (AllDevices.Count = {1})", audioDevice?.Id ?? "-1", AllDevices.Count);

            // The selection field is written directly instead of through SelectedDevice, so the
            // controller is not asked to switch back to the device it just reported.
            _workingDeviceId = audioDevice.Id;
            if (_selectedDevice?.AudioDevice != null)
            {
                DetachDeviceListeners(_selectedDevice.AudioDevice.Id);
            }

            if (_selectedDevice != null)
            {
                _selectedDevice.IsSelected = false;
            }

            _selectedDevice = foundDevice;

            _selectedDevice.IsSelected = true;

            // This cross-check only logs; the selection proceeds either way.
            if (audioDevice.Id != _brirelorController?.WorkingDevice?.Id)
            {
                _logger.LogWarning("Working device inconsistency! audioDevice.Id: " + audioDevice.Id + ", _brirelorController.WorkingDevice.Id: " + _brirelorController?.WorkingDevice?.Id);
            }

            // The "Default" entry passes on the sessions of the endpoint it refers to, and follows
            // a new reference.
            AttachDeviceListeners(audioDevice.Id);

            // Queued without the detach token, so the notification is raised even if the view
            // model detaches in the meantime.
            _dispatcher.InvokeAsync(() =>
            {
                RaisePropertyChanged("SelectedDeviceItem");
            });

            if (_selectedDevice != null)
                SendSelectedDeviceChangedMessage();
        }

        protected DeviceViewModel FindDeviceViewModelById(string id)
        {
            return AllDevices.FirstOrDefault(itm => string.Compare(itm.Id, id) == 0);
        }

        /// <summary>
        /// Forwards a device's session-state event with this view model as the sender.
        /// </summary>
        protected void Device_SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            DeviceSessionStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns null when no entry has the id.
        /// </summary>
        protected IAudioDeviceModel FindDeviceModelById(string id)
        {
            return AllDevices.FirstOrDefault(itm => itm.Id == id)?.AudioDevice;
        }

        /// <summary>
        /// Inserts before the first entry with a lower PreferenceIndex, or appends when there is
        /// none or the list is empty. For example, with indexes [5, 3, 1], a new 3 skips 5 and 3
        /// and goes in at index 2, giving [5, 3, 3, 1]. The break right after Insert stops the
        /// enumeration over the list just changed.
        /// </summary>
        protected virtual void AddItem(DeviceViewModel item)
        {
            int idx = 0;
            bool mark = false;

            try
            {
                foreach (var element in AllDevices)
                {
                    if (element.AudioDevice.PreferenceIndex < item.AudioDevice.PreferenceIndex)
                    {
                        AllDevices.Insert(idx, item);
                        mark = true;
                        break;
                    }
                    ++idx;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
            }

            if (!mark)
            {
                AllDevices.Add(item);
            }
        }

        /// <summary>
        /// Unsubscribes the entry before removing it, then disposes its model once it has left the
        /// list.
        /// </summary>
        protected virtual void RemoveItem(DeviceViewModel item)
        {
            item.DeattachHandlers();
            AllDevices.Remove(item);
            (item.AudioDevice as AudioDeviceModel)?.Dispose();
        }

        /// <summary>
        /// Disposes every model before one Clear resets the bindings. Forgetting the working id
        /// lets the next notification for the same device be handled again.
        /// </summary>
        protected virtual void ClearDevices()
        {
            foreach (var item in AllDevices)
            {
                item.DeattachHandlers();
                (item.AudioDevice as AudioDeviceModel)?.Dispose();
            }
            AllDevices.Clear();
            _workingDeviceId = null;
        }
    }
}
