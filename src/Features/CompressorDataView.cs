/*
 * Binds one compressor channel's controls to the DSP. Construction creates the ViewProperty
 * objects and registers device parameter names in ActionMap against Uncrunch methods. It then
 * issues a read request for those names at a path formatted with the channel number. Each Crunch
 * method encodes a view value through the Cruncher singleton and writes it under the matching
 * parameter name. Each Uncrunch method decodes a raw integer from the device with
 * CruncherEx.FromCobraNet into a view value, while Region and Reduction are refreshed through
 * StatusRead.
 */
namespace brataVia.Features
{
    #region Using

    using Device;
    using Device.DspElements;
    using Infrastructure;

    #endregion

    public class CompressorDataView : DspChannelBase
    {
        public CompressorDataView(int channel, string pathFormat)
        {
            ChannelNumber = channel;
            // Initialize must run first so the properties exist before any reply is decoded into
            // them. CreateDevice fills ActionMap before it sends the read request.
            Initialize();
            CreateDevice(pathFormat);
        }

        public int ChannelNumber { get; private set; }

        ////
        //// view model conversions
        //// convert to a supporting format for controls

        #region Converters

        public virtual ViewProperty<bool> Bypass { get; private set; }

        public virtual ViewProperty<double> Threshold { get; private set; }

        public virtual ViewProperty<double> Ratio { get; private set; }

        public virtual ViewProperty<double> Attack { get; private set; }

        public virtual ViewProperty<double> Release { get; private set; }

        /// <summary>
        /// Region and Reduction are strings built from device values and have no Crunch method, so
        /// they are never written back.
        /// </summary>
        public virtual ViewProperty<string> Region { get; private set; }

        public virtual ViewProperty<string> Reduction { get; private set; }

        public virtual ViewProperty<double> SoftKnee { get; private set; }

        #endregion

        private void Initialize()
        {
            Bypass = new ViewProperty<bool>(CrunchBypass);
            Threshold = new ViewProperty<double>(CrunchThreshold);
            Ratio = new ViewProperty<double>(CrunchRatio);
            Attack = new ViewProperty<double>(CrunchAttack);
            Release = new ViewProperty<double>(CrunchRelease);
            SoftKnee = new ViewProperty<double>(CrunchSoftKnee);
            Region = new ViewProperty<string>();
            Reduction = new ViewProperty<string>();
        }

        private void CreateDevice(string pathFormat)
        {
            CreateActionMap();
            var cruncher = Cruncher.GetInstance();
            // note: these keys must be set ascending because of read/parse/set mechanism
            var names = new[]
                          {
                              "dsp_attack",
                              "dsp_bypass",
                              "dsp_ratio",
                              "dsp_reduction",
                              "dsp_release",
                              "region",
                              "soft_knee",
                              "threshold"
                          };
            // The {0} placeholder in pathFormat receives ChannelNumber.
            var path = string.Format(pathFormat, ChannelNumber);
            ExecuteReadRequest(cruncher, path, names);
        }

        private void CreateActionMap()
        {
            // Keys match the names read in CreateDevice. TryAdd keeps an existing entry, so a name
            // already in ActionMap is not remapped.
            ActionMap.TryAdd("dsp_attack", UncrunchAttack);
            ActionMap.TryAdd("dsp_bypass", UncrunchBypass);
            ActionMap.TryAdd("dsp_ratio", UncrunchRatio);
            ActionMap.TryAdd("dsp_reduction", UncrunchReduction);
            ActionMap.TryAdd("dsp_release", UncrunchRelease);
            ActionMap.TryAdd("region", UncrunchRegion);
            ActionMap.TryAdd("soft_knee", UncrunchSoftKnee);
            ActionMap.TryAdd("threshold", UncrunchThreshold);
        }

        private void CrunchBypass()
        {
            var cruncher = Cruncher.GetInstance();
            // Bypass is encoded as 1 when set and 0 when clear, with the literal selector 3.
            var value = cruncher.CompressorCruncher(3, Bypass.Value ? 1 : 0);
            WriteDspCommand("dsp_bypass", value, "rw");
        }

