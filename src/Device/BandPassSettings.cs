/*
 * Holds one filter band's parameters as public fields set by the constructor, with audio-rate
 * defaults derived from a shared scale factor.
 */
namespace brataVia.Device
{
    public class BandPassSettings
    {
        public bool Bypass;

        public double Frequency;

        public double Gain;
        public int LowPass;

        public int Slope;

        public static float ScaleFactor = 1;

        /// <summary>
        /// Computed per instance when it is created, so changing ScaleFactor only affects instances
        /// made afterwards; a ScaleFactor of 2 gives 96000, and SampleRate follows the same rule.
        /// </summary>
        public float BlockSize = 48000 * ScaleFactor;

        public float ClipHoldTime = 1;

        public double QFactor = 0.707;

        public float RampTimeConstant = 0.075f;

        public float SampleRate = 48000 * ScaleFactor;

        public BandPassSettings(double frequemcy, double gain, bool isHighPass, int order, bool bypass = false, int filterType = 2, bool invert = false, int maxOrder = 2)
        {
            Frequency = frequemcy;
            Gain = gain;
            // Stored inverted: isHighPass true gives 0 and false gives 1.
            LowPass = isHighPass ? 0 : 1;
            Slope = order;
            Bypass = bypass;
            FilterType = filterType;
            Invert = invert;
            MaxOrder = maxOrder;
        }

        public int FilterType { get; private set; }

        public bool Invert { get; private set; }

        public int MaxOrder { get; private set; }
    }
}
