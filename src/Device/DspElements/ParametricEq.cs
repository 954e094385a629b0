/*
 * Holds one DSP element of eight parametric bands plus one high-pass and one low-pass filter.
 * User-facing settings live in the EBw, EGain, EFreq and EByp arrays, and coefficient records live
 * in Eq, HighPass and LowPass. The constructor allocates all storage and loads defaults.
 * DumpDspData recomputes coefficients through CrunchAll and turns them into address/value words
 * for a DSP image, while EncodeControls serialises the settings arrays as they stand into one
 * tab-separated text record.
 */
namespace brataVia.Device.DspElements
{
    using System.Linq;
    using Development;

    public class ParametricEq : Common
    {
        #region Constants and Fields

        private const int NumHpfs = 1;
        private const int NumLpfs = 1;
        private const int NumPeqs = 8;
        /// <summary>
        /// Written as the leading digit of every EncodeControls record, ahead of the element
        /// number.
        /// </summary>
        private const int DeviceID = 4;
        private const bool InnerNoSend = false;

        private readonly int mElementNumber;
        public ParametricVariable[] Eq;
        public FilterVariable HighPass;
        public FilterVariable LowPass;
        /// <summary>
        /// Ten entries, one per slot of EGain and EFreq. Indices 0 to 7 seed the parametric bands,
        /// and indices 8 and 9 seed the two filters with 40 and 16000.
        /// </summary>
        private readonly double[] mDefaultFrequencies = new double[] {60, 120, 500, 1000, 2500, 4000, 6000, 10000, 40, 16000};

        #endregion

        #region Constructors and Destructors

        public ParametricEq(int controlIndex)
        {
            mElementNumber = controlIndex;

            // Every array is allocated here, before SetDefaults writes into them. EGain and EFreq
            // hold ten slots, which is NumPeqs + NumLpfs + NumHpfs.
            Eq = new ParametricVariable[NumPeqs];
            HighPass = new FilterVariable();
            LowPass = new FilterVariable();
            EBw = new double[NumPeqs];
            EGain = new double[10];
            EFreq = new double[10];
            EByp = new bool[2];

            SetDefaults();
        }

        #endregion

        #region Public Properties

        public virtual double[] EBw { get; private set; }

        public virtual double[] EGain { get; private set; }

        public virtual double[] EFreq { get; private set; }

        public virtual bool[] EByp { get; private set; }

        #endregion

        #region Public Methods

        private void SetDefaults()
        {
            foreach (var ii in Enumerable.Range(0, NumPeqs))
            {
                // The initialiser sets Value on the B and G objects that the new
                // ParametricVariable already holds, giving each band bandwidth 1 and gain 0.
                Eq[ii] = new ParametricVariable {B = {Value = 1}, G = {Value = 0}};
                EBw[ii] = 1.0;
            }
            // Fills all ten gain and frequency slots, so the filters share these arrays with the
            // bands, at indices 8 and 9.
            foreach (var ii in Enumerable.Range(0, NumPeqs + NumLpfs + NumHpfs))
            {
                EGain[ii] = 0.0;
                EFreq[ii] = mDefaultFrequencies[ii];
            }
            foreach (var ii in Enumerable.Range(0, NumHpfs + NumLpfs))
            {
                EByp[ii] = false;
            }
            // Runs only after every setting is seeded, so the coefficient records reflect the
            // defaults.
            CrunchAll();
        }

