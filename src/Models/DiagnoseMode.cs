/*
 * Selects which parts a diagnosis covers, as combinable bit flags.
 */
using System;

namespace Brirelor.Models
{
	[Flags]
	public enum DiagnoseMode
	{
		None = 0,
		Mic = 1,
		Speaker = 2,
		/// <summary>
		/// All is a bit of its own (4), so Mic | Speaker is 3 and is not equal to All.
		/// </summary>
		All = 4
	}
}
