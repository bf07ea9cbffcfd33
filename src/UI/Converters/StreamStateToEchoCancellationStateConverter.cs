/*
 * Works out the echo cancellation state shown in the UI from two lists of applications, matching
 * them by executable name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using Brirelor.Models;

namespace Brirelor.UI.Converters
{
    public class StreamStateToEchoCancellationStateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Any(e => e == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            // A null list makes its comparison false, so NoUsage needs both lists to be non-null
            // and empty.
            if (((List<IAppInfo>)values[0])?.Count() == 0
                && ((List<IAppInfo>)values[1])?.Count() == 0)
            {
                return Models.UIEchoCancellationState.NoUsage;
            }

            // Any executable name present in both lists gives Enabled. If one list is empty and
            // the other is not, no pair matches, so the result is Disabled.
            foreach (var deviceApp in (List<IAppInfo>)values[0])
            {
                foreach (var app in (List<IAppInfo>)values[1])
                {
                    if (deviceApp.ExeName == app.ExeName)
                    {
                        return Models.UIEchoCancellationState.Enabled;
                    }
                }
            }

            return Models.UIEchoCancellationState.Disabled;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
