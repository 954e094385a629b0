using System;

namespace brataVia.Design.Converters
{
	public class Utilities
	{
		/// <summary>
		/// Return the equalizer frequency for the slider position, mapping a position of 0 to 20
		/// and a position of 19980 to 20000 on a logarithmic scale
		/// </summary>
		/// <param name="thePosition">The slider position</param>
		/// <returns>The frequency rounded to a whole number</returns>
		public static double FrequencySliderToFrequency(double thePosition)
		{
			double min = Math.Log10(20);
			double max = Math.Log10(20000);

			double delta = max - min;
			double range = delta / 19980;

			// Position 9990 gives 10^(1.30103 + 1.5) ≈ 632.46, returned as 632; positions outside
			// 0..19980 are not clamped.
			double freq = Math.Pow(10, min + thePosition * range);
			return Math.Round(freq);
		}


	}
}
