using Brirelor.Common;
using Brirelor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    public class StreamStatesToEchoVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Hides the echo area only when both lists are empty; one non-empty list keeps it visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check for each value in the array, if any of the values are Unset value, stop the operation by returning the [DependencyProperty.UnsetValue] value.
            if (values.Any(e => e == DependencyProperty.UnsetValue))
                return DependencyProperty.UnsetValue;

            // A null list makes the comparison false, so the element stays visible.
            if (((List<IAppInfo>)values[0])?.Count() == 0
                && ((List<IAppInfo>)values[1])?.Count() == 0)
                return Visibility.Collapsed;

            return Visibility.Visible;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
