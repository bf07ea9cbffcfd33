/*
 * Builds a renewal message for a subscription range by turning a count of seconds into a "today",
 * "tomorrow" or dated phrase and putting it into one of two message templates. The discount value
 * chooses the template: any value above zero picks the discount message, otherwise the base
 * message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Brirelor.UI.Converters
{
    public class RangeEndDateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Until every binding has produced a value, the converter returns UnsetValue so the
            // target keeps its fallback instead of showing a partial message.
            if (values.Any(e => e == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            uint endRangeDate = (uint)values[0];
            uint discount = (uint)values[1];

            string discountMessage = (string)values[2];
            string baseMessage = (string)values[3];

            string renewDateStr = "";

            // The seconds are counted from now, with ten more added. For example, 3600 seconds
            // read at 23:30 gives 00:30:10 on the next day, which is not before tomorrow's
            // midnight, so the phrase is "tomorrow".
            DateTime date = DateTime.Now.AddSeconds(endRangeDate + 10);
            if (date < DateTime.Today.AddDays(1))
            {
                renewDateStr = "today";
            }
            else if (date < DateTime.Today.AddDays(2))
            {
                renewDateStr = "tomorrow";
            }
            else
            {
                // Month names and the time's form (12 or 24 hours) follow the current culture.
                renewDateStr = "on " + date.ToString("dd MMM") + " " + date.ToString("t");
            }

            if (discount > 0)
            {
                // Every "{{renew_date}}" placeholder is replaced, and a null template gives an
                // empty string.
                return discountMessage?.Replace("{{renew_date}}", renewDateStr) ?? "";
            }

            return baseMessage?.Replace("{{renew_date}}", renewDateStr) ?? "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }
    }
}
