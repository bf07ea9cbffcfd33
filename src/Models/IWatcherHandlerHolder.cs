/*
 * Connects and disconnects audio device sessions and raises matching events for each.
 */
using System;

namespace Brirelor.Models
{
	public interface IWatcherHandlerHolder
	{
		event EventHandler<IAudioDeviceSession> SessionDisconnected;
		event EventHandler<IAudioDeviceSession> SessionConnected;

		void DisconnectSession(IAudioDeviceSession s);
		void ConnectSession(IAudioDeviceSession s);
	}
}
