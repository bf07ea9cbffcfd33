using System;
using System.Windows;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    /// <summary>
    /// Non-bool input, null included, converts as false. TrueValue defaults to Visible, because
    /// that is the zero value of Visibility.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The <see cref="Visibility"/> used for the false boolean
        /// </summary>
        public Visibility FalseValue { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// The <see cref="Visibility"/> used for the true boolean
        /// </summary>
        public Visibility TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool state = false;

            if (value is bool)
            {
                state = (bool)value;
            }

            return state ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only TrueValue maps back to true. Any other Visibility, or a non-Visibility value,
            // gives false.
            return (value as Visibility?) == TrueValue;
        }
    }
}
