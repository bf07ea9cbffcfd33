/*
 * Carries an exception with a stopped recording.
 */
using System;

namespace Brirelor.TestBrirelor
{
	public interface IRecordingStoppedEventArgs
	{
		Exception Exception { get; }
	}
}
