/*
 * Records audio from a wave-in device into a WAV file through NAudio, and can also feed each
 * sample to a SampleAggregator. StartRecording finds the device by name, opens the WaveInEvent and
 * the WaveFileWriter, and wires the callbacks. Each captured buffer then goes through
 * OnDataAvailable into WriteToFile, and sample by sample into the OnSampleAvailable event and the
 * aggregator. StopRecording undoes that setup, and _recordingInProgress guards both the start/stop
 * pairing and the file writes. Write failures and device errors close the file and raise
 * RecordingStopped with the exception.
 */
using NAudio.Wave;
using System;
using DryIoc;
using AlveLia;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Services;
using Brirelor.Models;

namespace Brirelor.TestBrirelor
{
    public class DeviceRecorderNAudio : IDeviceRecorder
    {
        public event EventHandler<IRecordingStoppedEventArgs> RecordingStopped;

        /// <summary>
        /// Passing true creates the aggregator and turns on one-time logging of the handler
        /// registration and of the first buffer. With false, SampleAggregator stays null.
        /// </summary>
        public DeviceRecorderNAudio(bool initializeSampleAggregator = false)
        {
            if (initializeSampleAggregator)
            {
                _sampleAggregator = new SampleAggregator();
                _detailedLoggingEnabled = true;
            }
        }
 

        public SampleAggregator SampleAggregator => _sampleAggregator;

        public bool RecordingInProgress => _recordingInProgress;

        public event EnergyInfoChangedHandler OnSampleAvailable;

        public void StopRecording()
        {
            // Clearing the flag first makes WriteToFile ignore any buffer that arrives while the
            // device is stopping, before the writer is disposed below.
            if (!_recordingInProgress) return;
            _recordingInProgress = false;

            ServiceContainer.Instance.Resolve<IAssertHelper>()
                .Assert(_deviceRecorder != null, "StopRecording called when _deviceRecorder is null.");

            logger.LogInfo("StopRecording. deviceId: {0}", _deviceRecorder?.DeviceNumber);
            _deviceRecorder?.StopRecording();
            DisposeFile();

            // Removes the handler added in StartRecording, so repeated start and stop cycles never
            // add a sample to the aggregator twice.
            OnSampleAvailable -= Recorder_OnSampleAvailable;
            _deviceRecorder?.Dispose();
            _deviceRecorder = null;

            RecordingStopped?.Invoke(this, new RecordingStoppedEventArgs());
        }

        public void StartRecording(RecordingParams recordingParams, string filePath)
        {
            ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(!_recordingInProgress, "StartRecording called more than once.");
            if (recordingParams == null)
            {
                throw new ArgumentNullException(nameof(recordingParams));
            }

            if (recordingParams.Name == null)
            {
                throw new ArgumentNullException("recordingParams.Name");
            }

            _recordingInProgress = true;

            try
            {
                // A name that begins with "Default", such as "Default - Microphone", selects
                // DefaultDevice (-1). Any other name is matched against the installed devices and
                // yields NoDevice (-2) when none matches.
                var deviceNumber = recordingParams.Name.StartsWith("Default")
                    ? DefaultDevice
                    : GetWaveInDeviceNumber(recordingParams.Name);
                logger.LogInfo("StartRecording. deviceId: {0}.", deviceNumber);

                if (deviceNumber == NoDevice)
                {
                    throw new ArgumentException("The device with the name " + recordingParams.Name + " not found.");
                }

                _deviceRecorder = new WaveInEvent { DeviceNumber = deviceNumber };
                _deviceRecorder.WaveFormat = new WaveFormat(
                    recordingParams.Rate,
                    recordingParams.Bits,
                    recordingParams.Channels);

                if (_sampleAggregator != null)
                {
                    // NotificationCount is set to a tenth of the sample rate, so 44100 Hz gives
                    // 4410 and 8000 Hz gives 800.
                    _sampleAggregator.NotificationCount = _deviceRecorder.WaveFormat.SampleRate / 10;
                }

                _deviceRecorder.DataAvailable += OnDataAvailable;
                if (_detailedLoggingEnabled)
                {
                    logger.LogInfo("OnDataAvailable registered.");
                }

                _deviceRecorder.RecordingStopped += OnRecordingStopped;
                OnSampleAvailable += Recorder_OnSampleAvailable;

                _deviceRecordingFileWriter = new WaveFileWriter(filePath, _deviceRecorder.WaveFormat);
                _deviceRecorder.StartRecording();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error on StartRecording");
                // A failed start leaves nothing open and no recording in progress, so a later
                // StopRecording has nothing to do and a new start is allowed.
                _recordingInProgress = false;
                DisposeFile();
                OnSampleAvailable -= Recorder_OnSampleAvailable;
                _deviceRecorder?.Dispose();
                _deviceRecorder = null;
                throw;
            }
        }

        /// <summary>
        /// Pausing only stops capture on the same WaveInEvent. The file stays open and
        /// _recordingInProgress stays true, so ResumeRecording keeps appending to the same file.
        /// </summary>
        public void PauseRecording()
        {
            logger.LogInfo("PauseRecording");
            _deviceRecorder?.StopRecording();
        }

        public void ResumeRecording()
        {
            logger.LogInfo("ResumeRecording");
            _deviceRecorder?.StartRecording();
        }

