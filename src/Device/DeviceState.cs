/*
 * Process-wide singleton that holds output levels and mutes for eight channels, four modules of
 * two channels each, and turns them into hex strings. The setters place a module channel at index
 * module*2 + channel - 1, so channel must be 1 or 2. GetLevelValue and GetMuteValue read that
 * state back in the fixed layouts shown below.
 */
using brataVia.Infrastructure;

namespace brataVia.Device
{
    public class DeviceState : ParseBase
    {
        private static DeviceState _instance;
        private readonly int[] mLevels = new int[8];
        public bool[] OutputMutes = new bool[8];

        private DeviceState()
        {
            ShouldEnableMutes=new ViewProperty<bool>{ UpdateValue = true };
        }

        public bool GlobalStandBy { get; set; }
        public ViewProperty<bool> ShouldEnableMutes { get; private set; }

        public static DeviceState GetInstance()
        {
            // Locking on the type object ensures only one instance is created even when several
            // threads ask at once.
            lock (typeof (DeviceState))
            {
                return _instance ?? (_instance = new DeviceState());
            }
        }

        public void SetLevel(Model.Module module, int channel, double level)
        {
            var index = ((int) module*2) + (channel - 1);
            // Stored already converted and nibble-swapped: 0 dB gives 207 (0xCF), which is stored
            // as 0xFC.
            mLevels[index] = SwapIntegerBytes(DecibleToLevel(level));
        }

        public string GetLevelValue()
        {
            // The result is 0F followed by two hex digits per channel, 18 characters in all.
            var level = "0F";
            for (var i = 0; i < 8; i++)
            {
                level += string.Format("{0:X2}", mLevels[i]);
            }
            return level;
        }

        public void SetOutputMute(Model.Module module, int channel, bool state)
        {
            var index = ((int) module*2) + (channel - 1);
            OutputMutes[index] = state;
        }

        public string GetMuteValue()
        {
            var flags = new byte[8];
            flags[0] = 0x00;
            flags[1] = 0x0F;
            // Standby true writes 0x00 and false writes 0x01.
            flags[2] = BoolToStateByte(GlobalStandBy, 0x00, 0x01); // 2 is standby state

            int i;
            for (i = 0; i < 4; i++)
            {
                flags[3 + i] = 0x00;
                // Bit 0 is a module's first channel and bit 1 its second, so each digit runs from
                // 0 to 3.
                flags[3 + i] |= BoolToStateByte(OutputMutes[2*i], 0x01, 0); // 3,4,5,6 first channel outputs
                flags[3 + i] |= BoolToStateByte(OutputMutes[(1 + 2*i)], 0x02, 0); // 3,4,5,6 second channel
            }

            var flag = string.Empty;
            // Only the first seven flags are printed, each as one hex digit: with standby off and
            // only the second channel of module index 0 muted, this gives 0F12000.
            for (i = 0; i < 7; i++)
            {
                flag += string.Format("{0:X1}", flags[i]);
            }
            return flag;
        }
    }
}
