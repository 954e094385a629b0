/*
 * Serializes the amplifier and DSP configuration into one text preset image built from
 * 256-character pages. SendDspPreset drives the process. DumpAmpSettings first renders the public
 * routing fields, plus mute, level and RS-485 data taken from DeviceState. The queued
 * MessageListener commands are then packed as 64-bit words, and a header page describing the sizes
 * is placed in front. The public arrays are shared state of the single instance from GetInstance,
 * so callers set them before sending.
 */
using System.Collections.Concurrent;
using System.Linq;
using Caliburn.Micro;
using brataVia.Features.Main;

namespace brataVia.Device.DspElements
{
    public class DspProcessor : Common
    {
        private const int AttnPresetMode = 1;
        private const int NumAmps = 8;
        private const int NumSubCh = 8;
        private const int NumTransmitters = 4;
        /// <summary>
        /// The preset image is padded to multiples of this many characters.
        /// </summary>
        private const int PresetPageSizeBytes = 256;
        private const int PresetPartialTxPageSize = 5;

        private const bool M1Active = true;
        private const bool M2Active = true;
        private const bool M3Active = true;
        private const bool M4Active = true;

        private static DspProcessor _instance;

        /// <summary>
        /// Slots 0–165 hold one line per setting, laid out by DumpAmpSettings; the remaining slots
        /// stay null.
        /// </summary>
        private readonly string[] mAmpPresetSettings = new string[200];
        private readonly ConcurrentDictionary<int, string> mReadonlyMap = new ConcurrentDictionary<int, string>();

        public int ConductorPriorityValue;
        public int ModeRateControlValue;

        /// <summary>
        /// DumpAmpSettings writes a value of 1 as 2 and writes any other value unchanged.
        /// </summary>
        public int Rs485Bridge;

        // For Preset
        public string Rs485Address = "96";
        public int Rs485Master = 1;
        public int[] RxBundleValue = new int[8];
        public int[] RxPriorityValue = new int[8];

        public int[,] RxSubMapValue = new int[8, 8];

        // For Cobra
        public int[] TxBundleValue = new int[4];

        public int[] TxMaxUnicastValue = new int[4];

        public int[] TxPriorityValue = new int[4];
        public int[] TxSubCountValue = new int[4];
        public int[] TxSubFormatValue = new int[8];

        /// <summary>
        /// Indexed [transmitter, subchannel].
        /// </summary>
        public int[,] TxSubMapValue = new int[4, 8];

        public int[] TxUnicastValue = new int[4];
        /// <summary>
        /// Replaced in SendDspPreset by an array sized to the current command count.
        /// </summary>
        private long[] mDspDump = new long[500];
        private int mDspDumpSize;

        /// <summary>
        /// Lazily creates the single shared instance; the lock stops two threads from each building
        /// one.
        /// </summary>
        public static DspProcessor GetInstance()
        {
            lock (typeof(DspProcessor))
            {
                return _instance ?? (_instance = new DspProcessor());
            }
        }

        /// <summary>
        /// Returns the stored name, or a "not found" message instead of null when the map has no
        /// entry for offset.
        /// </summary>
        public string GetOffsetName(int offset)
        {
            string offsetName;
            if (!mReadonlyMap.TryGetValue(offset, out offsetName))
            {
                offsetName = string.Format("Offset {0} was not found", offset);
            }
            return offsetName;
        }

