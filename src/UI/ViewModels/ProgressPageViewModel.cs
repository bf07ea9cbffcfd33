/*
 * Page view model whose only state is its own menu-item visibility object, created with the
 * instance.
 */
namespace Brirelor.UI.ViewModels
{

    using System.Windows;
    using Brirelor.AppHelper;
    using Brirelor.Models;

    internal class ProgressPageViewModel : BindableBase, IPageViewModel
    {
        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility();
    }
}
