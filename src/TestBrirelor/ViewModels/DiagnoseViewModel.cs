/*
 * Backs a diagnostic recording view. The constructor builds a timestamped folder of output file
 * paths, starts a one-second timer that publishes elapsed recording seconds, and subscribes to
 * microphone and speaker controller events and to microphone messages on the message hub. The
 * three commands route to StartOutBound, StartInBound and Stop. The working-device event and both
 * microphone messages share one rule: while an outbound device recorder is in progress on a
 * different device, they stop it and pass the new device to Start with the next numbered file.
 * Close undoes the subscriptions, stops the timer and releases both recorders, so it must be
 * called when the view goes away.
 */
namespace Brirelor.TestBrirelor.ViewModels
{
    using Brirelor.AppHelper;
    using Brirelor.Common.Abstractions;
    using Brirelor.Models;
    using Brirelor.Services;
    using Shared.Helpers;
    using Shared.Interops;
    using Brirelor.UI.Models;
    using Brirelor.UI.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Diagnose ViewModel class
    /// </summary>
    /// <seealso cref="BindableBase" />
    public class DiagnoseViewModel : BindableBase
    {
        private readonly ILogger _logger;
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Each stopwatch only accumulates time while its direction is started; Stop pauses it, and
        /// a later start resumes without resetting.
        /// </summary>
        private Stopwatch _stopWatchOut;
        private Stopwatch _stopWatchIn;

        /// <summary>
        /// Readonly, yet assigned twice in the constructor: once to the Diagnose subfolder, then to
        /// a timestamped folder below it.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Maps fixed keys such as "OutDevice" or "InSink" to extension-less file paths inside the
        /// timestamped folder.
        /// </summary>
        private readonly Dictionary<string, string> _files;
        private const string PATH = "Diagnose";

        private IBrirelorController _micController;
        private IBrirelorController _spkrController;
        private IStreamProcessor _streamProcessor;

        // Outbound recoding state
        private IDeviceRecorder _deviceRecorderOut;
        /// <summary>
        /// Suffix for the outbound device file; it grows by one on each device switch, so every
        /// switch gets its own file.
        /// </summary>
        private int _deviceRecorderOutCount;
        private string _lastOutDevice;
        private IDeviceRecorder _brirelorRecorderOut;

        private string _lastError;
        private ICommand _stopRecordingCommand;

        private ICommand _startOutBoundRecordingCommand;
        private ICommand _startInBoundRecordingCommand;