        private void CrunchThreshold()
        {
            var cruncher = Cruncher.GetInstance();
            // Each Crunch method writes in "rw" mode under the same name that the read request and
            // ActionMap use, so writes and replies refer to one parameter.
            var value = cruncher.CompressorCruncher(cruncher.C_THRESHOLD, Threshold.Value);
            WriteDspCommand("threshold", value, "rw");
        }

        private void CrunchRatio()
        {
            var cruncher = Cruncher.GetInstance();
            var value = cruncher.CompressorCruncher(cruncher.C_RATIO, Ratio.Value);
            WriteDspCommand("dsp_ratio", value, "rw");
        }

        private void CrunchAttack()
        {
            var cruncher = Cruncher.GetInstance();
            var value = cruncher.CompressorCruncher(cruncher.C_ATTACK, Attack.Value);
            WriteDspCommand("dsp_attack", value, "rw");
        }

        private void CrunchRelease()
        {
            var cruncher = Cruncher.GetInstance();
            var value = cruncher.CompressorCruncher(cruncher.C_RELEASE, Release.Value);
            WriteDspCommand("dsp_release", value, "rw");
        }

        private void CrunchSoftKnee()
        {
            var cruncher = Cruncher.GetInstance();
            var value = cruncher.CompressorCruncher(cruncher.C_THRESHOLD, SoftKnee.Value);
            WriteDspCommand("soft_knee", value, "rw");
        }

        private void UncrunchAttack(int value)
        {
            // Attack and release conversions also take Common.SampleRate, so the displayed time
            // depends on the current sample rate.
            Attack.UpdateValue = Cruncher.GetInstance()
                .CompressorAttackFromCobraNet(CruncherEx.FromCobraNet(value, 31), Common.SampleRate);
        }

        private void UncrunchBypass(int value)
        {
            // Only a raw value of exactly 1 counts as bypassed. Any other value clears it.
            Bypass.UpdateValue = value == 1;
        }

        private void UncrunchRatio(int value)
        {
            Ratio.UpdateValue = Cruncher.GetInstance().CompressorRatioFromCobraNet(CruncherEx.FromCobraNet(value, 31));
        }

        private void UncrunchReduction(int value)
        {
            // The reduction is rounded to whole decibels with a "dB" suffix, so -6.4 shows as
            // "-6dB".
            Reduction.UpdateValue = string.Format("{0:f0}dB", Cruncher.GetInstance().CompressorReductionFromCobraNet(CruncherEx.FromCobraNet(value, 31)));
        }

        private void UncrunchRelease(int value)
        {
            Release.UpdateValue = Cruncher.GetInstance()
                .CompressorReleaseFromCobraNet(CruncherEx.FromCobraNet(value, 31), Common.SampleRate);
        }

        private void UncrunchRegion(int value)
        {
            SetRegion(value);
        }

        private void UncrunchSoftKnee(int value)
        {
            // Soft knee and threshold are decoded with 23 as the second argument, while attack,
            // ratio, reduction and release use 31.
            SoftKnee.UpdateValue = CruncherEx.FromCobraNet(value, 23);
        }

        private void UncrunchThreshold(int value)
        {
            Threshold.UpdateValue = CruncherEx.FromCobraNet(value, 23);
        }

        public void SetRegion(int value)
        {
            // 0 shows "Below", 1 "Knee" and 2 "Above". Any other value leaves Region showing its
            // previous text.
            switch (value)
            {
                case 0:
                    SetBelow();
                    break;
                case 1:
                    SetKnee();
                    break;
                case 2:
                    SetAbove();
                    break;
            }
        }

        private void SetAbove()
        {
            Region.UpdateValue = "Above";
        }

        private void SetKnee()
        {
            Region.UpdateValue = "Knee";
        }

        private void SetBelow()
        {
            Region.UpdateValue = "Below";
        }

        /// <summary>
        /// Polls only the two status values. The editable parameters are not re-read here.
        /// </summary>
        public override void StatusRead()
        {
            ReadStatusCommand("dsp_reduction");
            ReadStatusCommand("region");
        }
    }
}
