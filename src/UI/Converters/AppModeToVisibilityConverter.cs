/*
 * Binding converter that shows an element only for the "minutes" and "trial" app modes. It is
 * one-way, because ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    public class AppModeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The match is on the value's exact, case-sensitive string. A null value throws here,
            // and any other mode yields "Collapsed", which the binding turns into a Visibility
            // value.
            switch (value.ToString())
            {
                case "minutes":
                case "trial":
                    return "Visible";
                default:
                    return "Collapsed";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
