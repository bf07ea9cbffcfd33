using System;

namespace Brirelor.UI.ViewModels.PNC
{
	/// <summary>
	/// Raised by a wizard page when its phase ends.
	/// </summary>
	public class PhaseFinishedEventArg : EventArgs
	{
	}
}
