/*
 * Converts a bool into a LED state: true lights Green and false gives Off. BootStrapper attaches
 * it to every LedControl State binding made by convention.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using brataVia.Model;

namespace brataVia.Design.Converters
{
    [ValueConversion(typeof(bool), typeof(TriStateEnum))]
    public class BoolToLedOffConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? TriStateEnum.Green : TriStateEnum.Off;
        }
    }
}
