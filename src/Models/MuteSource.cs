/*
 * Records where a mute change came from.
 */
namespace Brirelor.Models
{
	public enum MuteSource
	{
		Unknown,
		Initial,
		Window,
		Widget,
		System
	}
}
