/*
 * Shows and edits the gated automixer's settings and its channels, keeping each value in step with
 * the device by variable offset. At construction every DSP variable is registered with an action
 * keyed by its offset, and a read command goes out for each. Replies arrive as HmiMessage through
 * the device bus, and Handle runs the matching action, which converts the raw integer to a display
 * value and notifies the view. Setters go the other way: they store, notify, convert and send a
 * set command. ReadStatus re-reads NOM and channel open states through a TimedActionExecutor,
 * whose state activation and deactivation switch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using brataVia.Development;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features.Automixer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutomixerViewModel : Screen, IHandle<HmiMessage>
    {
        /// <summary>
        /// Device path under which Map initializes each named coefficient.
        /// </summary>
        private const string DevicePath = "Gated Automixer";
        private const int ChannelCount = 8;

        private readonly GatedAutomixer mAutomixer = new GatedAutomixer(DevicePath, ChannelCount);
        /// <summary>
        /// Maps each registered variable's offset to the action that applies a device reply to this
        /// view; replies for offsets not here are ignored.
        /// </summary>
        private readonly ConcurrentDictionary<int, Action<int>> mActionMap = new ConcurrentDictionary<int, Action<int>>();
        /// <summary>
        /// Every variable passed to Map, in order; the constructor sends one read command for each.
        /// </summary>
        private readonly List<DspVariable> mVariables = new List<DspVariable>();
        private readonly TimedActionExecutor mExecutor;
        private readonly Cruncher mCruncher = Cruncher.GetInstance();

        private double mThreshold;
        private double mGateDepth;
        private double mGateHoldTime;
        private double mNomAttenuationStep;
        private double mNomResponseTime;
        private int mNom;
        private string mPriority;
        private bool mLastMicOn;
        private int mMaxOpen;
        private bool mLinkMaster;
        private double mBackgroundLevel;
        private double mBackgroundLevelValue;

        /// <summary>
        /// Order matters. Channels must exist before CreateDevice maps their variables, and mapping
        /// must fill mVariables before the reads go out. The subscription comes before the reads so
        /// their replies reach Handle.
        /// </summary>
        public AutomixerViewModel()
        {
            DisplayName = "Gated Automixer";
            Channels = mAutomixer.Channels.Select(x => new AutomixerChannelViewModel(this, x)).ToArray();

            CreateDevice();
            DeviceMessageBus.Subscribe(this);

            foreach (var variable in mVariables)
                ReadDspCommand(variable);

            mExecutor = new TimedActionExecutor(ReadStatus, 1000);
        }

        public AutomixerChannelViewModel[] Channels { get; private set; }

        public double Threshold
        {
            get { return mThreshold; }
            set
            {
                Update(ref mThreshold, value, "Threshold");
                Write(mAutomixer.DspMicThreshold, mCruncher.GainCruncher(value));
                // The squared coefficient is written from the doubled value: a Threshold of -30
                // sends GainCruncher(-30) and GainCruncher(-60). Only the plain threshold is ever
                // read back.
                Write(mAutomixer.DspMicThresholdSquared, mCruncher.GainCruncher(2 * value));
            }
        }

        public double GateDepth
        {
            get { return mGateDepth; }
            set
            {
                Update(ref mGateDepth, value, "GateDepth");
                Write(mAutomixer.DspGateDepth, mCruncher.GainCruncher(value));
            }
        }

        public double GateHoldTime
        {
            get { return mGateHoldTime; }
            set
            {
                Update(ref mGateHoldTime, value, "GateHoldTime");
                // The cast truncates. 10.5 gives 504, read back as 504 / 48.0 = 10.5, while 0.01
                // gives 0.48 and is sent as 0.
                Write(mAutomixer.DspGateHoldTime, (int)(value * 48));
            }
        }

        public double NomAttenuationStep
        {
            get { return mNomAttenuationStep; }
            set
            {
                Update(ref mNomAttenuationStep, value, "NomAttenuationStep");
                Write(mAutomixer.DspGainStep, mCruncher.GainCruncher(value));
            }
        }

        public double NomResponseTime
        {
            get { return mNomResponseTime; }
            set
            {
                Update(ref mNomResponseTime, value, "NomResponseTime");
                Write(mAutomixer.DspMicResponseTime, mCruncher.CompressorCruncher(mCruncher.C_ATTACK, value));
            }
        }

        /// <summary>
        /// No setter: NOM comes only from device replies, which ReadStatus requests again on each
        /// run.
        /// </summary>
        public int Nom
        {
            get { return mNom; }
        }

        /// <summary>
        /// Space-separated one-based names of the channels whose priority is nonzero, rebuilt when
        /// a channel's priority reply arrives.
        /// </summary>
        public string Priority
        {
            get { return mPriority; }
        }

        public bool LastMicOn
        {
            get { return mLastMicOn; }
            set
            {
                Update(ref mLastMicOn, value, "LastMicOn");
                Write(mAutomixer.DspLastMicOn, value ? 1 : 0);
            }
        }

        public int MaxOpen
        {
            get { return mMaxOpen; }
            set
            {
                Update(ref mMaxOpen, value, "MaxOpen");
                Write(mAutomixer.DspMaxOpen, value);
            }
        }

        public bool LinkMaster
        {
            get { return mLinkMaster; }
            set
            {
                Update(ref mLinkMaster, value, "LinkMaster");
                Write(mAutomixer.DspMasterOn, value ? 1 : 0);
            }
        }

        public double BackgroundLevel
        {
            get { return mBackgroundLevel; }
            set
            {
                Update(ref mBackgroundLevel, value, "BackgroundLevel");
                Write(mAutomixer.DspNoise, mCruncher.GainCruncher(value));
            }
        }

        public double BackgroundLevelValue
        {
            get { return mBackgroundLevelValue; }
            set
            {
                Update(ref mBackgroundLevelValue, value, "BackgroundLevelValue");
                Write(mAutomixer.DspNoiseGain, mCruncher.GainCruncher(value));
            }
        }

        /// <summary>
        /// Accepts only single-argument replies to either read mode. The argument is the variable's
        /// offset and Data carries the raw value. A reply whose offset does not parse or is not
        /// mapped is dropped.
        /// </summary>
        public void Handle(HmiMessage info)
        {
            if (info.CommandEcho != "controlRWValue" && info.CommandEcho != "controlROValue")
                return;
            if (info.NumberOfArguments != 1)
                return;

            int offset;
            Action<int> action;
            if (int.TryParse(info.FirstArgument, out offset) && mActionMap.TryGetValue(offset, out action))
                action(info.Data.ToInt());
        }

        /// <summary>
        /// Sends "&lt;mode&gt; &lt;offset&gt; &lt;value&gt;"; for example, an "rw" variable at
        /// offset 12 with value 1 gives "controlRWValue 12 1".
        /// </summary>
        public void Write(DspVariable variable, int value)
        {
            var command = string.Format("{0} {1} {2}", GetMode(variable.Mode), variable.Offset, value);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
        }

        /// <summary>
        /// Sets the executor to run again and resubscribes, so replies update the view again.
        /// </summary>
        protected override void OnActivate()
        {
            mExecutor.SetStateToExecute();
            DeviceMessageBus.Subscribe(this);
            base.OnActivate();
        }

        /// <summary>
        /// Closing sets the executor to Close, a plain deactivation to Skip. Unsubscribing stops
        /// replies from changing the fields while inactive.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            mExecutor.SetState(close ? PollEnum.Close : PollEnum.Skip);
            DeviceMessageBus.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        private void CreateDevice()
        {
            // Each action sets the backing field through Update rather than the property, so a
            // reply is shown without being written back to the device.
            Map(mAutomixer.DspMicThreshold, "dsp_mic_threshold", x => Update(ref mThreshold, mCruncher.GainUncruncher(x), "Threshold"));
            // Initialized but never mapped: it is only written, together with Threshold, and never
            // read.
            mAutomixer.DspMicThresholdSquared.Initialize(DevicePath, "dsp_mic_threshold_squared");
            Map(mAutomixer.DspGateDepth, "dsp_gate_depth", x => Update(ref mGateDepth, mCruncher.GainUncruncher(x), "GateDepth"));
            // Inverse of the setter's multiplication by 48, so reading back undoes the scaling.
            Map(mAutomixer.DspGateHoldTime, "dsp_gate_hold_time", x => Update(ref mGateHoldTime, x / 48.0, "GateHoldTime"));
            Map(mAutomixer.DspGainStep, "dsp_gain_step", x => Update(ref mNomAttenuationStep, mCruncher.GainUncruncher(x), "NomAttenuationStep"));
            Map(mAutomixer.DspMicResponseTime, "dsp_mic_response_time",
                x => Update(ref mNomResponseTime, mCruncher.CompressorAttackFromCobraNet(x.FromCobraNet(31), Common.SampleRate), "NomResponseTime"));
            Map(mAutomixer.DspNom, "dsp_nom", x => Update(ref mNom, x, "Nom"));
            // Only exactly 1 counts as on; 0 or any other value shows off.
            Map(mAutomixer.DspLastMicOn, "dsp_last_mic_on", x => Update(ref mLastMicOn, x == 1, "LastMicOn"));
            Map(mAutomixer.DspMaxOpen, "dsp_max_open", x => Update(ref mMaxOpen, x, "MaxOpen"));
            Map(mAutomixer.DspMasterOn, "dsp_master_on", x => Update(ref mLinkMaster, x == 1, "LinkMaster"));
            Map(mAutomixer.DspNoise, "dsp_noise", x => Update(ref mBackgroundLevel, mCruncher.GainUncruncher(x), "BackgroundLevel"));
            Map(mAutomixer.DspNoiseGain, "dsp_noise_gain", x => Update(ref mBackgroundLevelValue, mCruncher.GainUncruncher(x), "BackgroundLevelValue"));

            foreach (var channel in Channels)
            {
                // A separate copy per iteration, so each lambda keeps its own channel.
                var strip = channel;
                Map(strip.Channel.DspBypass, null, x => strip.UpdateBypass(x == 1));
                Map(strip.Channel.DspOpen, null, strip.UpdateOpen);
                // After storing this channel's priority, the summary is rebuilt from every
                // channel's current Priority. With channels 1 and 3 nonzero, it reads "1 3".
                Map(strip.Channel.DspPriority, null, x =>
                {
                    strip.UpdatePriority(x);
                    var priorities = Channels.Where(c => c.Priority != 0).Select(c => c.ChannelName);
                    Update(ref mPriority, string.Join(" ", priorities), "Priority");
                });
            }
        }

        /// <summary>
        /// Initializes the variable only when given a coefficient name; channel variables pass null
        /// and keep the offset they already carry. TryAdd keeps the first action for a repeated
        /// offset, though the variable is still listed and read.
        /// </summary>
        private void Map(DspVariable variable, string coefficient, Action<int> action)
        {
            if (coefficient != null)
                variable.Initialize(DevicePath, coefficient);

            mActionMap.TryAdd(variable.Offset, action);
            mVariables.Add(variable);
        }

        /// <summary>
        /// Re-reads only NOM and each channel's open state; the other values are read once, at
        /// construction.
        /// </summary>
        private void ReadStatus()
        {
            ReadDspCommand(mAutomixer.DspNom);
            foreach (var channel in Channels)
                ReadDspCommand(channel.Channel.DspOpen);
        }

        private static void ReadDspCommand(DspVariable variable)
        {
            var command = string.Format("{0} {1}", GetMode(variable.Mode), variable.Offset);
            CommandBus.Execute(new SimpleHmiGetCommand(command));
        }

        /// <summary>
        /// There is no equality check, so every reply raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        private void Update<T>(ref T field, T value, string propertyName)
        {
            field = value;
            NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Mode "rw" in any letter case selects controlRWValue, and any other mode selects
        /// controlROValue. These are the same strings Handle expects back in CommandEcho.
        /// </summary>
        private static string GetMode(string mode)
        {
            return mode.ToLowerInvariant() == "rw" ? "controlRWValue" : "controlROValue";
        }
    }
}
