/*
 * Runs the Test NC check as two commands. Record takes the working microphone, writes to one fixed
 * WAV path and stops itself through a one-shot timer. Play reads that file back through NAudio.
 * The recorder, the timer and the player call back on their own threads, so every callback posts
 * its work to the captured context, and the busy flags, level and last error all change there.
 * IsRecording and IsPlaying gate both commands, and whether the file exists after a stop decides
 * whether Play is enabled.
 */
namespace Brirelor.TestBrirelor.ViewModels
{
    using AlveLia;
    using Brirelor.AppHelper;
    using Brirelor.Common.Abstractions;
    using Brirelor.Models;
    using Brirelor.UI.ViewModels;
    using NAudio;
    using NAudio.Wave;
    using Shared.Helpers;
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Input;

    /// <summary>
    /// Test NC: records a few seconds from the working microphone (showing its level) and plays them
    /// back on the default output. A failure is kept in <see cref="LastError"/>.
    /// </summary>
    public class TestBrirelorViewModel : BindableBase
    {
        private const int RecordingSeconds = 5;
        /// <summary>
        /// Every recording targets this same path, so each new one replaces the last, and Play
        /// always reads from here.
        /// </summary>
        private const string FileName = "TestNC.wav";

        private readonly ILogger _logger;
        /// <summary>
        /// The UI thread's context: the recorder and the player report on threads of their own.
        /// </summary>
        private readonly SynchronizationContext _context;
        private readonly string _filePath;

        private Timer _stopTimer;
        private IDeviceRecorder _recorder;
        private WaveOutEvent _player;
        private WaveFileReader _reader;
        /// <summary>
        /// Raises no change event of its own; the Play command sees it only when a requery is
        /// triggered by IsRecording or IsPlaying.
        /// </summary>
        private bool _hasRecording;
        private bool _isRecording;
        private bool _isPlaying;
        private int _level;
        private TestNCErrorArgs _lastError;
        private ICommand _recordCommand;
        private ICommand _playCommand;

        public TestBrirelorViewModel()
        {
            _logger = LogWrapper.GetLogger(nameof(TestBrirelorViewModel));
            // With no current context, the base SynchronizationContext runs posted callbacks on
            // the thread pool instead of a UI thread.
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _filePath = Path.Combine(EnvHelper.TestBrirelorRecordingsFolder, FileName);
        }

        public bool IsRecording
        {
            get => _isRecording;
            // Uses StateChanged rather than plain RaisePropertyChanged because both commands'
            // can-execute reads this flag.
            private set { _isRecording = value; StateChanged(); }
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            private set { _isPlaying = value; StateChanged(); }
        }

        /// <summary>
        /// The microphone's level while recording, 0 to 100.
        /// </summary>
        public int Level
        {
            get => _level;
            private set { _level = value; RaisePropertyChanged(); }
        }

        public TestNCErrorArgs LastError
        {
            get => _lastError;
            private set { _lastError = value; RaisePropertyChanged(); }
        }

        public ICommand RecordCommand => _recordCommand
            ?? (_recordCommand = new RelayCommand(param => StartRecording(), param => !IsRecording && !IsPlaying));

        public ICommand PlayCommand => _playCommand
            ?? (_playCommand = new RelayCommand(param => Play(), param => _hasRecording && !IsRecording && !IsPlaying));

        /// <summary>
        /// Stops the recording and the playback (the window is closing).
        /// </summary>
        public void Cleanup()
        {
            _logger.LogInfo(nameof(Cleanup));
            StopRecording();
            StopPlaying();
        }

        /// <summary>
        /// The louder peak of a block as a percentage of full scale: a block between -0.5 and 0.25
        /// gives 50.
        /// </summary>
        internal static int ToLevel(MaxSampleEventArgs e)
        {
            // The aggregator restarts each block's min and max at 0, so both terms are at least 0
            // and the result lies in 0..100. For example, a clipped block with MaxSample 1.3 is
            // capped at 1 and gives 100.
            return (int)Math.Round(Math.Min(1f, Math.Max(e.MaxSample, -e.MinSample)) * 100);
        }

