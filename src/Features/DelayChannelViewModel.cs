/*
 * Presents one delay channel's gain and delay and keeps them in step with the device. Edits run
 * through CrunchGain or CrunchDelay into integer writes keyed by "delay_gain_N" and "delay_N".
 * Device values for those keys reach the uncrunch handlers registered in ActionMap. Initialize
 * must run before CreateDevice, since those handlers write into Gain and Delay.
 */
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Features
{
	public class DelayChannelViewModel : DspChannelBase
	{
		public DelayChannelViewModel(int channelNumber)
		{
			ChannelNumber = channelNumber;
			MaxDelay = 50;
			Initialize();
			CreateDevice();
		}

		public int ChannelNumber { get; private set; }

		public virtual string GainID { get; private set; }

		public virtual string DelayID { get; private set; }

		public virtual int MaxDelay { get; private set; }

		public virtual ViewProperty<double> Gain { get; private set; }

		public virtual ViewProperty<double> Delay { get; private set; }

		private void Initialize()
		{
			Gain = new ViewProperty<double>(CrunchGain);
			Delay = new ViewProperty<double>(CrunchDelay);
		}

		private void CreateDevice()
		{
			string gainID = GainID = string.Format("delay_gain_{0}", ChannelNumber);
			string delayID = DelayID = string.Format("delay_{0}", ChannelNumber);

			ActionMap.TryAdd(delayID, UncrunchDelay);
			ActionMap.TryAdd(gainID, UncrunchGain);

			string[] names = { gainID, delayID };
			Cruncher cruncher = Cruncher.GetInstance();
			ExecuteReadRequest(cruncher, "Delay 50ms", names);
		}

		private void CrunchGain()
		{
			int cGain = Cruncher.GetInstance().GainCruncher(Gain.Value);
			WriteDspCommand(GainID, cGain, "rw");
		}

		private void CrunchDelay()
		{
			// Uses 48 device units per millisecond, truncated: 10.5 ms becomes 504, and 50 ms
			// becomes 2400.
			int cDelay = (int)(Delay.Value * 48);
			WriteDspCommand(DelayID, cDelay, "rw");
		}

		private void UncrunchGain(int value)
		{
			Gain.UpdateValue = Cruncher.GetInstance().GainUncruncher(value);
		}

		private void UncrunchDelay(int value)
		{
			// Inverse of CrunchDelay, so 2400 reads back as 50 ms.
			Delay.UpdateValue = value / (double)48;
		}

		public override void StatusRead()
		{
		}
	}
}
