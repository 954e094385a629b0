/*
 * Holds one channel's label (its number as text) and meter level; UpdateLevel converts a raw value
 * with Cruncher's GainUncruncher, but a raw 0 gives -100, the level's starting value.
 */
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Features
{
    public class MeterStripViewModel
    {
        public MeterStripViewModel(string devicePath, int channel)
        {
            ChannelName = channel.ToString();
            Level = new ViewProperty<double>(-100.0);
        }

        public string ChannelName { get; private set; }
        public ViewProperty<double> Level { get; private set; }

        public void UpdateLevel(int value)
        {
            var level = Cruncher.GetInstance().GainUncruncher(value);
            Level.UpdateValue = (value == 0 ? -100.0 : level);
        }
    }
}