        /// <summary>
        /// Runs for every captured buffer: the bytes go to the file first, then each sample is
        /// raised as a float. Exceptions are caught and reported through SentryHelper, so they
        /// never escape into NAudio's capture callback.
        /// </summary>
        void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                if (_detailedLoggingEnabled)
                {
                    _detailedLoggingEnabled = false;
                    logger.LogInfo("OnDataAvailable invoked.");
                }

                byte[] buffer = e.Buffer;
                int bytesRecorded = e.BytesRecorded;

                WriteToFile(buffer, bytesRecorded);

                // Start analyzing if notification subscribed.
                if (OnSampleAvailable == null) { return; }
                // While a recording runs, OnSampleAvailable holds Recorder_OnSampleAvailable, so
                // this loop runs even with no outside subscriber. Each byte pair is read as a
                // little-endian signed 16-bit sample and divided by 32768: bytes 0x00 0x80 give
                // -32768 and -1.0, and bytes 0xFF 0x7F give 32767 and about 0.99997.
                for (int index = 0; index < e.BytesRecorded; index += 2)
                {
                    short sample = (short)((buffer[index + 1] << 8) |
                                            buffer[index + 0]);
                    var sample32 = sample / 32768f;

                    OnSampleAvailable?.Invoke(this, sample32);
                }
            }
            catch (Exception ex)
            {
                SentryHelper.SendInternalWarning(ex, "CallbackName: OnDataAvailable()", logger);
            }
        }

        /// <summary>
        /// Hands each scaled sample to the aggregator when one was created; without an aggregator
        /// the sample is dropped.
        /// </summary>
        void Recorder_OnSampleAvailable(object sender, float level)
        {
            try
            {
                _sampleAggregator?.Add(level);
            }
            catch (Exception ex)
            {
                SentryHelper.SendInternalWarning(ex, "CallbackName: OnSampleAvailable()", logger);
            }
        }

        /// <summary>
        /// Each buffer is flushed right after it is written, so the file on disk holds all the
        /// audio captured so far.
        /// </summary>
        void WriteToFile(byte[] buffer, int bytesRecorded)
        {
            if (!_recordingInProgress) { return; }

            try
            {
                _deviceRecordingFileWriter?.Write(buffer, 0, bytesRecorded);
                _deviceRecordingFileWriter?.Flush();
            }
            catch (Exception ex)
            {
                // After a write failure the file is closed, so later buffers are not written, and
                // the stop is reported with its error; StopRecording still stops the device.
                DisposeFile();
                logger.LogError($"Error on {nameof(OnDataAvailable)} {ex}");
                RecordingStopped?.Invoke(this, new RecordingStoppedEventArgs(ex));
            }
        }

        /// <summary>
        /// Handles NAudio's stop notification, which also arrives after PauseRecording. Only a stop
        /// that carries an exception closes the file and is passed on; a normal stop changes
        /// nothing.
        /// </summary>
        void OnRecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                if (e.Exception != null)
                {
                    DisposeFile();
                    logger.LogError("Stop recording exception: " + e.Exception.Message);
                    RecordingStopped?.Invoke(this, new RecordingStoppedEventArgs(e.Exception));
                }
            }
            catch (Exception ex)
            {
                SentryHelper.SendInternalWarning(ex, "CallbackName: OnRecordingStopped()", logger);
            }
        }

        void DisposeFile()
        {
            _deviceRecordingFileWriter?.Dispose();
            _deviceRecordingFileWriter = null;
        }

        // Returns a device number (zero-based) or, if not found, returns NoDevice.
        int GetWaveInDeviceNumber(string deviceName)
        {
            // Devices are checked in index order and the first match wins, so two devices with
            // matching names resolve to the lower index.
            var count = WaveInEvent.DeviceCount;
            for (var i = 0; i < count; i++)
            {
                WaveInCapabilities capabilities = NaudioHelper.GetInCapabilities(i);
                if (CompareDeviceName(deviceName, capabilities.ProductName))
                {
                    return i;
                }
            }

            return NoDevice;
        }

        /// <summary>
        /// A display name matches when it starts with the product name, or with the product name as
        /// rewritten by DefaultDeviceItem.ChangeDisplayNameFn(true, ...). An empty product name
        /// matches any display name.
        /// </summary>
        bool CompareDeviceName(string displayName, string productName)
        {
            if (displayName.StartsWith(productName))
            {
                return true;
            }

            if (displayName.StartsWith(DefaultDeviceItem.ChangeDisplayNameFn(true, productName)))
            {
                return true;
            }

            return false;
        }

        readonly Common.Abstractions.ILogger logger = LogWrapper.GetLogger(nameof(DeviceRecorderNAudio));

        /// <summary>
        /// NoDevice is -2 so that it cannot collide with DefaultDevice (-1), the wave mapper number
        /// for the default input, or with any real device index from 0 up.
        /// </summary>
        const int NoDevice = -2;
        const int DefaultDevice = -1;

        bool _detailedLoggingEnabled;

        WaveInEvent _deviceRecorder;
        WaveFileWriter _deviceRecordingFileWriter;

        readonly SampleAggregator _sampleAggregator;
        bool _recordingInProgress;
    }
}