        /// <summary>
        /// Appends the settings block and a trailer page to pStr and returns the number of setting
        /// lines, 166. Existing content in pStr is kept, so the page padding below counts it too.
        /// </summary>
        public int DumpAmpSettings(ref string pStr)
        {
            int i, j;
            var infoList = new[]
                               {
                                   "0", "1", "2", "3", "2", "3"
                               };

            // Slots 0–19 hold five lines per transmitter; for example, transmitter 2 uses slots
            // 10–14.
            for (i = 0; i < NumTransmitters; i++)
            {
                mAmpPresetSettings[i * 5 + 0] = "txBundle " + i + " " + TxBundleValue[i];
                mAmpPresetSettings[i * 5 + 1] = "txPriority " + i + " " + TxPriorityValue[i];
                mAmpPresetSettings[i * 5 + 2] = "txUnicastMode " + i + " " + TxUnicastValue[i];
                mAmpPresetSettings[i * 5 + 3] = "txMaxUnicast " + i + " " + TxMaxUnicastValue[i];
                mAmpPresetSettings[i * 5 + 4] = "txSubCount " + i + " " + TxSubCountValue[i];
            }

            mAmpPresetSettings[20] = "modeRateControl " + ModeRateControlValue;

            // Slots 21–52, then slots 53–84, hold one line per transmitter and subchannel, placed
            // at i + 4*j past each base.
            for (j = 0; j < NumSubCh; j++)
            {
                for (i = 0; i < NumTransmitters; i++)
                {
                    mAmpPresetSettings[i + j * (NumTransmitters) + 21] = "txSubFormat " + i + " " + j + " " + TxSubFormatValue[i];
                }
            }

            for (j = 0; j < NumSubCh; j++)
            {
                for (i = 0; i < NumTransmitters; i++)
                {
                    mAmpPresetSettings[i + j * (NumTransmitters) + 21 + NumSubCh * NumTransmitters] = "txSubMap " + i + " " + j + " " + TxSubMapValue[i, j];
                }
            }

            // Slots 85–100 alternate bundle and priority for each receive channel. Slots 101–164
            // hold the 8×8 receive map, and slot 165 holds the conductor priority.
            for (i = 0; i < NumSubCh; i++)
            {
                mAmpPresetSettings[i * 2 + 85] = "rxBundle " + i + " " + RxBundleValue[i];
                mAmpPresetSettings[i * 2 + 85 + 1] = "rxPriority " + i + " " + RxPriorityValue[i];
            }

            for (j = 0; j < NumSubCh; j++)
            {
                for (i = 0; i < NumSubCh; i++)
                {
                    mAmpPresetSettings[i + j * (NumSubCh) + 101] = "rxSubMap " + i + " " + j + " " + RxSubMapValue[i, j];
                }
            }

            mAmpPresetSettings[165] = "conductorPriority " + ConductorPriorityValue;

            // Each line becomes its text, a tab, then '0's up to 32 characters. A line already 32
            // or longer gets no padding, so the block is 5312 characters only while every line
            // fits.
            for (i = 0; i < 166; i++)
            {
                var tStr = mAmpPresetSettings[i] + "\t";
                var tSize = 32 - tStr.Length;

                for (var n = 0; n < tSize; n++)
                {
                    tStr += "0";
                }

                pStr += tStr;
            }

            int tIPresetSize = pStr.Length;
            // Pads to the next multiple of 256. With an empty pStr and 166 fitting lines, 5312 %
            // 256 = 192, so 64 zeros give 5376 (21 pages). A length already on a page boundary
            // gets a full 256 more.
            int tPadding = PresetPageSizeBytes - (tIPresetSize % PresetPageSizeBytes);

            for (i = 0; i < tPadding; i++)
            {
                pStr += "0";
            }

            string tRtnStr = "";

            string mStr = "";
            UpdateAttenuationLevel(AttnPresetMode, ref mStr);
            mStr += '\t';

            tRtnStr += mStr;

            int mNum = 0;

            mNum++;
            mNum++;
            mNum++;
            mNum++;

            // Takes the first two characters of the level string followed by "1". GetLevelValue
            // must return at least one character, because the appended tab alone makes only one.
            string mUartStr = mStr.Substring(0, 2) + 1;
            bool[] mChannelMutes = DeviceState.GetInstance().OutputMutes;

            // Four passes cover output mutes 0–7 in pairs. The second mute maps to 2<<1 = 4, so
            // statusByte is 0, 1, 4 or 5. That picks "0", "1", "2" or "3" from infoList, meaning
            // none, first, second or both muted.
            for (i = 0; i < mNum; i++)
            {
                int statusByte = BoolToStateByte(mChannelMutes[i * 2], 1, 0) | (BoolToStateByte(mChannelMutes[i * 2 + 1], 2, 0) << 1);

                mUartStr = mUartStr + infoList[statusByte];
            }

            mUartStr += '\t';

            tRtnStr += mUartStr;

            // Emits the bridge value, a tab, the address, a tab, then the master value.
            var tRs485Bridge = Rs485Bridge;
            tRs485Bridge = tRs485Bridge == 1 ? tRs485Bridge + 1 : tRs485Bridge;
            var mBridgeStr = tRs485Bridge + "" + '\t';
            var mAddressStr = Rs485Address + '\t';

            mBridgeStr += mAddressStr;
            tRs485Bridge = Rs485Master;
            mBridgeStr += tRs485Bridge;
            tRtnStr += mBridgeStr;

            tIPresetSize = tRtnStr.Length;

            // Fills the trailer to one 256-character page; a trailer that is already longer is
            // left as is.
            for (i = 0; i < PresetPageSizeBytes - tIPresetSize; i++)
            {
                tRtnStr += "0";
            }

            pStr += tRtnStr;

            return 166;
        }

