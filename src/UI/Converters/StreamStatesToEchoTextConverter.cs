/*
 * Multi-binding converter that produces the localized echo status text from two IAppInfo lists.
 * Text is "EchoIsOn" when any executable name appears in both lists, and "EchoIsOff" otherwise.
 * Text is "EchoIsOff" also when either list is empty, because the loops then never compare
 * anything. Both values must be List<IAppInfo>. ConvertBack throws, so the binding is one-way.
 */
using Brirelor.Common;
using Brirelor.Models;
using Brirelor.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    public class StreamStatesToEchoTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check for each value in the array, if any of the values are Unset value, stop the operation by returning the [DependencyProperty.UnsetValue] value.
            if (values.Any(e => e == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            foreach (var srcItem in (List<IAppInfo>)values[0])
            {
                foreach (var dstItem in (List<IAppInfo>)values[1])
                {
                    // Matching uses ordinal, case-sensitive string equality, so "App.exe" and
                    // "app.exe" count as different.
                    if (srcItem.ExeName == dstItem.ExeName)
                        return TranslationSourceViewModel.Instance["EchoIsOn"];
                }
            }

            return TranslationSourceViewModel.Instance["EchoIsOff"];



        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
