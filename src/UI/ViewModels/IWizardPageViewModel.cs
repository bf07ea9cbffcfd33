/*
 * Contract for a wizard page that signals when a phase finishes, answers window-close requests and
 * can abort its current phase.
 */
namespace Brirelor.UI.ViewModels
{
	using System;

	using Brirelor.UI.ViewModels.PNC;

	public interface IWizardPageViewModel
	{
		event EventHandler<PhaseFinishedEventArg> PhaseFinished;

		bool OnWindowCloseRequest();
		void AbortPhase();
	}
}