        /// <summary>
        /// Writes 2 × 7 filter words and then 8 × 3 band words, 38 in all, starting at loc, and
        /// returns the next free index. With loc 10 the result is 48, and dspDump must have room
        /// for every slot.
        /// </summary>
        public int DumpDspData(ref long[] dspDump, int loc)
        {
            var fv = new[] {HighPass, LowPass};
            // Recomputes coefficients first so the dump matches the current settings.
            CrunchAll();

            int offset;
            // HighPass is written before LowPass, each in the order A1, A2, B1, B2, C1, C2, K.
            // Every word pairs the address from GetHmiAddress with the coefficient value through
            // ByteSwapCombine.
            for(var dv = 0; dv < NumHpfs + NumLpfs; dv++)
            {
                offset = GetHmiAddress(fv[dv].A1.Offset, fv[dv].A1.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].A1.Value);
                offset = GetHmiAddress(fv[dv].A2.Offset, fv[dv].A2.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].A2.Value);
                offset = GetHmiAddress(fv[dv].B1.Offset, fv[dv].B1.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].B1.Value);
                offset = GetHmiAddress(fv[dv].B2.Offset, fv[dv].B2.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].B2.Value);
                offset = GetHmiAddress(fv[dv].C1.Offset, fv[dv].C1.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].C1.Value);
                offset = GetHmiAddress(fv[dv].C2.Offset, fv[dv].C2.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].C2.Value);
                offset = GetHmiAddress(fv[dv].K.Offset, fv[dv].K.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, fv[dv].K.Value);
            }

            for(var peq = 0; peq < NumPeqs; peq++)
            {
                offset = GetHmiAddress(Eq[peq].A.Offset, Eq[peq].A.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, Eq[peq].A.Value);
                offset = GetHmiAddress(Eq[peq].B.Offset, Eq[peq].B.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, Eq[peq].B.Value);
                offset = GetHmiAddress(Eq[peq].G.Offset, Eq[peq].G.Mode);
                dspDump[loc++] = ByteSwapCombine(offset, Eq[peq].G.Value);
            }

            return loc;
        }

        /// <summary>
        /// Builds one record, stores it at dspControls[idx] and returns idx + 1.
        /// </summary>
        public int EncodeControls(ref string[] dspControls, int idx)
        {
            // Adding an int to a string concatenates, so element number 3 yields the prefix "43",
            // not the sum 7.
            var controls = DeviceID + mElementNumber.ToString();

            int ii;
            for(ii = 0; ii < NumPeqs; ii++)
            {
                // Index and value are joined with no separator: band 0 with defaults gives
                // "BWT01.00", then "GAI00" and "FRQ060". Bandwidth is fixed to two decimals, while
                // gain and frequency use the default double formatting.
                controls += ("BWT" + ii + EBw[ii].ToString("0.00") + '\t');
                controls += ("GAI" + ii + EGain[ii] + '\t');
                controls += ("FRQ" + ii + EFreq[ii] + '\t');
            }

            for(ii = 0; ii < NumHpfs + NumLpfs; ii++)
            {
                // Filter entries continue the numbering at 8 and 9 and send a bypass flag of 1 or
                // 0 in place of a bandwidth.
                controls += ("BYP" + (NumPeqs + ii) + (EByp[ii] ? 1 : 0) + '\t');
                controls += ("GAI" + (NumPeqs + ii) + EGain[NumPeqs + ii] + '\t');
                controls += ("FRQ" + (NumPeqs + ii) + EFreq[NumPeqs + ii] + '\t');
            }
            // A backspace character ends the record, after the final tab.
            dspControls[idx] = controls + '\b';
            idx++;

            return idx;
        }

        public void Update(ParametricParameter parameter, int num, bool sendToDevice)
        {
        }

        private void LogParametric(ParametricVariable eq)
        {
        }

        public void Update(FilterParameter parameter, bool send)
        {
        }

        private void LogFilter(FilterVariable filterToDisplay)
        {
        }

        #endregion

        /// <summary>
        /// Recomputes all eight bands and then both filters, passing InnerNoSend as the send flag.
        /// </summary>
        private void CrunchAll()
        {
            foreach(var eqNum in Enumerable.Range(0, NumPeqs))
            {
                Update(ParametricParameter.Bandwidth, eqNum, InnerNoSend);
            }

            Update(FilterParameter.HighPass, InnerNoSend);
            Update(FilterParameter.LowPass, InnerNoSend);
        }

        /// <summary>
        /// Sends "&lt;mode&gt; &lt;offset&gt; &lt;value&gt;" as a set command, with the mode
        /// translated by GetMode.
        /// </summary>
        private static void SendDspCommand(int offset, string mode, int value)
        {
            var command = string.Format("{0} {1} {2}",
                                        GetMode(mode),
                                        offset,
                                        value);

            Infrastructure.CommandBus.Execute(new Commands.SimpleHmiSetCommand(command));
        }

        private static string GetMode(string mode)
        {
            // The comparison ignores case, so "RW" and "rw" both select read-write. Any other mode
            // string selects read-only.
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
