/*
 * Turns a trial's remaining seconds into "today", "tomorrow" or a short month-and-day string, with
 * the date counted from the current time.
 */
using System;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    public class TrialExpireDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime expireDate = DateTime.Now.AddSeconds((uint)value);
            if (expireDate < DateTime.Today.AddDays(1))
            {
                return "today";
            }

            if (expireDate < DateTime.Today.AddDays(2))
            {
                return "tomorrow";
            }

            // With the "MMM d" format, the month abbreviation follows the current culture.
            return DateTime.Now.AddSeconds((uint)value).ToString("MMM d");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
