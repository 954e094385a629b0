/*
 * Models one compressor DSP element: the E-prefixed properties hold the values a user sets, and
 * Cruncher turns each one into the integer stored in the matching DspVariable. Update converts a
 * single parameter and, by default, sends it to the device at once through CommandBus. DumpDspData
 * converts everything and writes address-value pairs into a caller's buffer. EncodeControls writes
 * the user values as a line of text, and ReadRegion asks the device for the Region variable. The
 * DspVariables' offsets and modes are not set here, so they must be filled in before sending or
 * dumping.
 */
using System;
using brataVia.Device.Commands;
using brataVia.Development;
using brataVia.Infrastructure;

namespace brataVia.Device.DspElements
{
    public class Compressor : Common
    {
        /// <summary>
        /// Written first in every EncodeControls line, ahead of the element number.
        /// </summary>
        private const int DeviceID = 1;
        /// <summary>
        /// The control index given to the constructor; it is the second field of the encoded line.
        /// </summary>
        private readonly int mElementNumber;

        public Compressor(int controlIndex)
        {
            mElementNumber = controlIndex;
            Initialize();
            // Only the user values are set here; the DSP values stay unconverted until CrunchAll
            // or Update runs.
            SetDefaults();
        }

        public DspVariable DspAttack { get; private set; }
        public DspVariable DspBypass { get; private set; }
        public DspVariable DspRatio { get; private set; }
        public DspVariable DspRelease { get; private set; }
        public DspVariable Region { get; private set; }
        public DspVariable SoftKnee { get; private set; }
        public DspVariable Threshold { get; private set; }
        public DspVariable DspReduction { get; private set; }

        public virtual double EThreshold { get; set; }
        public virtual double ERatio { get; set; }
        public virtual double ERelease { get; set; }
        public virtual double EAttack { get; set; }
        public virtual bool EBypass { get; set; }

        private void Initialize()
        {
            DspAttack = new DspVariable();
            DspBypass = new DspVariable();
            DspRatio = new DspVariable();
            DspRelease = new DspVariable();
            Region = new DspVariable();
            SoftKnee = new DspVariable();
            Threshold = new DspVariable();
            DspReduction = new DspVariable();
        }

        private void SetDefaults()
        {
            EThreshold = 0;
            ERatio = 2;
            ERelease = 100;
            EAttack = 10;
            EBypass = false;
        }

        public int DumpDspData(ref long[] dspDump, int loc)
        {
            // Converts every value first so the dump reflects the current user settings rather
            // than whatever was last sent.
            CrunchAll();

            // Writes five entries from loc onward (attack, bypass, threshold, release and ratio)
            // and returns the next free index; Region, SoftKnee and DspReduction are not dumped.
            // dspDump must have at least five slots left.
            var address = GetHmiAddress(DspAttack.Offset, DspAttack.Mode);
            dspDump[loc++] = ByteSwapCombine(address, DspAttack.Value);
            address = GetHmiAddress(DspBypass.Offset, DspBypass.Mode);
            dspDump[loc++] = ByteSwapCombine(address, DspBypass.Value);
            address = GetHmiAddress(Threshold.Offset, Threshold.Mode);
            dspDump[loc++] = ByteSwapCombine(address, Threshold.Value);
            address = GetHmiAddress(DspRelease.Offset, DspRelease.Mode);
            dspDump[loc++] = ByteSwapCombine(address, DspRelease.Value);
            address = GetHmiAddress(DspRatio.Offset, DspRatio.Mode);
            dspDump[loc++] = ByteSwapCombine(address, DspRatio.Value);
            return(loc);
        }