        private void StartRecording()
        {
            LastError = null;
            var device = DataModelFactory.BrirelorController(AudioDeviceKind.Microphone).WorkingDevice;
            if (device == null)
            {
                ReportError(TestNCErrorType.Disconnected, "No microphone is connected.");
                return;
            }

            try
            {
                _logger.LogInfo($"Recording {device.RawDisplayName}");
                Directory.CreateDirectory(EnvHelper.TestBrirelorRecordingsFolder);
                _recorder = new DeviceRecorderNAudio(true);
                // Both handlers are attached before recording starts so an early level block or
                // error stop is not missed; StopRecording detaches them.
                _recorder.SampleAggregator.MaximumCalculated += OnMaximumCalculated;
                _recorder.RecordingStopped += OnRecordingStopped;
                // Set before starting so the buttons disable at once. If StartRecording throws,
                // _recorder is already set, so the catch's StopRecording clears the flag again.
                IsRecording = true;
                // 16-bit mono: the recorder reads its samples as 16-bit, and the level is taken over
                // a tenth of a second of mono samples.
                _recorder.StartRecording(new RecordingParams
                {
                    Name = device.RawDisplayName,
                    Rate = (int)device.DefaultWaveFormat.nSamplesPerSec,
                    Bits = 16,
                    Channels = 1
                }, _filePath);
                // Due once after RecordingSeconds, with an infinite period. It fires on the thread
                // pool, so it only posts StopRecording to the UI context.
                _stopTimer = new Timer(state => _context.Post(s => StopRecording(), null), null,
                    TimeSpan.FromSeconds(RecordingSeconds), Timeout.InfiniteTimeSpan);
            }
            catch (Exception ex)
            {
                // If the recorder's constructor threw, _recorder is still null, so this only
                // disposes the timer, and IsRecording was never set.
                StopRecording();
                // No recording to play: the recorder may already have written the file's header.
                File.Delete(_filePath);
                // StopRecording set this from File.Exists before the delete above, so it is
                // cleared again here to keep Play disabled.
                _hasRecording = false;
                // An MmException is checked first: only AlreadyAllocated maps to MicInUse, while
                // any other MmResult falls through to Unknown.
                ReportError(ex is MmException mm && mm.Result == MmResult.AlreadyAllocated ? TestNCErrorType.MicInUse
                    : ex is ArgumentException ? TestNCErrorType.Disconnected : TestNCErrorType.Unknown, ex.Message);
            }
        }

        private void StopRecording()
        {
            // Disposing the timer first ends the countdown on a manual stop or Cleanup. A stop the
            // timer has already posted then finds _recorder null and returns.
            _stopTimer?.Dispose();
            _stopTimer = null;
            if (_recorder == null)
            {
                return;
            }

            _recorder.StopRecording();
            _recorder.SampleAggregator.MaximumCalculated -= OnMaximumCalculated;
            _recorder.RecordingStopped -= OnRecordingStopped;
            _recorder = null;
            // Set before IsRecording changes, so the requery raised by that setter already sees
            // whether Play may run.
            _hasRecording = File.Exists(_filePath);
            Level = 0;
            IsRecording = false;
        }

        private void OnMaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            // Runs on the recorder's thread; only the level update is posted to the UI context.
            _context.Post(s => Level = ToLevel(e), null);
        }

        /// <summary>
        /// Only a stop with an error comes here on its own (the device went away, or the file could
        /// not be written).
        /// </summary>
        private void OnRecordingStopped(object sender, IRecordingStoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                _context.Post(s =>
                {
                    // If the timer or Cleanup stopped the recorder first, this returns early and
                    // only the error is reported.
                    StopRecording();
                    ReportError(TestNCErrorType.Disconnected, e.Exception.Message);
                }, null);
            }
        }

        private void Play()
        {
            LastError = null;
            try
            {
                // The reader is opened first, so a file that cannot be read as WAV fails before
                // any output device is taken.
                _reader = new WaveFileReader(_filePath);
                _player = new WaveOutEvent();
                _player.PlaybackStopped += OnPlaybackStopped;
                _player.Init(_reader);
                _player.Play();
                IsPlaying = true;
            }
            catch (Exception ex)
            {
                // Disposes whichever of the player and reader were created before the failure;
                // _hasRecording stays as it was.
                StopPlaying();
                ReportError(TestNCErrorType.FailedToPlay, ex.Message);
            }
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Raised at the end of the file as well as on an error. Either way the player and
            // reader are released on the UI context, and the same recording can be played again.
            _context.Post(s =>
            {
                StopPlaying();
                if (e.Exception != null)
                {
                    ReportError(TestNCErrorType.FailedToPlay, e.Exception.Message);
                }
            }, null);
        }

        private void StopPlaying()
        {
            if (_player != null)
            {
                // Detached before Dispose so no stop event from this player reaches
                // OnPlaybackStopped after it is released.
                _player.PlaybackStopped -= OnPlaybackStopped;
                _player.Dispose();
                _player = null;
            }

            _reader?.Dispose();
            _reader = null;
            IsPlaying = false;
        }

        private void ReportError(TestNCErrorType type, string message)
        {
            _logger.LogWarning($"Test NC failed: {type}, {message}");
            LastError = new TestNCErrorArgs(type, message);
        }

        private void StateChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