        private static byte BoolToStateByte(bool state, byte trueByte, byte falseByte)
        {
            return (state) ? trueByte : falseByte;
        }

        /// <summary>
        /// Overwrites command with the current level string from DeviceState; neither its earlier
        /// contents nor mode change the result.
        /// </summary>
        public void UpdateAttenuationLevel(int mode, ref string command)
        {
            var dStat = DeviceState.GetInstance();

            command = dStat.GetLevelValue();
        }

        /// <summary>
        /// Integer division rounded up; for example, 320 characters over 256 gives 2 pages.
        /// </summary>
        private static int RoundUp(int size, int modulo)
        {
            var mN = size / modulo;
            if ((size % modulo) > 0)
            {
                mN++;
            }

            return mN;
        }

        /// <summary>
        /// Builds the full preset image in this order: a 256-character header page, the command
        /// pages, one page of 0x08 fill characters, then the DumpAmpSettings output.
        /// </summary>
        public string SendDspPreset(int presetNumber, PresetSendType outputType)
        {
            var tOutputStr = string.Empty;
            var mOutputStr = string.Empty;
            var callabexHeader = string.Empty;

            var tUin = DumpAmpSettings(ref tOutputStr);
            // Count is read separately from the array snapshot, so it must not exceed the array's
            // length.
            var list = MessageListener.GetInstance().GetItems().ToArray();
            var dspCommandCount = MessageListener.GetInstance().Count;
            mDspDump = new long[dspCommandCount];

            for (var i = 0; i < dspCommandCount; i++)
            {
                if (mDspDump[i] == 0)
                {
                    mDspDump[i] = (1 << 5);
                }

                var item = list[i];
                var hmi = GetHmiAddress(item.Key, "RW");
                // Each item's key is turned into its HMI address, which ByteSwapCombine joins with
                // the item's value into one 64-bit word.
                mDspDump[i] = ByteSwapCombine(hmi, item.Value);

                // The word is written as two 32-bit halves, high half first.
                var low = unchecked(mDspDump[i] & 0xffffffff);
                var high = (long)((ulong)mDspDump[i] >> 32);

                mOutputStr = mOutputStr + Ltoa((int)high) + Ltoa((int)low);
            }

            // Sixteen characters are budgeted per command. For example, 20 commands make 320,
            // RoundUp gives 2 pages, and 192 zeros fill the block to 512.
            var tNum = dspCommandCount * 16;
            var mNump = RoundUp(tNum, PresetPageSizeBytes);
            if ((tNum % PresetPageSizeBytes) != 0)
            {
                for (var i = 0; i < (mNump * PresetPageSizeBytes) - tNum; i++)
                {
                    mOutputStr += "0";
                }
            }

            var mStrAlgo = string.Empty;
            var mAlgoLength = mStrAlgo.Length;

            // mStrAlgo starts empty, so this adds a full page of 256 '\x08' characters and mSize
            // becomes 256.
            var mPadding = PresetPageSizeBytes - (mAlgoLength % PresetPageSizeBytes);
            for (var i = 0; i < mPadding; i++)
            {
                mStrAlgo += '\x08';
            }

            var mSize = mStrAlgo.Length;

            // The header holds the command count, the algorithm block size, the setting-line
            // count, the "preset" tag and "002", then the size again, with widths 4, 4, 4 and 5
            // passed to Hextoa. It is then padded with '0' to 256 characters.
            var tStat = Hextoa(dspCommandCount.ToString(), 4) +
                             Hextoa(mSize.ToString(), 4) +
                             Hextoa(tUin.ToString(), 4) + "preset" + "002" +
                             Hextoa(mSize.ToString(), 5);

            var fillByte = tStat.Length;

            for (var i = 0; i < (PresetPageSizeBytes - fillByte); i++)
            {
                tStat += "0";
            }

            callabexHeader += tStat;
            callabexHeader += mOutputStr;
            callabexHeader += mStrAlgo;
            callabexHeader += tOutputStr;

            return callabexHeader;
        }
    }
}
