/*
 * Links the web view's page and the host: the host injects its script, sends close, noise
 * cancellation and call start and end events into the page, and receives the page's requests as
 * events. Mic and speaker each have their own noise cancellation, call start and call end methods.
 */
using Brirelor.AppHelper;
using Brirelor.Models;
using System;
using System.Threading.Tasks;

namespace Brirelor.WebView
{
	public interface IWebViewMessageHandler
	{
		/// <summary>
		/// Returns a Task, so callers can await the script injection before sending events.
		/// </summary>
		Task InjectScript();

		/// <summary>
		/// Each Respond method returns a bool that tells the caller whether the event was handled.
		/// </summary>
		bool RespondToCloseEvent();

		bool RespondToMicNCStateChangedEvent(bool state);

		bool RespondToSpeakerNCStateChangedEvent(bool state);

		bool RespondToMicCallStartEvent(string displayName, bool isFirstCall);

		bool RespondToSpeakerCallStartEvent(string displayName, bool isFirstCall);

		bool RespondToMicCallEndEvent(string displayName);

		bool RespondToSpeakerCallEndEvent(string displayName);

		event EventHandler MouseEntered;

		event EventHandler MouseLeft;

		event EventHandler HideWindowRequested;
		
		event EventHandler CloseWindowRequested;
		
		/// <summary>
		/// Carries an int with the ready state.
		/// </summary>
		event EventHandler<int> ReadyStateCompleted;

		/// <summary>
		/// Carries the AudioDeviceKind whose active call information is requested.
		/// </summary>
		event EventHandler<AudioDeviceKind> ActiveCallsInfoRequested;

        event EventHandler OpenTestNCRequested;

		event EventHandler ShowWidgetRequested;

		event EventHandler OpenPreferencesRequested;

		event EventHandler OpenBrirelorAppRequested;
	}
}
