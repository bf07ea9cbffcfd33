/*
 * Sets up the web view environment, shows notifications through it and shuts it down.
 */
using Brirelor.Models.Notification;
using Newtonsoft.Json;
using System;
using System.Threading;

namespace Brirelor.UI
{
	public interface IWebViewEnvironment
	{
		/// <summary>
		/// InitAsync returns void, so callers cannot await it; they learn that it finished from
		/// InitCompleted or by checking IsReady.
		/// </summary>
		bool IsReady { get; }

		event EventHandler InitCompleted;

		void InitAsync();

		/// <summary>
		/// Takes the notification type, details and a JSON data string, and a CancellationToken
		/// that lets the caller stop the attempt.
		/// </summary>
		void TryShowNotification(NotificationType type, NotificationDetails notificationDetails, string brirelorDataJson, CancellationToken token);

		void ShutDown();
	}
}
