/*
 * Page view model holding only a MenuItemsVisibility left at its default values.
 */
using Brirelor.Models;

namespace Brirelor.UI.ViewModels
{
    public class FetchinDataPageViewModel : BindableBase, IPageViewModel
    {
        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility();

        public FetchinDataPageViewModel()
        {
        }
    }
}
