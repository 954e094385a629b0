/*
 * Converts between a slider position and a frequency string: Convert passes the slider value
 * through Utilities.FrequencySliderToFrequency and shows one decimal, and ConvertBack inverts this
 * on a log10 scale from 20 to 20000 over 19980 slider steps.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace brataVia.Design.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class LinearDoubleToStringConverter : ConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue = (double)value;
            double dOutput = Utilities.FrequencySliderToFrequency(dValue);
            return dOutput.ToString("F1");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty text and the literal "NaN" both give slider position 0.0. Text that does not
            // parse is handed back unchanged.
            if (String.IsNullOrEmpty(value.ToString()))
            {
                return 0.0;
            }
            string strValue = value.ToString();
            if (strValue.Equals("NaN"))
            {
                return 0.0;
            }
            double dValue;
            if (!double.TryParse(strValue, out dValue))
            {
                return value;
            }
            double dMin = Math.Log10(20.0);
            double dMax = Math.Log10(20000.0);
            double dDelta = dMax - dMin;
            // The span log10(20000) - log10(20) is 3, so each slider step is 3/19980 of a decade.
            // For 200 this gives (2.301 - 1.301) / (3/19980) = 6660, plus 0.05 = 6660.05.
            double dRange = dDelta / 19980.0;
            double dInput = Math.Log10(dValue);
            double dZeroBasedInput = dInput - dMin;
            double dConvertedInput = dZeroBasedInput / dRange;
            double shiftedInput = dConvertedInput + .05;
            // Frequencies below 20 give a negative position. Zero or negative input gives negative
            // infinity or NaN from Math.Log10, and none of these passes this test, so all end as
            // 0.
            if(shiftedInput >= 0)
            {
                return shiftedInput;
            }
            shiftedInput = 0;
            return shiftedInput; 
        }
    }
}
