/*
 * Multi-binding converter for an echo tooltip. It takes two IAppInfo lists and is visible only
 * when at least one list has items and no executable name appears in both. For example, ["a.exe"]
 * and ["b.exe"] gives Visible, while ["a.exe"] and ["a.exe"] gives Collapsed. ConvertBack throws.
 */
using Brirelor.Common;
using Brirelor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    public class StreamStateToEchoTooltipVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check for each value in the array, if any of the values are Unset value, stop the operation by returning the [DependencyProperty.UnsetValue] value.
            if (values.Any(e => e == DependencyProperty.UnsetValue))
                return DependencyProperty.UnsetValue;

            // Both bound values must be List<IAppInfo>, or the cast throws. Two empty lists
            // collapse the tooltip.
            if (((List<IAppInfo>)values[0])?.Count() == 0
                && ((List<IAppInfo>)values[1])?.Count() == 0)
                return Visibility.Collapsed;

            // This pairwise scan costs the product of the list sizes. A single ExeName match,
            // compared with ordinal, case-sensitive ==, is enough to hide the tooltip.
            foreach (var srcItem in (List<IAppInfo>)values[0])
            {
                foreach (var dstItem in (List<IAppInfo>)values[1])
                {
                    if (srcItem.ExeName == dstItem.ExeName)
                        return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
