/*
 * Ties one channel's gain to a DSP location. Edits to Gain are converted with Cruncher and written
 * at Offset, and UpdateGain converts device values back for display.
 */
using System.Windows;
using System.Windows.Controls;
using brataVia.Design.UserControls;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Infrastructure;
using brataVia.Model;

namespace brataVia.Features
{
    public class GainStripViewModel : DspChannelBase
    {
        public GainStripViewModel(string channelName, int offset)
        {
            Offset = offset;
            ChannelName = channelName;
            Initialize();
        }

        public int Offset { get; private set; }
        public string ChannelName { get; private set; }
        public virtual ViewProperty<double> Gain { get; private set; }

        private void Initialize()
        {
            Gain = new ViewProperty<double>(Update);
        }

        /// <summary>
        /// Handed to Gain as its callback at creation. GainCruncher turns the displayed gain into
        /// the device's number before it is written with the 'rw' mode.
        /// </summary>
        public void Update()
        {
            var value = Cruncher.GetInstance().GainCruncher(Gain.Value);
            WriteDspCommand(Offset, value,"rw");
        }

        public void UpdateGain(int value)
        {
            var uncrunch = Cruncher.GetInstance().GainUncruncher(value);
            Gain.UpdateValue = uncrunch;
        }

        /// <summary>
        /// Empty because this strip has no status to poll.
        /// </summary>
        public override void StatusRead()
        {
        }
    }
}
