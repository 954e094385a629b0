/*
 * Mirrors one CobraNet transmitter's settings between the view and the device. Device replies
 * arrive as HmiMessage through Handle, which keeps only messages whose first argument names this
 * transmitter. It records raw values in the shared DspProcessor singleton and pushes converted
 * values into ViewProperty objects through UpdateValue. In the other direction, each editable
 * property is built with a Set method that formats a text command and executes it on the
 * CommandBus, and for several items a read of the same item follows. Unicast values are translated
 * between device and view form both ways, and the sub-format is derived from Resolution,
 * SampleRate and Latency through a lookup table.
 */
namespace brataVia.Features.CobraNetPage
{
    #region Using

    using System;
    using System.Linq;
    using Caliburn.Micro;
    using Device.Commands;
    using Device.DspElements;
    using Events;
    using Infrastructure;
    using Model;

    #endregion

    public class TransmitterDataView : IHandle<HmiMessage>
    {
        /// <summary>
        /// Indexed [resolution, sample rate index, latency index] and sized 3 × 2 × 3. The eighteen
        /// values are exactly those UpdateSubFormat recognises: the first plane maps back to
        /// resolution 0, the second to 1 and the third to 2. Any index outside these bounds throws
        /// IndexOutOfRangeException.
        /// </summary>
        private readonly int[,,] mGetTxSubFormat = new[,,]
                                                       {
                                                           {
                                                               {266240, 270336, 278528},
                                                               {1318912, 1327104, 1343488}
                                                           },
                                                           {
                                                               {331776, 335872, 344064},
                                                               {1384448, 1392640, 1409024}
                                                           },
                                                           {
                                                               {397312, 401408, 409600},
                                                               {1449984, 1458176, 1474560}
                                                           }
                                                       };

        public TransmitterDataView(int index)
        {
            // Transmitter is both the number written into every command and the index into the
            // DspProcessor arrays.
            Transmitter = index;
            BundleNumber = new ViewProperty<int>(SetBundleNumber);
            Priority = new ViewProperty<int>(SetPriority);
            // Active is built without a setter method and is changed only by SetActiveState.
            Active = new ViewProperty<TriStateEnum>();
            UnicastMode = new ViewProperty<int>(SetUnicastMode);
            MaxUnicastMode = new ViewProperty<int>(SetMaxUnicast);
            SubChannel1 = new ViewProperty<int>(SetSubChannel1);
            SubChannel2 = new ViewProperty<int>(SetSubChannel2);
            SubChannel3 = new ViewProperty<int>(SetSubChannel3);
            SubChannel4 = new ViewProperty<int>(SetSubChannel4);
            SubChannel5 = new ViewProperty<int>(SetSubChannel5);
            SubChannel6 = new ViewProperty<int>(SetSubChannel6);
            SubChannel7 = new ViewProperty<int>(SetSubChannel7);
            SubChannel8 = new ViewProperty<int>(SetSubChannel8);
            Resolution = new ViewProperty<int>(SetResolution);
            TxSubCount = new ViewProperty<int>(SetTxSubCount);
            // From here on this instance receives every HmiMessage on the bus and does its own
            // filtering in Handle.
            DeviceMessageBus.Subscribe(this);
        }

        public int Transmitter { get; private set; }

        public virtual ViewProperty<int> BundleNumber { get; private set; }

        public virtual ViewProperty<int> Priority { get; private set; }

        public virtual ViewProperty<TriStateEnum> Active { get; private set; }

        public virtual ViewProperty<int> UnicastMode { get; private set; }

        public virtual ViewProperty<int> MaxUnicastMode { get; private set; }

        public virtual ViewProperty<int> SubChannel1 { get; private set; }

        public virtual ViewProperty<int> SubChannel2 { get; private set; }

        public virtual ViewProperty<int> SubChannel3 { get; private set; }

        public virtual ViewProperty<int> SubChannel4 { get; private set; }

        public virtual ViewProperty<int> SubChannel5 { get; private set; }

        public virtual ViewProperty<int> SubChannel6 { get; private set; }

        public virtual ViewProperty<int> SubChannel7 { get; private set; }

        public virtual ViewProperty<int> SubChannel8 { get; private set; }

        public virtual ViewProperty<int> Resolution { get; private set; }

        public virtual ViewProperty<int> TxSubCount { get; private set; }

        /// <summary>
        /// SampleRate and Latency are plain indices into the second and third table dimensions, so
        /// they must stay within 0–1 and 0–2.
        /// </summary>
        public int SampleRate { get; set; }
        public int Latency { get; set; }

