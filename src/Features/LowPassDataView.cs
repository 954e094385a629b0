/*
 * Links a low-pass channel's bypass, gain and frequency controls to DSP filter coefficients. The
 * constructor stores the channel, parameters and path format, creates the three view properties
 * with CrunchAll as their shared callback, registers decoders for "a_1", "b_1" and "k", and
 * requests a read of every coefficient name. CrunchAll recomputes all coefficients from the three
 * current values and writes them. The Uncrunch methods turn raw integers read back from the device
 * into display values.
 */
using System;
using System.Collections.Generic;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Design.UserControls;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features
{
    public class LowPassDataView : DspChannelBase
    {
        public int ChannelNumber { get; private set; }
        /// <summary>
        /// Static, so all instances share one format, and each new instance overwrites it;
        /// createPathName reads it only when called.
        /// </summary>
        public static string PathFormat { get; private set; }

        public virtual BandPassParameters Parameters { get; private set; }

        public virtual ViewProperty<bool> Bypass { get; private set; }

        public virtual ViewProperty<double> Gain { get; private set; }

        public virtual ViewProperty<double> Frequency { get; private set; }


        private readonly Func<int, string> createPathName = x => String.Format(PathFormat, x);

        public LowPassDataView(int channel, string pathFormat, BandPassParameters parameters)
        {
            ChannelNumber = channel;
            Parameters = parameters;
            PathFormat = pathFormat;
            // Initialize runs before CreateDevice, so the view properties that the decoders assign
            // to already exist when the read is requested.
            Initialize();
            SetDefaults();
            CreateDevice();
            
        }

        private void SetDefaults()
        {
            
        }

        private void Initialize()
        {
            Bypass = new ViewProperty<bool>(CrunchAll);
            Gain = new ViewProperty<double>(CrunchAll);
            Frequency = new ViewProperty<double>(CrunchAll);
        }

        private void CreateDevice()
        {
            CreateActionMap();
            Cruncher cruncher = Cruncher.GetInstance();
            // The names are "k" plus a, b and c for each biquad; with MaxBiquad 2 the list is k,
            // a_1, b_1, c_1, a_2, b_2, c_2.
            var names = new List<String> {"k"};
            for (var x = 0; x < Parameters.MaxBiquad; x++)
            {
                names.Add(String.Format("a_{0}", x + 1));
                names.Add(String.Format("b_{0}", x + 1));
                names.Add(String.Format("c_{0}", x + 1));
            }
            ExecuteReadRequest(cruncher, createPathName(ChannelNumber), names);
        }

        private void CreateActionMap()
        {
            // Only three names get decoders: a_1 is decoded as bypass, b_1 as frequency and k as
            // gain.
            ActionMap.TryAdd("a_1", UncrunchBypass);
            ActionMap.TryAdd("b_1", UncrunchFrequency);
            ActionMap.TryAdd("k", UncrunchGain);
        }

        private void CrunchAll()
        {
            // The result is indexed as [row, biquad]: rows 0 to 2 hold a, b and c, and row 3 holds
            // k, which is read only from biquad 0.
            double[,] backEqCoeffs = Cruncher.GetInstance().Calculate(new BandPassSettings(
                Frequency.Value, Gain.Value, false, Parameters.Order, Bypass.Value, 2, Parameters.Invert,
                Parameters.MaxOrder));

            // The second argument of ToCobraNet must match the one FromCobraNet uses when
            // decoding: 31 for b_1 in UncrunchFrequency and 30 for k in UncrunchGain.
            var a1 = CruncherEx.ToCobraNet(backEqCoeffs[0, 0], 31);
            var b1 = CruncherEx.ToCobraNet(backEqCoeffs[1, 0], 31);
            var c1 = CruncherEx.ToCobraNet(backEqCoeffs[2, 0], 00);
            var k = CruncherEx.ToCobraNet(backEqCoeffs[3, 0], 30);

            WriteDspCommand("a_1", a1, "rw");
            WriteDspCommand("b_1", b1, "rw");
            WriteDspCommand("c_1", c1, "rw");
            WriteDspCommand("k", k, "rw");
            // The second biquad is written only when MaxBiquad is exactly 2; for any other value
            // only a_1, b_1, c_1 and k are sent.
            if (Parameters.MaxBiquad != 2)
                return;

            var a2 = CruncherEx.ToCobraNet(backEqCoeffs[0, 1], 31);
            var b2 = CruncherEx.ToCobraNet(backEqCoeffs[1, 1], 31);
            var c2 = CruncherEx.ToCobraNet(backEqCoeffs[2, 1], 00);
            WriteDspCommand("a_2", a2, "rw");
            WriteDspCommand("b_2", b2, "rw");
            WriteDspCommand("c_2", c2, "rw");
        }

        private void UncrunchFrequency(int value)
        {
            // The decoded b_1 is treated as a cosine: Acos gives radians per sample, and
            // multiplying by SampleRate/(2π) gives hertz, so a decoded 0 gives π/2 and a quarter
            // of Common.SampleRate. Inputs outside −1 to 1 make Math.Acos return NaN.
            Frequency.UpdateValue = Math.Acos(CruncherEx.FromCobraNet(value, 31))*Common.SampleRate/(2*Math.PI);
        }

        private void UncrunchGain(int value)
        {
            // The sign is flipped when Invert is set, then 20·log10 converts the amplitude to
            // decibels: 1.0 gives 0 dB and 0.5 about −6.02 dB. Zero gives negative infinity and a
            // negative value gives NaN.
            double v = Parameters.Invert ? -1*CruncherEx.FromCobraNet(value, 30) : CruncherEx.FromCobraNet(value, 30);
            Gain.UpdateValue = Math.Log10(v)*20;
        }

        private void UncrunchBypass(int value)
        {
            // A raw a_1 of zero is shown as bypassed, and any nonzero value as active.
            Bypass.UpdateValue = value == 0;
        }

        public override void StatusRead()
        {
        }
    }
}
