/*
 * Backs the CobraNet page: it builds status views for four transmitters and eight receivers,
 * subscribes to device messages and polls the device through the command bus. Replies arrive in
 * Handle, which decodes the mode-rate word into SampleRate and Latency indices and the bridge word
 * into the Local and Bridged lights. When the user changes SampleRate or Latency, their change
 * action encodes the pair back into a mode-rate word and sends it. The decoding in
 * UpdateSampleRate and UpdateLatency and the table mGetModeRateControl must therefore stay
 * inverses of each other.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features.CobraNetPage
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class ViewModel : IHandle<HmiMessage>
  {
    private const int InitialPollWait = 250;
    private const int PollTime = 8000;

    private readonly TimedActionExecutor mPoller;

    private int mTotalReceivers;

    private int mTotalTransmitters;

    /// <summary>
    /// Rows are the SampleRate index (0 or 1) and columns the Latency index (0 to 2); e.g. [1, 2]
    /// is 1793, which UpdateSampleRate and UpdateLatency decode back to 1 and 2.
    /// </summary>
    private readonly int[,] mGetModeRateControl = {{1024, 1280, 1536}, {1281, 1537, 1793}};

    public ViewModel()
    {
      // Initialize must run first: it creates the collections and properties the poller's callback
      // reads, subscribes to the bus and sends setup command 3.
      Initialize(4, 8);
      mPoller = new TimedActionExecutor(GetUpdatedValues, PollTime, InitialPollWait);
      mPoller.SetStateToExecute();
    }

    public ViewProperty<int> Latency { get; private set; }
    public ViewProperty<int> SampleRate { get; private set; }

    public ObservableCollection<TransmitterDataView> TransmitterData { get; private set; }
    public ObservableCollection<ReceiverDataView> ReceiverData { get; private set; }
    public CobraNetStatusDataView CobraNetStatusData { get; private set; }
    public ViewProperty<TriStateEnum> TxLink { get; private set; }
    public ViewProperty<TriStateEnum> RxLink { get; private set; }
    public ViewProperty<TriStateEnum> Local { get; private set; }
    public ViewProperty<TriStateEnum> Bridged { get; private set; }

    public void Handle(HmiMessage info)
    {
      switch (info.CommandEcho)
      {
        case "modeRateControl":
        {
          // Writing through UpdateValue does not run the SetModeRateControl action, so an echoed
          // value is shown without being sent back; a non-numeric payload makes Convert.ToInt32
          // throw.
          var value = ConvertToInt(info.Data);
          UpdateSampleRate(value);
          UpdateLatency(value);
          SetModeRate(value);
        }
          break;
        case "rs485Bridge":
        {
          var value = ConvertToInt(info.Data);
          UpdateBridgeState(value);
        }
          break;
      }
    }

    public void TransmitterUpdate()
    {
      CommandBus.Execute(new CobraNetSetupCommand(2));
    }

    public void ReceiverUpdate()
    {
      CommandBus.Execute(new CobraNetSetupCommand(1));
    }

    public void ResetErrors()
    {
      CobraNetStatusData.ClearErrorCount();
    }

    /// <summary>
    /// Moves the poller to its closing state; nothing in this class returns it to executing.
    /// </summary>
    public void DisableTimer()
    {
      mPoller.SetStateToClose();
    }

    public void Initialize(int transmitterCount, int receiverCount)
    {
      mTotalTransmitters = transmitterCount;
      mTotalReceivers = receiverCount;

      CobraNetStatusData = new CobraNetStatusDataView();
      TransmitterData = new ObservableCollection<TransmitterDataView>();
      ReceiverData = new ObservableCollection<ReceiverDataView>();

      Latency = new ViewProperty<int>(SetModeRateControl);
      SampleRate = new ViewProperty<int>(SetModeRateControl);

      TxLink = new ViewProperty<TriStateEnum>();
      RxLink = new ViewProperty<TriStateEnum>();
      Local = new ViewProperty<TriStateEnum>();
      Bridged = new ViewProperty<TriStateEnum>();

      for (var ii = 0; ii < transmitterCount; ii++) TransmitterData.Add(new TransmitterDataView(ii));
      for (var ii = 0; ii < receiverCount; ii++) ReceiverData.Add(new ReceiverDataView(ii));

      DeviceMessageBus.Subscribe(this);

      CommandBus.Execute(new CobraNetSetupCommand(3));
    }

    private static int ConvertToInt(string value)
    {
      return Convert.ToInt32(value);
    }

    private void UpdateBridgeState(int value)
    {
      // 0 lights Local, 2 lights Bridged, and any other value turns both off.
      switch (value)
      {
        case 0:
          SetBridgeStateToLocal();
          break;
        case 2:
          SetBridgeStateToBridged();
          break;
        default:
          SetBridgeStateToOff();
          break;
      }
    }

    private void SetBridgeStateToLocal()
    {
      Bridged.UpdateValue = TriStateEnum.Off;
      Local.UpdateValue = TriStateEnum.Green;
    }

    private void SetBridgeStateToBridged()
    {
      Bridged.UpdateValue = TriStateEnum.Green;
      Local.UpdateValue = TriStateEnum.Off;
    }

    private void SetBridgeStateToOff()
    {
      Bridged.UpdateValue = TriStateEnum.Off;
      Local.UpdateValue = TriStateEnum.Off;
    }

    private void UpdateSampleRate(int value)
    {
      // Only 1281, 1537 and 1793 map to index 1; a value outside the table, e.g. 1000, gives
      // SampleRate 0 and Latency 0.
      SampleRate.UpdateValue = value == 1281 || value == 1537 || value == 1793 ? 1 : 0;
      UpdateTransmitterSampleRateInformation();
    }

    private void UpdateLatency(int value)
    {
      Latency.UpdateValue = value == 1280 || value == 1537 ? 1 : value == 1536 || value == 1793 ? 2 : 0;
      UpdateTransmitterSampleRateInformation();
    }

    private void UpdateTransmitterSampleRateInformation()
    {
      // Runs after each of the two decodes, so the first pass copies a stale Latency and the
      // second leaves every transmitter with the matching pair.
      for (var index=0; index < mTotalTransmitters; index ++)
      {
        TransmitterData[index].SampleRate = SampleRate.Value;
        TransmitterData[index].Latency = Latency.Value;
      }
    }

    private static void SetModeRate(int value)
    {
      DspProcessor.GetInstance().ModeRateControlValue = value;
    }

    private void SetModeRateControl()
    {
      // Runs from the Value setter of SampleRate or Latency; both convert implicitly to int to
      // index the table, e.g. SampleRate 0 and Latency 1 give 1280, sent as "modeRateControl
      // 1280".
      var valueToSet = mGetModeRateControl[SampleRate, Latency];

      SetModeRate(valueToSet);

      foreach (var index in Enumerable.Range(0, mTotalTransmitters))
        TransmitterData[index].SetSubFormat(SampleRate, Latency);

      var message = string.Format("{0} {1}", "modeRateControl", valueToSet);
      CommandBus.Execute(new SimpleHmiSetCommand(message));
    }

    public void GetUpdatedValues()
    {
      // Each poll asks for every receiver's status and every transmitter's receivers, then for the
      // bridge state, the error counts and setup command 0.
      var getReceiverChannels = from ii in Enumerable.Range(0, mTotalReceivers)
                                select string.Format("rxStatus {0}", ii);

      foreach (var value in getReceiverChannels)
        CommandBus.Execute(new SimpleHmiGetCommand(value));

      var getTransmitterChannels = from ii in Enumerable.Range(0, mTotalTransmitters)
                                   select string.Format("txReceivers {0}", ii);

      foreach (var value in getTransmitterChannels)
        CommandBus.Execute(new SimpleHmiGetCommand(value));

      CommandBus.Execute(new Rs485BridgeCommand());
      CobraNetStatusData.GetErrors();
      CommandBus.Execute(new CobraNetSetupCommand(0));
      // The link lights are derived from whatever Active values the views hold when this line is
      // reached.
      UpdateTxLink();
      UpdateRxLink();
    }

    private void UpdateTxLink()
    {
      // TxLink turns Green when at least one transmitter is Active Green, otherwise Off;
      // UpdateRxLink does the same over the receivers.
      var active = TransmitterData.Where(f => f.Active.Value == TriStateEnum.Green).ToList();
      var value = active.Count > 0;

      SetLinkState(TxLink, value);
    }

    private void UpdateRxLink()
    {
      var active = ReceiverData.Where(f => f.Active.Value == TriStateEnum.Green).ToList();
      var value = active.Count > 0;

      SetLinkState(RxLink, value);
    }

    private static void SetLinkState(ViewProperty<TriStateEnum> property, bool state)
    {
      property.UpdateValue = state ? TriStateEnum.Green : TriStateEnum.Off;
    }
  }
}
