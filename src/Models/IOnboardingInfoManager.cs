/*
 * Holds onboarding content once it arrives; handlers are attached and detached around its use, and
 * InfoReceived signals arrival.
 */
using System;

namespace Brirelor.Models
{
	public interface IOnboardingInfoManager
	{
		string Content { get; }

		/// <summary>
		/// Lets callers check whether content has already arrived before waiting for InfoReceived.
		/// </summary>
		bool IsInfoReceived { get; }

		void AttachHandlers();

		void DeAttachHandlers();

		event EventHandler InfoReceived;
	}
}
