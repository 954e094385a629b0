/*
 * Turns a double into one-decimal text for display and parses text back into a double, giving 0
 * for NaN or empty input and handing back the unchanged value when parsing fails.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace brataVia.Design.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleToStringConverter : ConverterExtension
    {
        #region IValueConverter Members

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires a boxed double; any other value type or null throws here.
            var number = (double)value;
            if (double.IsNaN(number))
                return System.Convert.ToString(0);
            // Formats with the thread's current culture, for example 3.14159 becomes "3.1".
            return number.ToString("F1");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value.ToString()))
                return 0.0;

            var s = value.ToString();
            double d;

            if (double.TryParse(s, out d))
            {
                return d;
            }

            // Returning the original text lets the binding report a conversion failure.
            return value;
        }

        #endregion
    }
}