        public int EncodeControls(ref string[] dspControls, int idx)
        {
            // With the defaults and control index 3 this gives 13THR0, then RTO2, REL100, ATT10
            // and BYP0, each after a tab, then a tab and the character with code 8. string.Format
            // uses the current culture, so a fractional value takes that culture's decimal
            // separator.
            dspControls[idx] = string.Format("{0}{1}THR{2}\tRTO{3}\tREL{4}\tATT{5}\tBYP{6}\t{7}",
                                          DeviceID,
                                          mElementNumber,
                                          EThreshold,
                                          ERatio,
                                          ERelease,
                                          EAttack,
                                          EBypass ? 1 : 0,
                                          Convert.ToChar(8));
            // Each call fills one slot and returns the index of the next.
            ++idx;
            return (idx);
        }

        private void CrunchAll()
        {
            var cruncher = Cruncher.GetInstance();
            Threshold.Value = cruncher.CompressorCruncher(cruncher.C_THRESHOLD, EThreshold);
            DspRelease.Value = cruncher.CompressorCruncher(cruncher.C_RELEASE, ERelease);
            DspRatio.Value = cruncher.CompressorCruncher(cruncher.C_RATIO, ERatio);
            DspAttack.Value = cruncher.CompressorCruncher(cruncher.C_ATTACK, EAttack);
            // Bypass needs no conversion and is sent as 1 or 0.
            DspBypass.Value = EBypass ? 1 : 0;
        }

        public void Update(CompressorParameter parameter)
        {
            Update(parameter, true);
        }

        public void Update(CompressorParameter parameter, bool send)
        {
            var cruncher = Cruncher.GetInstance();
            // Only the named parameter is converted; a parameter value without a case here does
            // nothing.
            switch (parameter)
            {
                case CompressorParameter.Release:
                    DspRelease.Value = cruncher.CompressorCruncher(cruncher.C_RELEASE, ERelease);
                    if (send)
                    {
                        SendDspCommand(DspRelease.Offset, DspRelease.Mode, DspRelease.Value);
                    }
                    break;
                case CompressorParameter.Attack:
                    DspAttack.Value = cruncher.CompressorCruncher(cruncher.C_ATTACK, EAttack);
                    if (send)
                    {
                        SendDspCommand(DspAttack.Offset, DspAttack.Mode, DspAttack.Value);
                    }
                    break;
                case CompressorParameter.Threshold:
                    Threshold.Value = cruncher.CompressorCruncher(cruncher.C_THRESHOLD, EThreshold);
                    if (send)
                    {
                        SendDspCommand(Threshold.Offset, Threshold.Mode, Threshold.Value);
                    }
                    break;
                case CompressorParameter.Ratio:
                    DspRatio.Value = cruncher.CompressorCruncher(cruncher.C_RATIO, ERatio);
                    if (send)
                    {
                        SendDspCommand(DspRatio.Offset, DspRatio.Mode, DspRatio.Value);
                    }
                    break;
                case CompressorParameter.Bypass:
                    DspBypass.Value = EBypass ? 1 : 0;
                    if (send)
                    {
                        SendDspCommand(DspBypass.Offset, DspBypass.Mode, DspBypass.Value);
                    }
                    break;
            }
        }

        private static void SendDspCommand(int offset, string mode, int value)
        {
            // Produces text such as controlRWValue 12 500: mode name, offset and value, separated
            // by spaces.
            var cmd = string.Format("{0} {1} {2}", GetMode(mode), offset, value);
            CommandBus.Execute(new SimpleHmiSetCommand(cmd));
        }


        public void ReadRegion()
        {
            ReadDspCommand(Region.Offset, Region.Mode);
        }

        private static void ReadDspCommand(int offset, string mode)
        {
            var cmd = string.Format("{0} {1}", GetMode(mode), offset);
            CommandBus.Execute(new SimpleHmiGetCommand(cmd));
        }

        private static string GetMode(string mode)
        {
            // The comparison ignores case; any mode other than rw counts as read-only, and a null
            // mode throws.
            var isReadWrite = mode.ToLowerInvariant() == "rw";
            return isReadWrite ? "controlRWValue" : "controlROValue";
        }
    }
}
