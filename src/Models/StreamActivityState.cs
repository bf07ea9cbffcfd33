/*
 * Describes stream activity as bit flags.
 */
using System;

namespace Brirelor.Models
{
	[Flags]
	public enum StreamActivityState
	{
		/// <summary>
		/// There is no member with value 0, so default(StreamActivityState) matches no named state.
		/// </summary>
		StreamClosed = 0x01,
		StreamOpened = 0x02,
		StreamStarted = 0x4,
		StreamStoped = 0x8
	}
}