        public void Handle(HmiMessage info)
        {
            // Every case compares FirstArgument with Transmitter as text, so "3" matches
            // transmitter 3 but "03" does not. Echoes not listed here have no effect.
            switch (info.CommandEcho)
            {
                case "txBundle":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        BundleNumber.UpdateValue = UpdateBundle(info.Data);
                    }
                    break;
                case "txPriority":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        Priority.UpdateValue = UpdatePriority(info.Data);
                    }
                    break;
                case "txSubMap":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        // SecondArgument 0 to 7 selects SubChannel1 to SubChannel8, and any other
                        // number is ignored. Non-numeric text makes Convert.ToInt32 throw
                        // FormatException.
                        var subChannel = Convert.ToInt32(info.SecondArgument);

                        switch (subChannel)
                        {
                            case 0:
                                SubChannel1.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 1:
                                SubChannel2.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 2:
                                SubChannel3.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 3:
                                SubChannel4.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 4:
                                SubChannel5.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 5:
                                SubChannel6.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 6:
                                SubChannel7.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                            case 7:
                                SubChannel8.UpdateValue = UpdateSubMap(subChannel, info.Data);
                                break;
                        }
                    }
                    break;
                case "txUnicastMode":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        UnicastMode.UpdateValue = UpdateUnicastMode(info.Data);
                    }
                    break;
                case "txMaxUnicast":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        MaxUnicastMode.UpdateValue = UpdateMaxUnicastMode(info.Data);
                    }
                    break;
                case "txSubFormat":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        // Resolution is derived from the value for display, while the raw value is
                        // kept for the processor.
                        UpdateSubFormat(ConvertToInt(info.Data));
                        DspProcessor.GetInstance().TxSubFormatValue[Transmitter] = ConvertToInt(info.Data);
                    }
                    break;
                case "txSubCount":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        UpdateSubCount(ConvertToInt(info.Data));
                    }
                    break;
                case "txReceivers":
                    if (info.FirstArgument.Equals(Transmitter.ToString()))
                    {
                        SetActiveState(info.Data);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the raw value, then turns it into a two-state selector: the value 8388607 becomes
        /// 0 and every other value becomes 1. SetUnicastMode reverses this mapping.
        /// </summary>
        private int UpdateUnicastMode(string value)
        {
            var uMode = ConvertToInt(value);
            DspProcessor.GetInstance().TxUnicastValue[Transmitter] = uMode;
            return uMode == 8388607 ? 0 : 1;
        }

        /// <summary>
        /// The device value is one higher than the view's zero-based selection, so a device value
        /// of 4 shows as 3. SetMaxUnicast adds the 1 back.
        /// </summary>
        private int UpdateMaxUnicastMode(string value)
        {
            var umax = ConvertToInt(value);
            DspProcessor.GetInstance().TxMaxUnicastValue[Transmitter] = umax;
            return umax - 1;
        }

        private int UpdateBundle(string value)
        {
            var bundle = ConvertToInt(value);
            DspProcessor.GetInstance().TxBundleValue[Transmitter] = bundle;
            return bundle;
        }

        private int UpdatePriority(string value)
        {
            var priority = ConvertToInt(value);
            DspProcessor.GetInstance().TxPriorityValue[Transmitter] = priority;
            return priority;
        }

        /// <summary>
        /// Stores the raw value per transmitter and sub-channel in the two-dimensional
        /// TxSubMapValue array before handing it to the view.
        /// </summary>
        private int UpdateSubMap(int subChannel, string value)
        {
            var enabled = ConvertToInt(value);
            DspProcessor.GetInstance().TxSubMapValue[Transmitter, subChannel] = enabled;
            return enabled;
        }

        private void SetActiveState(string value)
        {
            var state = ConvertToInt(value);
            // Any positive receiver count shows Green. Zero or a negative count shows Off.
            Active.UpdateValue = state > 0 ? TriStateEnum.Green : TriStateEnum.Off;
        }

        /// <summary>
        /// Shared by Handle and SetTxSubCount, so the view and the processor copy get the same
        /// count on either path.
        /// </summary>
        private void UpdateSubCount(int value)
        {
            TxSubCount.UpdateValue = value;
            DspProcessor.GetInstance().TxSubCountValue[Transmitter] = value;
        }

        /// <summary>
        /// Maps a sub-format value back to its plane in mGetTxSubFormat. Values not in the table
        /// fall back to resolution 0.
        /// </summary>
        private void UpdateSubFormat(int value)
        {
            int resolution;
            switch (value)
            {
                case 266240:
                case 270336:
                case 278528:
                case 1318912:
                case 1327104:
                case 1343488:
                    resolution = 0;
                    break;

                case 331776:
                case 335872:
                case 344064:
                case 1384448:
                case 1392640:
                case 1409024:
                    resolution = 1;
                    break;

                case 397312:
                case 401408:
                case 409600:
                case 1449984:
                case 1458176:
                case 1474560:
                    resolution = 2;
                    break;

                default:
                    resolution = 0;
                    break;
            }

            Resolution.UpdateValue = resolution;
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for null and throws FormatException or OverflowException for
        /// text that is not a 32-bit integer. The exception propagates out of Handle.
        /// </summary>
        private static int ConvertToInt(string value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Runs when Resolution is set from the view and resends the sub-format using the stored
        /// SampleRate and Latency indices.
        /// </summary>
        private void SetResolution()
        {
            SetSubFormat(SampleRate, Latency);
        }

        public void SetSubFormat(int sampleRateIndex, int latencyIndex)
        {
            // Resolution.Value picks the plane. For example, resolution 1, sample rate index 0 and
            // latency index 2 give 344064.
            var value = mGetTxSubFormat[Resolution.Value, sampleRateIndex, latencyIndex];

            // The same value is sent to each of the eight sub-channels, 0 to 7, and then the
            // processor copy is updated once.
            foreach (var ii in Enumerable.Range(0, 8))
            {
                var command = string.Format("{0} {1} {2} {3}", "txSubFormat", Transmitter, ii, value);
                CommandBus.Execute(new SimpleHmiSetCommand(command));
            }
            DspProcessor.GetInstance().TxSubFormatValue[Transmitter] = value;
        }

        private void SetTxSubCount()
        {
            // Applied locally before the command is sent, and no read follows, so the view keeps
            // this count unless a later txSubCount reply replaces it.
            UpdateSubCount(TxSubCount.Value);
            var command = string.Format("{0} {1} {2}", "txSubCount", Transmitter, TxSubCount.Value);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
        }

        private void SetUnicastMode()
        {
            int value = 0;

            // Selector 0 sends 8388607, and selector 1 sends the maximum in device form, so
            // MaxUnicastMode 2 sends 3. Any other selector leaves value at 0.
            if (UnicastMode.Value == 0)
            {
                value = 8388607;
            }
            if (UnicastMode.Value == 1)
            {
                value = MaxUnicastMode.Value + 1;
            }
            var command = string.Format("{0} {1} {2}", "txUnicastMode", Transmitter, value);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
            DspProcessor.GetInstance().TxUnicastValue[Transmitter] = value;
        }

        private void SetMaxUnicast()
        {
            var value = MaxUnicastMode.Value + 1;
            var command = string.Format("{0} {1} {2}", "txMaxUnicast", Transmitter, value);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
            DspProcessor.GetInstance().TxMaxUnicastValue[Transmitter] = value;
            // Resends unicast mode so that, when the selector is 1, the device also receives the
            // new maximum there.
            SetUnicastMode();
        }

        private void SetBundleNumber()
        {
            // Sends the new value and then requests it back. Handle's txBundle case is where a
            // reply with that echo updates the view.
            var set = string.Format("{0} {1} {2}", "txBundle", Transmitter, BundleNumber.Value);
            var read = string.Format("{0} {1}", "txBundle", Transmitter);
            CommandBus.Execute(new SimpleHmiSetCommand(set));
            CommandBus.Execute(new SimpleHmiGetCommand(read));
        }

        private void SetPriority()
        {
            var set = string.Format("{0} {1} {2}", "txPriority", Transmitter, Priority.Value);
            var read = string.Format("{0} {1}", "txPriority", Transmitter);
            CommandBus.Execute(new SimpleHmiSetCommand(set));
            CommandBus.Execute(new SimpleHmiGetCommand(read));
        }

        private void SetSubChannel(int subChannel, int value)
        {
            // The sub-channel index comes before the value in the set command and is the last
            // argument of the read command.
            var set = string.Format("{0} {1} {2} {3}", "txSubMap", Transmitter, subChannel, value);
            var read = string.Format("{0} {1} {2}", "txSubMap", Transmitter, subChannel);
            CommandBus.Execute(new SimpleHmiSetCommand(set));
            CommandBus.Execute(new SimpleHmiGetCommand(read));
        }

        /// <summary>
        /// Each SubChannelN setter maps the one-based property to the zero-based sub-channel N − 1.
        /// </summary>
        private void SetSubChannel1()
        {
            SetSubChannel(0, SubChannel1.Value);
        }

        private void SetSubChannel2()
        {
            SetSubChannel(1, SubChannel2.Value);
        }

        private void SetSubChannel3()
        {
            SetSubChannel(2, SubChannel3.Value);
        }

        private void SetSubChannel4()
        {
            SetSubChannel(3, SubChannel4.Value);
        }

        private void SetSubChannel5()
        {
            SetSubChannel(4, SubChannel5.Value);
        }

        private void SetSubChannel6()
        {
            SetSubChannel(5, SubChannel6.Value);
        }

        private void SetSubChannel7()
        {
            SetSubChannel(6, SubChannel7.Value);
        }

        private void SetSubChannel8()
        {
            SetSubChannel(7, SubChannel8.Value);
        }
    }
}
