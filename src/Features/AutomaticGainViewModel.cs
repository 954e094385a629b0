/*
 * Exposes one channel's automatic gain settings for editing and keeps them in step with the DSP
 * block named AGC plus the channel number. Each editable ViewProperty is handed a Crunch method.
 * That method converts the value with the shared Cruncher and writes it to the parameter's offset
 * from ParameterMap, skipping the write when no offset is known. CreateDevice registers Uncrunch
 * handlers by parameter name in ActionMap, then requests the listed parameters. The handlers
 * convert raw device integers back and set UpdateValue. StatusRead re-reads only the gain meter.
 */
using System;
using System.ComponentModel.Composition;
using brataVia.Device;
using brataVia.Infrastructure;

namespace brataVia.Features
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutomaticGainViewModel : DspChannelBase
    {
        /// <summary>
        /// Channel 3 gives the path AGC3. Field initializers run before the constructor body, so
        /// this is ready when CreateDevice uses it.
        /// </summary>
        private readonly Func<int, string> createPathName = x => string.Format("AGC{0}", x);

        public AutomaticGainViewModel(int channel)
        {
            // Channel must be set before CreateDevice builds the path from it. The properties are
            // created before the handlers that write to them are registered.
            Channel = channel;

            Initialize();
            CreateDevice();
        }

        public int Channel { get; private set; }
        public ViewProperty<bool> Bypass { get; set; }
        public ViewProperty<double> ResponseTime { get; set; }
        public ViewProperty<double> RecoveryTime { get; set; }
        public ViewProperty<double> ThresholdLevel { get; set; }
        public ViewProperty<double> MaxGain { get; set; }
        public ViewProperty<double> TargetLevel { get; set; }
        public ViewProperty<double> Gain { get; set; }
        public ViewProperty<bool> RecoveryEnable { get; set; }

        private void Initialize()
        {
            Bypass = new ViewProperty<bool>(CrunchBypass);
            ResponseTime = new ViewProperty<double>(CrunchGainStep);
            RecoveryTime = new ViewProperty<double>(CrunchRecoveryTime);
            ThresholdLevel = new ViewProperty<double>(CrunchThreshold);
            MaxGain = new ViewProperty<double>(CrunchMaxGain);
            TargetLevel = new ViewProperty<double>(CrunchTargetLevel);
            // Gain has no write callback; it changes only from device values through UncrunchGain.
            Gain = new ViewProperty<double>();
            RecoveryEnable = new ViewProperty<bool>(CrunchRecoveryEnable);
        }

        private void CreateDevice()
        {
            CreateActionMap();

            var cruncher = Cruncher.GetInstance();
            var parameters = new[]
                {
                    "dsp_bypass", 
                    "dsp_gain", 
                    "dsp_gain_step", 
                    "dsp_max_gain", 
                    "dsp_recovery", 
                    "dsp_recovery_time", 
                    "dsp_sensing", 
                    "dsp_target_level", 
                    "dsp_threshold",
                    "ramp"
                };
            // The handlers were added to ActionMap just above, before this request is sent.
            ExecuteReadRequest(cruncher, createPathName.Invoke(Channel), parameters);
        }

        private void CreateActionMap()
        {
            ActionMap.TryAdd("dsp_bypass", UncrunchBypass);
            ActionMap.TryAdd("dsp_gain_step", UncrunchResponseTime);
            ActionMap.TryAdd("dsp_max_gain", UncrunchMaxGain);
            ActionMap.TryAdd("dsp_recovery", UncrunchRecoveryEnable);
            ActionMap.TryAdd("dsp_recovery_time", UncrunchRecoveryTime);
            ActionMap.TryAdd("dsp_target_level", UncrunchTargetLevel);
            ActionMap.TryAdd("dsp_threshold", UncrunchThreshold);
            ActionMap.TryAdd("dsp_gain", UncrunchGain);
        }

        public override void StatusRead()
        {
            // Only the gain meter is refreshed here; the settings are requested once, in
            // CreateDevice.
            ReadStatusCommand("dsp_gain");
        }

        private void CrunchBypass()
        {
            int bypass;
            if (!ParameterMap.TryGetValue("dsp_bypass", out bypass)) return;

            // true is written as 1 and false as 0.
            var value = Bypass.Value ? 1 : 0;
            WriteDspCommand(bypass, value, "rw");
        }

        #region Crunchers

        private void CrunchGainStep()
        {
            int step;

            // Only ResponseTime is set. AutomaticGainCruncher still converts every field, and the
            // others, derived from zeros, are ignored. A value of 10 becomes exp(-1000/480000) ×
            // 2^31 ≈ 2143014000. The conversion runs even when no offset is known; only the write
            // is skipped.
            var uncrunched = new Cruncher.UncrunchedAutomaticGain { ResponseTime = ResponseTime.Value };
            var crunched = Cruncher.GetInstance().AutomaticGainCruncher(uncrunched);

            if (ParameterMap.TryGetValue("dsp_gain_step", out step)) WriteDspCommand(step, crunched.GainStepDSP, "rw");
        }

        private void CrunchMaxGain()
        {
            int maxGain;

            var uncrunched = new Cruncher.UncrunchedAutomaticGain { MaxGain = MaxGain.Value };
            var crunched = Cruncher.GetInstance().AutomaticGainCruncher(uncrunched);

            var result = ParameterMap.TryGetValue("dsp_max_gain", out maxGain);
            if (result) WriteDspCommand(maxGain, crunched.MaxGainDSP, "rw");
        }

        private void CrunchRecoveryEnable()
        {
            int recovery;
            if (!ParameterMap.TryGetValue("dsp_recovery", out recovery)) return;

            var value = RecoveryEnable.Value ? 1 : 0;
            WriteDspCommand(recovery, value, "rw");
        }

        private void CrunchRecoveryTime()
        {
            int recoveryTime;

            // Recovery time reuses the attack mapping inside AutomaticGainCruncher, so 10 converts
            // exactly as a response time of 10 would.
            var uncrunched = new Cruncher.UncrunchedAutomaticGain { RecoveryTime = RecoveryTime.Value };
            var crunched = Cruncher.GetInstance().AutomaticGainCruncher(uncrunched);

            var result = ParameterMap.TryGetValue("dsp_recovery_time", out recoveryTime);
            if (result) WriteDspCommand(recoveryTime, crunched.RecoveryTimeDSP, "rw");
        }

        private void CrunchTargetLevel()
        {
            int targetLevel;

            var uncrunched = new Cruncher.UncrunchedAutomaticGain { TargetLevel = TargetLevel.Value };
            var crunched = Cruncher.GetInstance().AutomaticGainCruncher(uncrunched);

            var result = ParameterMap.TryGetValue("dsp_target_level", out targetLevel);
            if (result) WriteDspCommand(targetLevel, crunched.TargetLevelDSP, "rw");
        }

        private void CrunchThreshold()
        {
            int threshold;

            var uncrunched = new Cruncher.UncrunchedAutomaticGain { Threshold = ThresholdLevel.Value };
            var crunched = Cruncher.GetInstance().AutomaticGainCruncher(uncrunched);

            var result = ParameterMap.TryGetValue("dsp_threshold", out threshold);
            if (result) WriteDspCommand(threshold, crunched.ThresholdDSP, "rw");
        }

        #endregion

        #region Uncrunchers

        private void UncrunchBypass(int value)
        {
            // Only exactly 1 means bypassed; 0 or any other value clears it.
            Bypass.UpdateValue = value == 1;
        }

        private void UncrunchGain(int value)
        {
            // The raw value is read as 23-bit fixed point and turned into decibels. 8388608 → 0
            // dB, 4194304 → about -6.02 dB, and 0 → negative infinity.
            var crunched = new Cruncher.CrunchedAutomaticGain { GainDSP = value };
            var uncrunched = Cruncher.GetInstance().AutomaticGainUncruncher(crunched);
            Gain.UpdateValue = uncrunched.GainMeter;
        }

        private void UncrunchResponseTime(int value)
        {
            var crunched = new Cruncher.CrunchedAutomaticGain { GainStepDSP = value };
            var uncrunched = Cruncher.GetInstance().AutomaticGainUncruncher(crunched);
            ResponseTime.UpdateValue = uncrunched.ResponseTime;
        }

        private void UncrunchMaxGain(int value)
        {
            var crunched = new Cruncher.CrunchedAutomaticGain { MaxGainDSP = value };
            var uncrunched = Cruncher.GetInstance().AutomaticGainUncruncher(crunched);
            MaxGain.UpdateValue = uncrunched.MaxGain;
        }

        private void UncrunchRecoveryEnable(int value)
        {
            RecoveryEnable.UpdateValue = value == 1;
        }

        private void UncrunchRecoveryTime(int value)
        {
            // Converted back with the same mapping as the response time.
            var crunched = new Cruncher.CrunchedAutomaticGain { RecoveryTimeDSP = value };
            var uncrunched = Cruncher.GetInstance().AutomaticGainUncruncher(crunched);
            RecoveryTime.UpdateValue = uncrunched.RecoveryTime;
        }

        private void UncrunchTargetLevel(int value)
        {
            var crunched = new Cruncher.CrunchedAutomaticGain { TargetLevelDSP = value };
            var uncrunched = Cruncher.GetInstance().AutomaticGainUncruncher(crunched);
            TargetLevel.UpdateValue = uncrunched.TargetLevel;
        }

        private void UncrunchThreshold(int value)
        {
            var crunched = new Cruncher.CrunchedAutomaticGain { ThresholdDSP = value };
            var uncrunched = Cruncher.GetInstance().AutomaticGainUncruncher(crunched);
            ThresholdLevel.UpdateValue = uncrunched.Threshold;
        }

        #endregion
    }
}
