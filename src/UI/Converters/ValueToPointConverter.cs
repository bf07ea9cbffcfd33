/*
 * WPF binding converters that turn view-model values into display values. They map a percentage to
 * a point on a circle, an app list to its distinct display names, an executable path to its icon
 * image, an enum value to a radio-button style boolean, and several booleans to a Visibility by
 * AND or OR. Only EnumToBooleanConverter converts back; the others throw from ConvertBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;

namespace Brirelor.UI.Converters
{
    class ValueToPointConverter : IValueConverter
    {
        public double Radius
        {
            get; set;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is a percentage of a full turn, measured clockwise from the top of a
            // square of side 2 × Radius whose centre is at (Radius, Radius). With Radius 50, 0
            // gives (50, 0), 25 gives (100, 50) and 50 gives (50, 100). The value must be a boxed
            // double, because a boxed int fails the cast.
            var deg = (double)value / 100 * 360;
            var alpha = deg * System.Math.PI / 180;
            var x = System.Math.Sin(alpha) * Radius + Radius;
            var y = -System.Math.Cos(alpha) * Radius + Radius;
            return new System.Windows.Point(x, y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class UsingAppsToListConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // UnsetValue is passed through so that the binding falls back as it would without a
            // converter.
            if (value == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }
            // Duplicate display names collapse to their first occurrence and keep the list order;
            // the result is a new List<string>.
            return (value as System.Collections.Generic.IList<Brirelor.Models.IAppInfo>)
                .Select(o => o.DisplayName)
                .Distinct()
                .ToList();
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ExePathToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var path = value as string;
            // Any failure, including a null or missing path, is logged and returns null, so the
            // bound image stays empty.
            try
            {
                using (var icon = ExtractAssociatedIcon(path))
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch (Exception e)
            {
                LogWrapper.GetLogger(nameof(ExePathToIconConverter)).LogError(
                    "Exception thrown in ExePathToIconConverter.Convert function: {0} ", e);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cannot convert back.");
        }

        public static System.Drawing.Icon ExtractAssociatedIcon(string exePath)
        {
            int index = 0;
            if (exePath == null)
            {
                throw new ArgumentException("Exe path is null");
            }

            System.Uri uri;
            try
            {
                // An absolute path parses directly as a file URI. A relative path throws
                // UriFormatException and is resolved against the current directory before a second
                // try.
                uri = new System.Uri(exePath);
            }
            catch (System.UriFormatException)
            {
                exePath = System.IO.Path.GetFullPath(exePath);
                uri = new System.Uri(exePath);
            }

            // Non-file URIs, such as http addresses, skip extraction and return null.
            if (uri.IsFile)
            {
                if (!System.IO.File.Exists(exePath))
                {
                    throw new System.IO.FileNotFoundException(exePath);
                }

                // The path goes in a StringBuilder of capacity 260 and the index by ref, because
                // the native call takes both as writable arguments.
                var iconPath = new System.Text.StringBuilder(260);
                iconPath.Append(exePath);

                var handle = Shared.Interops.SafeNativeMethods.Shell32.ExtractAssociatedIcon(
                    new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero),
                    iconPath,
                    ref index);
                // A zero handle means no icon was found, and the result is null. The icon
                // returned is a copy that owns its handle, so the extracted one is destroyed here.
                if (handle != IntPtr.Zero)
                {
                    var icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(handle).Clone();
                    Shared.Interops.SafeNativeMethods.User32.DestroyIcon(handle);
                    return icon;
                }
            }
            return null;
        }
    }

    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter names one enum member, and Convert returns true only when the bound
            // value is that member: value Mode.Fast with parameter "Fast" gives true. A missing
            // parameter or an undefined value gives UnsetValue, and a name that is not in the enum
            // makes Enum.Parse throw.
            var enumValue = parameter as string;
            if (enumValue == null) return DependencyProperty.UnsetValue;
            if (!System.Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;
            return System.Enum.Parse(value.GetType(), enumValue).Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumValue = parameter as string;
            // Only a true value, such as a checked radio button, writes the named member back.
            // False returns UnsetValue, so the source keeps its value.
            if (enumValue == null || value.Equals(false))
            {
                return DependencyProperty.UnsetValue;
            }

            return System.Enum.Parse(targetType, enumValue);
        }
    }

    public class BooleanAndToVisibilityConverter : IMultiValueConverter
    {
        public System.Windows.Visibility HiddenVisibility { get; set; }
        public bool IsInverted { get; set; }

        public BooleanAndToVisibilityConverter()
        {
            HiddenVisibility = System.Windows.Visibility.Collapsed;
            IsInverted = false;
        }

        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Items that are not IConvertible, such as null, are skipped, and the rest go through
            // Convert.ToBoolean, so a string must read True or False. With no convertible items,
            // All gives true and the result is Visible before inversion. [true, "False"] gives
            // HiddenVisibility, or Visible when IsInverted is set.
            bool result = values.OfType<IConvertible>().All(System.Convert.ToBoolean);
            if (IsInverted)
            {
                result = !result;
            }
            return result ? System.Windows.Visibility.Visible : HiddenVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BooleanOrToVisibilityConverter : IMultiValueConverter
    {
        public System.Windows.Visibility HiddenVisibility { get; set; }
        public bool IsInverted { get; set; }

        public BooleanOrToVisibilityConverter()
        {
            HiddenVisibility = System.Windows.Visibility.Collapsed;
            IsInverted = false;
        }

        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Uses the same conversion as the AND converter, but Any needs only one true item, so
            // an empty or fully skipped list gives HiddenVisibility before inversion.
            bool result = values.OfType<IConvertible>().Any(System.Convert.ToBoolean);
            if (IsInverted)
            {
                result = !result;
            }
            return result ? System.Windows.Visibility.Visible : HiddenVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
