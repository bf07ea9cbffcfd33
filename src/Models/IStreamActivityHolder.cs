/*
 * Raises StreamActivityChanged with the new stream state between matching register and unregister
 * calls.
 */
using System;

namespace Brirelor.Models
{
	public interface IStreamActivityHolder
	{
		event EventHandler<StreamActivityState> StreamActivityChanged;

		void RegisterActivityNotifications();

		void UnRegisterActivityNotifications();
	}
}
