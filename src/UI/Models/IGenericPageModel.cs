/*
 * Holds a page's text and button text, each with the action to run.
 */
using System;

namespace Brirelor.UI.Models
{
	public interface IGenericPageModel
	{
		string PageText { get; set; }

		Action DefaultAction { get; set; }

		string ButtonText { get; set; }

		Action ButtonAction { get; set; }
	}
}
