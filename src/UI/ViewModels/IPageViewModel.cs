/*
 * Gives a page view model the visibility of its menu items.
 */
using Brirelor.Models;
using Brirelor.UI.Models;

namespace Brirelor.UI.ViewModels
{
	public interface IPageViewModel
	{
		MenuItemsVisibility MenuItemsVisibility { get; }
	}
}
