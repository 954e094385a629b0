/*
 * Describes a band-pass DSP element by its device path and filter type, and creates a fresh
 * FilterVariable for its filter settings when it is constructed.
 */
using brataVia.Development;

namespace brataVia.Device.DspElements
{
    public class BandPass : Common
    {
        public BandPass(string devicePath, FilterParameter filterType)
        {
            DevicePath = devicePath;
            FilterType = filterType;
            Initialize();
        }

        public string DevicePath { get; private set; }
        public FilterParameter FilterType { get; private set; }
        public FilterVariable Filter { get; private set; }

        private void Initialize()
        {
            Filter = new FilterVariable();
        }
    }
}
