/*
 * Formats a size given in megabytes as display text.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace Melratra
{
    [ValueConversion(typeof(double), typeof(string))]
    public class NumberToStringConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives "0", but an exact zero gives an empty string, so the two show
            // differently.
            if (value == null)
                return "0";

            var number = (double)value;
            if (number == 0.0)
                return "";

            // Any positive value below 1, and any negative value, shows as "<1 MB".
            if (number < 1.0)
                return "<1 MB";

            // Math.Round rounds halves to even: 2.5 becomes "2 MB" and 3.5 becomes "4 MB".
            return Math.Round(number) + " MB";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
