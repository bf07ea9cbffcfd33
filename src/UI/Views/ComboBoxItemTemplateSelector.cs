/*
 * Uses SelectedTemplate for the closed combo box's selection area and DropDownTemplate for items
 * inside the drop-down list.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brirelor.UI.Views
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTemplate { get; set; }
        public DataTemplate DropDownTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Inside the list, each container is or has a ComboBoxItem ancestor; the selection box
            // has none, so the lookup returns null.
            return container.GetVisualParent<ComboBoxItem>() == null ? SelectedTemplate : DropDownTemplate;
        }
    }
}
