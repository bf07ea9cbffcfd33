/*
 * These are bit flags, so icons combine; for example, FullBand | HDNotSupported gives 5.
 */
namespace Brirelor.Models
{
	using System;

	[Flags]
	public enum SelectedIcon
	{
		None = 0,
		FullBand = 1,
		EcoMode = 2,
		HDNotSupported = 4
	}
}
