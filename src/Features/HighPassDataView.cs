/*
 * Mirrors one high-pass filter channel on the DSP. User edits of Bypass, Gain or Frequency
 * recompute the biquad coefficients through Cruncher and write them to the device. Values read
 * back from the device are routed through ActionMap to handlers that turn a_1, b_1 and k back into
 * Bypass, Frequency and Gain.
 */
using System;
using System.Collections.Generic;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Infrastructure;


namespace brataVia.Features
{
  public class HighPassDataView : DspChannelBase
  {
    /// <summary>
    /// PathFormat is static, so this formats with whichever format the most recently constructed
    /// instance stored.
    /// </summary>
    private readonly Func<int, string> createPathName = x => string.Format(PathFormat, x);

    public HighPassDataView(int channel, string pathFormat, BandPassParameters parameters)
    {
      ChannelNumber = channel;
      Parameters = parameters;
      PathFormat = pathFormat;

      // The properties are created before CreateDevice so that the read-back handlers registered
      // there have targets.
      Initialize();
      SetDefaults();
      CreateDevice();
    }

    public int ChannelNumber { get; private set; }
    public static string PathFormat { get; private set; }
    public virtual BandPassParameters Parameters { get; private set; }

    public virtual ViewProperty<bool> Bypass { get; private set; }
    public virtual ViewProperty<double> Gain { get; private set; }
    public virtual ViewProperty<double> Frequency { get; private set; }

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
      var cruncher = Cruncher.GetInstance();
      // Requests k plus a, b and c for each biquad; with MaxBiquad 2 that is k, a_1, b_1, c_1,
      // a_2, b_2, c_2.
      var values = new List<string> {"k"};
      for (var index = 0; index < Parameters.MaxBiquad; index++)
      {
        values.Add(string.Format("a_{0}", index + 1));
        values.Add(string.Format("b_{0}", index + 1));
        values.Add(string.Format("c_{0}", index + 1));
      }
      ExecuteReadRequest(cruncher, createPathName(ChannelNumber), values);
    }

    private void CreateActionMap()
    {
      ActionMap.TryAdd("a_1", UncrunchBypass);
      ActionMap.TryAdd("b_1", UncrunchFrequency);
      ActionMap.TryAdd("k", UncrunchGain);
    }

    private void CrunchAll()
    {
      // Result rows 0 to 3 hold a, b, c and k, and columns hold the biquads; only the first
      // column's k is written.
      var result = Cruncher.GetInstance().Calculate(new BandPassSettings(Frequency, Gain, true, Parameters.Order, Bypass, 2, Parameters.Invert, Parameters.MaxOrder));
      var a1 = CruncherEx.ToCobraNet(result[0, 0], 31);
      var b1 = CruncherEx.ToCobraNet(result[1, 0], 31);
      var c1 = CruncherEx.ToCobraNet(result[2, 0], 0);
      var k = CruncherEx.ToCobraNet(result[3, 0], 30);

      WriteDspCommand("a_1", a1, "rw");
      WriteDspCommand("b_1", b1, "rw");
      WriteDspCommand("c_1", c1, "rw");
      WriteDspCommand("k", k, "rw");

      // The second biquad is written only when MaxBiquad is exactly 2.
      if (Parameters.MaxBiquad != 2) return;

      var a2 = CruncherEx.ToCobraNet(result[0, 1], 31);
      var b2 = CruncherEx.ToCobraNet(result[1, 1], 31);
      var c2 = CruncherEx.ToCobraNet(result[2, 1], 0);

      WriteDspCommand("a_2", a2, "rw");
      WriteDspCommand("b_2", b2, "rw");
      WriteDspCommand("c_2", c2, "rw");
    }

    private void UncrunchFrequency(int value)
    {
      // Inverts the cosine encoding: a decoded 0 gives acos = π/2, so the frequency is a quarter
      // of Common.SampleRate.
      Frequency.UpdateValue = Math.Acos(CruncherEx.FromCobraNet(value, 31))*Common.SampleRate/(2*Math.PI);
    }

    private void UncrunchGain(int value)
    {
      var actualValue = Parameters.Invert
                          ? -CruncherEx.FromCobraNet(value, 30)
                          : +CruncherEx.FromCobraNet(value, 30);

      // Converts a linear factor to decibels, e.g. 0.5 gives about -6.02 dB; a zero factor gives
      // negative infinity.
      Gain.UpdateValue = Math.Log10(actualValue)*20;
    }

    private void UncrunchBypass(int value)
    {
      Bypass.UpdateValue = value == 0;
    }

    public override void StatusRead()
    {
    }
  }
}
