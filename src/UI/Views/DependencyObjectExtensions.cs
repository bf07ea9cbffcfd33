/*
 * Walks up the visual tree from an object, starting with the object itself, to the first element
 * of type T.
 */
using System.Windows;
using System.Windows.Media;

namespace Brirelor.UI.Views
{
    public static class DependencyObjectExtensions
    {
        public static T GetVisualParent<T>(this DependencyObject child) where T : Visual
        {
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }
            // The result is null when the walk reaches the root without finding a T.
            return child as T;
        }
    }
}
