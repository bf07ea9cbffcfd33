/*
 * Declares what a model selector exposes: its strategy, recovery timing, last performance,
 * candidate models and category. GetModelsForBestNC lists the models for a given source band.
 */
namespace Brirelor.Core.Internals
{
	using System.Collections.Generic;

	public interface ISDKModelSelector
	{
		ModelSelStrategy ModelStrategy { get; }
		int RecoverySeconds { get; }
		uint LastPerformance { get; }
		List<SDKModel> SDKModels { get; }
		int MaxRecoverySeconds { get; }
		int Category { get; }

		List<SDKModel> GetModelsForBestNC(SDKStateMachine.SourceBand sourceBand);
	}

	/// <summary>
	/// Numbering starts at 1, so 0 is not a defined strategy.
	/// </summary>
	public enum ModelSelStrategy
	{
		BestNC = 1,
		BestVoiceQuality = 2,
		LowPower = 3,
		Personalized = 4
	}
}