        /// <summary>
        /// Notifies only when the text changes, so the same error message set twice raises
        /// PropertyChanged once.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    RaisePropertyChanged(nameof(LastError));
                }
            }
        }
        /// <summary>
        /// Has no notification of its own; TimerTickHandler sets it and raises PropertyChanged each
        /// second.
        /// </summary>
        public int DurationIn { get; set; }
        public int DurationOut { get; set; }

        public DiagnoseViewModel()
        {
            _logger = LogWrapper.GetLogger(nameof(DiagnoseViewModel));

            // Ticks once a second for the view model's whole life until Close stops it.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += this.TimerTickHandler;
            _timer.Start();

            _stopWatchOut = new Stopwatch();
            _stopWatchIn = new Stopwatch();

            // files
            _path = Path.Combine(EnvHelper.TestBrirelorRecordingsFolder, PATH);
            _files = new Dictionary<string, string>();
            // If folder creation fails, the error is logged and shown, and the dictionary is left
            // missing the keys after the failure point; later lookups of those keys throw.
            try
            {
                // Second-resolution timestamp, so each view model instance writes into its own
                // folder, e.g. Diagnose\20240102030405 for a start at 03:04:05.
                var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                _path = Path.Combine(_path, timestamp);
                Directory.CreateDirectory(_path);
                _files["OutDevice"] = Path.Combine(_path, "out_actual_device");
                _files["OutBrirelor"] = Path.Combine(_path, "out_brirelor");
                _files["OutSource"] = Path.Combine(_path, "out_source");
                _files["OutSink"] = Path.Combine(_path, "out_sink");
                _files["OutBefore"] = Path.Combine(_path, "out_before_nc");
                _files["OutAfter"] = Path.Combine(_path, "out_after_nc");

                _files["InSource"] = Path.Combine(_path, "in_source");
                _files["InSink"] = Path.Combine(_path, "in_sink");
                _files["InBefore"] = Path.Combine(_path, "in_before_nc");
                _files["InAfter"] = Path.Combine(_path, "in_after_nc"); ;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                LastError = ex.Message;
            }

            _micController = DataModelFactory.BrirelorController(AudioDeviceKind.Microphone);
            _micController.WorkingDeviceChanged += this.MicWorkingDeviceChanged;
            _spkrController = DataModelFactory.BrirelorController(AudioDeviceKind.Speaker);
            _spkrController.WorkingDeviceChanged += this.SpkrWorkingDeviceChanged;

            _streamProcessor = null;
            // Only selected microphone devices get through; speaker messages and unselected
            // devices are ignored before RestartRecording is reached.
            DataModelFactory.MessageHub.Register<DiagnoseViewModel, MicDevicePropertyChangedMessage>(this, (r, e) =>
            {
                if(e.AudioDevice.Kind == AudioDeviceKind.Speaker)
                    return;

                if (!e.Selected)
                    return;

                this.OnSelectedMicDevicePropertyChanged(e.AudioDevice);
            });

            DataModelFactory.MessageHub.Register<DiagnoseViewModel, SelectedMicDeviceChangedMessage>(this, (r, e) =>
            {
                this.OnSelectedMicDeviceChanged(e.AudioDevice);
            });
        }

        private void MicWorkingDeviceChanged(object sender, IAudioDevice e)
        {
            _logger.LogInfo("MicWorkingDeviceChanged:" + e.DisplayName);
            // Restarts only while a device recorder exists and is recording, and only when the
            // working device name differs from _lastOutDevice.
            if (_deviceRecorderOut != null && _deviceRecorderOut.RecordingInProgress && _lastOutDevice != _micController.WorkingDevice.RawDisplayName)
            {
                _logger.LogInfo(_lastOutDevice + " => " + _micController.WorkingDevice.RawDisplayName);
                // Bump the counter before composing the name, so the first file ends in 0 and the
                // one after the first switch ends in 1.
                _deviceRecorderOutCount += 1;
                _deviceRecorderOut.StopRecording();
                _deviceRecorderOut.RecordingStopped -= OnRecordingStoppedOutDevice;
                _deviceRecorderOut = null;

                var dev = _micController.WorkingDevice;
                // This handler has no try/catch, so a missing "OutDevice" key or a throwing device
                // property propagates to whoever raised WorkingDeviceChanged.
                Start(ref _deviceRecorderOut, dev.RawDisplayName, (int)dev.DefaultWaveFormat.nSamplesPerSec, dev.DefaultWaveFormat.wBitsPerSample, dev.DefaultWaveFormat.nChannels, this.ComposeFileName(_files["OutDevice"], _deviceRecorderOutCount));
            }
        }

        private void SpkrWorkingDeviceChanged(object sender, IAudioDevice e)
        {
            _logger.LogInfo("SpkrWorkingDeviceChanged");
        }


        private void TimerTickHandler(object sender, EventArgs e)
        {
            // TotalSeconds is truncated by the cast, so 2.9 elapsed seconds shows as 2.
            DurationIn = (int)_stopWatchIn.Elapsed.TotalSeconds;
            DurationOut = (int)_stopWatchOut.Elapsed.TotalSeconds;

            RaisePropertyChanged("DurationIn");
            RaisePropertyChanged("DurationOut");
        }

        private void StartInBound()
        {
            try
            {
                // A second start while running returns early, so the stopwatch and the stream
                // recording are not started twice.
                if (_stopWatchIn.IsRunning)
                    return;
                _stopWatchIn.Start();

                // Every use of _streamProcessor goes through ?., so while it is null these calls
                // do nothing.
                _streamProcessor?.StartRecording(EnStreamDirection.Inbound, _files["InSource"], _files["InBefore"], _files["InAfter"], _files["InSink"]);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(this.StartInBound));
                LastError = ex.Message;
            }
        }

        private void StartOutBound()
        {
            try
            {
                if (_stopWatchOut.IsRunning)
                    return;
                _stopWatchOut.Start();

                // The outbound device file carries the switch counter; the file for AlveLiaDevice
                // below has no counter and always ends in out_brirelor.wav.
                var dev = _micController.WorkingDevice;
                Start(ref _deviceRecorderOut, dev.RawDisplayName, (int)dev.DefaultWaveFormat.nSamplesPerSec, dev.DefaultWaveFormat.wBitsPerSample, dev.DefaultWaveFormat.nChannels, this.ComposeFileName(_files["OutDevice"], _deviceRecorderOutCount));

                var brirelorDev = _micController.AlveLiaDevice;
                Start(ref _brirelorRecorderOut, brirelorDev.RawDisplayName, (int)brirelorDev.DefaultWaveFormat.nSamplesPerSec, brirelorDev.DefaultWaveFormat.wBitsPerSample, brirelorDev.DefaultWaveFormat.nChannels, _files["OutBrirelor"] + ".wav");

                _streamProcessor?.StartRecording(EnStreamDirection.Outbound, _files["OutSource"], _files["OutBefore"], _files["OutAfter"], _files["OutSink"]);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(this.StartOutBound));
                LastError = ex.Message;
            }
        }

        private void Start(ref IDeviceRecorder deviceRecorder, string rawDisplayName, int nSamplesPerSec, int wBitsPerSample, int nChannels, string file)
        {
        }

        /// <summary>
        /// Appends the counter and the extension, e.g. "out_actual_device" with n = 2 gives
        /// "out_actual_device2.wav".
        /// </summary>
        private string ComposeFileName(string path, int n)
        {
            return path + n.ToString() + ".wav";
        }

        private void OnRecordingStoppedOutDevice(object sender, IRecordingStoppedEventArgs e)
        {
            _logger.LogInfo($"OnRecordingStoppedOutDevice: {e.Exception}");
        }

        private void OnRecordingStoppedOutBrirelor(object sender, IRecordingStoppedEventArgs e)
        {
            _logger.LogInfo($"OnRecordingStoppedOutBrirelor: {e.Exception}");
        }

        private void Stop()
        {
            try
            {
                // Stops both directions together, whichever was started.
                _stopWatchOut.Stop();
                _stopWatchIn.Stop();

                // Recorders are paused and kept in their fields here; only Close calls
                // StopRecording and clears them.
                _deviceRecorderOut?.PauseRecording();
                _brirelorRecorderOut?.PauseRecording();

                _streamProcessor?.StopRecording(EnStreamDirection.Outbound);
                _streamProcessor?.StopRecording(EnStreamDirection.Inbound);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(this.Stop));
                LastError = ex.Message;
            }
        }

        private void OnSelectedMicDeviceChanged(IAudioDeviceModel audioDevice)
        {
            _logger.LogInfo("OnSelectedMicDeviceChanged:" + audioDevice.DisplayName);
            this.RestartRecording(audioDevice);
        }

        private void OnSelectedMicDevicePropertyChanged(IAudioDeviceModel audioDevice)
        {
            _logger.LogInfo("OnSelectedMicDevicePropertyChanged:" + audioDevice.DisplayName);
            this.RestartRecording(audioDevice);
        }

        private void RestartRecording(IAudioDeviceModel audioDevice)
        {
            // Same rule as MicWorkingDeviceChanged, but the new device comes from the message
            // instead of the controller's WorkingDevice.
            if (_deviceRecorderOut != null && _deviceRecorderOut.RecordingInProgress && _lastOutDevice != audioDevice.RawDisplayName)
            {
                _logger.LogInfo(_lastOutDevice + " => " + audioDevice.RawDisplayName);
                _deviceRecorderOutCount += 1;
                _deviceRecorderOut.StopRecording();
                _deviceRecorderOut.RecordingStopped -= this.OnRecordingStoppedOutDevice;
                _deviceRecorderOut = null;

                Start(ref _deviceRecorderOut, audioDevice.RawDisplayName, (int)audioDevice.DefaultWaveFormat.nSamplesPerSec, audioDevice.DefaultWaveFormat.wBitsPerSample, audioDevice.DefaultWaveFormat.nChannels, this.ComposeFileName(_files["OutDevice"], _deviceRecorderOutCount));
            }
        }

        public ICommand StopRecordingCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings that read the
                // property again get the same instance.
                return _stopRecordingCommand
                    ?? (_stopRecordingCommand = new RelayCommand(param =>
                    {
                        _logger.LogInfo("StopRecording");
                        this.Stop();
                    }));
            }
        }

        public ICommand StartOutBoundRecordingCommand
        {
            get
            {
                return _startOutBoundRecordingCommand
                    ?? (_startOutBoundRecordingCommand = new RelayCommand(param =>
                    {
                        _logger.LogInfo("StartOutBoundRecording");
                        this.StartOutBound();
                    }));
            }
        }

        public ICommand StartInBoundRecordingCommand
        {
            get
            {
                return _startInBoundRecordingCommand
                    ?? (_startInBoundRecordingCommand = new RelayCommand(param =>
                    {
                        _logger.LogInfo("StartInBoundRecording");
                        this.StartInBound();
                    }));
            }
        }

        /// <summary>
        /// Unregisters both message types and detaches the controller handlers, so the hub and the
        /// controllers stop calling into this instance.
        /// </summary>
        public void Close()
        {
            _logger.LogInfo("Closed");
            DataModelFactory.MessageHub.UnRegister<MicDevicePropertyChangedMessage>(this);
            DataModelFactory.MessageHub.UnRegister<SelectedMicDeviceChangedMessage>(this);

            _micController.WorkingDeviceChanged -= this.MicWorkingDeviceChanged;
            _spkrController.WorkingDeviceChanged -= this.SpkrWorkingDeviceChanged;

            _timer.Stop();
            // Each recorder is stopped, detached from its RecordingStopped handler and set to
            // null, so a second Close skips both blocks.
            if (_deviceRecorderOut != null)
            {
                _deviceRecorderOut.StopRecording();
                _deviceRecorderOut.RecordingStopped -= OnRecordingStoppedOutDevice;
                _deviceRecorderOut = null;
            }

            if(_brirelorRecorderOut != null)
            {
                _brirelorRecorderOut.StopRecording();
                _brirelorRecorderOut.RecordingStopped -= OnRecordingStoppedOutBrirelor;
                _brirelorRecorderOut = null;
            }
        }

    }
}
