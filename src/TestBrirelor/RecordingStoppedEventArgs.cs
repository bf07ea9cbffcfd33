/*
 * Carries the optional exception of a stopped recording, both as NAudio StoppedEventArgs and
 * through IRecordingStoppedEventArgs.
 */
using NAudio.Wave;
using System;

namespace Brirelor.TestBrirelor
{
    class RecordingStoppedEventArgs : StoppedEventArgs, IRecordingStoppedEventArgs
    {
        public RecordingStoppedEventArgs(Exception exception = null) : base(exception)
        {
        }

        Exception IRecordingStoppedEventArgs.Exception => base.Exception;
    }
}
