/*
 * Formats a double for display using a composite format string passed as the converter parameter.
 * It parses edited text back into a double by keeping only digits, minus signs and the current
 * culture's decimal-separator characters.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace brataVia.Design.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class FormattedDoubleToStringConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string;
            if (string.IsNullOrEmpty(format))
            {
                format = "{0}";
            }
            // The cast throws unless the bound value is a boxed double, and NaN is shown as 0.
            var result = (double)value;
            if (double.IsNaN(result))
            {
                result = 0;
            }
            return string.Format(format, result);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, with a '.' separator, "12.5 ms" reduces to "12.5". Group separators and
            // letters are dropped.
            var chars = value.ToString().Where(c => (char.IsDigit(c) || c == '-') || NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Contains(c));
            var stringValue = new string(chars.ToArray());

            if (string.IsNullOrEmpty(stringValue))
            {
                return 0d;
            }
            double convertedValue;
            if (!double.TryParse(stringValue, out convertedValue))
            {
                // If the stripped text still fails to parse (for example "1-2"), the original text
                // is returned unchanged.
                return value;
            }
            return convertedValue;
        }
    }
}
