using Brirelor.Models;
using Shared.Interops.IMMDeviceAPI;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using static Brirelor.Models.DataModelFactory;

namespace Brirelor.Core.Internals
{
  /// <summary>
  /// Represents an audio device in the Brirelor application.
  /// </summary>
  public class AlveLiaDevice : AudioDevice, IAlveLiaDevice
  {
    private bool _disposed = false;
    private DevicePairMuteState _mutedState;
    private Tuple<Task, CancellationTokenSource> _unplugTask;
    public event EventHandler<DevicePairMuteState> MuteStateChanged;

    /// <summary>
    /// Gets a value indicating whether the device is plugged.
    /// </summary>
    public bool Plugged
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the virtual device used to set the presence state.
    /// </summary>
    private IBrirelorFDevice _brirelorFDevice => BrirelorFDevice;

    /// <summary>
    /// Gets or sets the state of the mute.
    /// </summary>
    public DevicePairMuteState MutedState
    {
      get => _mutedState;
      internal set
      {
        // Listeners and the message hub hear only real changes; the field is updated first so
        // handlers read the new value.
        if (!value.Equals(_mutedState))
        {
          _mutedState = value;
          MuteStateChanged?.Invoke(this, _mutedState);

          MessageHub.Send(_mutedState, Kind.ToString());
        }
      }
    }

    private object _syncPlugUnplug = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="AlveLiaDevice"/> class.
    /// </summary>
    /// <param name="kind">The kind of audio device.</param>
    /// <param name="device">The MMDevice object.</param>
    /// <param name="dispatcher">The dispatcher of the device.</param>
    public AlveLiaDevice(AudioDeviceKind kind, IMMDevice device, Dispatcher dispatcher) : base(kind, device, dispatcher)
    {
    }

    protected override void Dispose(bool disposing)
    {
      // Repeated Dispose calls return here, so the base is disposed only once.
      if (_disposed)
        return;

      // Set the flag to true to indicate that the object has been disposed
      _disposed = true;

      // Call the base dispose method
      base.Dispose(disposing);
    }

    /// <summary>
    /// Gets the MMDevice object associated with this device.
    /// </summary>
    /// <returns>The MMDevice object.</returns>
    public IMMDevice GetMMDEvice()
    {
      // A new enumerator is created on each call to look the device up by Id.
      var deviceEnumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
      return deviceEnumerator.GetDevice(Id);
    }

    /// <summary>
    /// Plugs the device.
    /// </summary>
    /// <returns>True if the device is successfully plugged, false otherwise.</returns>
    public bool PlugDevice()
    {
      _logger.LogInfo($"SetPresenceState (AlveLiaDevice): PlugDevice called to Plug kdev. Plugged: {Plugged}.");
      try
      {
        lock (_syncPlugUnplug)
        {
          //First cancel previous UnplugTask if exists
          if (_unplugTask != null && _unplugTask.Item2 != null)
          {
            try
            {
              _unplugTask.Item2.Cancel();
              if (_unplugTask.Item2 != null)
              {
                if (_unplugTask.Item1.Status == TaskStatus.RanToCompletion ||
                _unplugTask.Item1.Status == TaskStatus.Faulted ||
                _unplugTask.Item1.Status == TaskStatus.Canceled)
                {
                  // A task may be disposed only once it has finished; disposing one still running
                  // throws.
                  _unplugTask.Item1.Dispose();
                }
              }
              _unplugTask = null;
            }
            catch (Exception ex)
            {
              _logger.LogError(ex, "PlugDevice (AlveLiaDevice): Unable to cancel PrevUnplug task. Error:");
            }
          }
        }

        // Set before the driver call and reverted on failure, so Plugged ends false when the call
        // fails or no virtual device exists.
        Plugged = true;
        // A null virtual device yields null here, which counts as a failure.
        if (_brirelorFDevice?.SetPresenceState((uint)Kind, Plugged) != true)
        {
          Plugged = false;
          _logger.LogError("SetPresenceState (AlveLiaDevice): Unable to Plug kdev.");
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "PlugDevice (AlveLiaDevice): Unable to Plug kdev. Error:");
      }
      return false;
    }

    /// <summary>
    /// Unplugs the device.
    /// </summary>
    /// <returns>True if the device is successfully unplugged, false otherwise.</returns>
    public bool UnPlugDevice(bool withDelay = false)
    {
      lock (_syncPlugUnplug)
      {
        if(_unplugTask != null && _unplugTask.Item2 != null)
        {
          _unplugTask.Item2.Cancel();
          _unplugTask = null;
        }
        //Progressive unplug
        if (withDelay)
        {
          // Captured on the calling thread; read inside Task.Run it would return a dispatcher for
          // the pool thread instead.
          var callerDispatcher = Dispatcher.CurrentDispatcher;
          CancellationTokenSource cancelDelayedUnplug = new CancellationTokenSource();
          _unplugTask = new Tuple<Task, CancellationTokenSource>(Task.Run(async () =>
          {
            // A cancel during the 2.5 second wait throws here, so the unplug is skipped and the
            // task ends as Canceled.
            await Task.Delay(TimeSpan.FromSeconds(2.5), cancelDelayedUnplug.Token);
            // With no argument this binds to the parameterless overload, since C# prefers a
            // candidate that needs no default values, so it never re-enters the delayed path. A
            // plug after the wait has cancelled this token (and cleared _unplugTask), so the
            // token is checked under the lock and the unplug is skipped.
            callerDispatcher.Invoke(() =>
            {
              lock (_syncPlugUnplug)
              {
                if (!cancelDelayedUnplug.IsCancellationRequested)
                {
                  UnPlugDevice();
                }
              }
            });
          }, cancelDelayedUnplug.Token), cancelDelayedUnplug);
          // True only means the unplug was scheduled; a plug within the next 2.5 seconds cancels
          // it.
          return true;
        }
        else
          return UnPlugDevice();
      }
    }

    /// <summary>
    /// Unplugs the device.
    /// This method is necessary to provide the progressive unplug.
    /// </summary>
    /// <returns>True if the device is successfully unplugged, false otherwise.</returns>
    protected bool UnPlugDevice()
    {
      _logger.LogInfo($"SetPresenceState (AlveLiaDevice): UnPlugDevice called to UnPlug kdev. Plugged: {Plugged}.");

      Plugged = false;
      try
      {
        // Skips the driver call when the pending delayed unplug has been cancelled.
        if (_unplugTask != null && _unplugTask.Item2.IsCancellationRequested)
        {
          _logger.LogWarning($"(AlveLiaDevice): UnPlugDevice canceled. Plugged: {Plugged}.");
          return false;
        }

        if (_brirelorFDevice?.SetPresenceState((uint)Kind, Plugged) != true)
        {
          _logger.LogError("SetPresenceState (AlveLiaDevice): Unable to UnPlug kdev.");
          return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "UnPlugDevice (AlveLiaDevice): Unable to UnPlug kdev. Error:");
      }
      return false;
    }

    private bool UnPlugDeviceNow() => UnPlugDevice();
  }
}
