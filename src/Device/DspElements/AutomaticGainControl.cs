/*
 * Models one gain-control block on a DSP device as ten DspVariable properties. The constructor
 * creates every variable in Initialize, then CreateControls binds each one to the device path and
 * its control name through DspVariable.Initialize. That order is required, because Create calls a
 * method on the variable and would throw on a null one.
 */
using brataVia.Development;

namespace brataVia.Device.DspElements
{
    public class AutomaticGainControl : Common
    {
        public AutomaticGainControl(string devicePath)
        {
            // Set before CreateControls runs, since Create reads DevicePath for every binding.
            DevicePath = devicePath;
            Initialize();

            CreateControls();
        }

        public DspVariable DspBypass { get; private set; }
        public DspVariable DspGain { get; private set; }
        public DspVariable DspGainStep { get; private set; }
        public DspVariable DspMaxGain { get; private set; }
        public DspVariable DspRecovery { get; private set; }
        public DspVariable DspRecoveryTime { get; private set; }
        public DspVariable DspSensing { get; private set; }
        public DspVariable DspTargetLevel { get; private set; }
        public DspVariable DspThreshold { get; private set; }
        public DspVariable Ramp { get; private set; }

        public string DevicePath { get; private set; }

        private void Initialize()
        {
            DspBypass = new DspVariable();
            DspGain = new DspVariable();
            DspGainStep = new DspVariable();
            DspMaxGain = new DspVariable();
            DspRecovery = new DspVariable();
            DspRecoveryTime = new DspVariable();
            DspSensing = new DspVariable();
            DspTargetLevel = new DspVariable();
            DspThreshold = new DspVariable();
            Ramp = new DspVariable();
        }

        private void Create(DspVariable variable, string name)
        {
            variable.Initialize(DevicePath, name);
        }

        private void CreateControls()
        {
            // Each string becomes the variable's name on the device, for example DspGainStep is
            // bound as "dsp_gain_step".
            Create(DspBypass, "dsp_bypass");
            Create(DspGain, "dsp_gain");
            Create(DspGainStep, "dsp_gain_step");
            Create(DspMaxGain, "dsp_max_gain");
            Create(DspRecovery, "dsp_recovery");
            Create(DspRecoveryTime, "dsp_recovery_time");
            Create(DspSensing, "dsp_sensing");
            Create(DspTargetLevel, "dsp_target_level");
            Create(DspThreshold, "dsp_threshold");
            Create(Ramp, "ramp");
        }
    }
}
