/*
 * Outcomes of a recording, and the lifecycle stages of a process.
 */
namespace Brirelor.UI.ViewModels
{
	public enum PNCRecordingStatus
	{
		Success = 0,
		Failed = 1
	}

	public enum ProcessState
	{
		NotStarted = 0,
		InProgress = 1,
		Finished = 2,
		Failed = 3
	}
}
