/*
 * Converts a bound list of strings into a visibility value: a null or empty list collapses the
 * element, and any other list shows it. Converting back is unsupported and throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Brirelor.UI.Views.Windows
{
    public class ArrayToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> arr = (List<string>)value;
            return arr == null || arr.Count == 0 ? Visibility.Collapsed: Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
