/*
 * Records device audio into a file and reports samples while recording. Start is given recording
 * parameters and a file path, pause and resume work on that recording, and stop ends it and is
 * followed by RecordingStopped.
 */
using AlveLia;
using System;

namespace Brirelor.TestBrirelor
{
	public interface IDeviceRecorder
	{
		void StartRecording(RecordingParams recordingParams, string filePath);
		void StopRecording();

		void PauseRecording();

		void ResumeRecording();

		/// <summary>
		/// Exposes the aggregator that samples pass through.
		/// </summary>
		SampleAggregator SampleAggregator { get; }

		bool RecordingInProgress { get; }

		event EventHandler<IRecordingStoppedEventArgs> RecordingStopped;
		/// <summary>
		/// Uses EnergyInfoChangedHandler, so each sample is reported with its level as a float.
		/// </summary>
		event EnergyInfoChangedHandler OnSampleAvailable;
	}
}
