/*
 * Mirrors one receiver's bundle number, priority, active status and eight sub-channel mappings
 * from the device, and sends user edits back. Incoming HmiMessage echoes arrive through Handle,
 * which filters on the receiver index and parses the text. It then writes the number into the
 * shared DspProcessor arrays and into the matching property's UpdateValue. Edits go the other way:
 * each ViewProperty is built with a setter method that reads its Value, sends a set command
 * followed by a get command for the same item, and records the value in DspProcessor. Subscribing
 * in the constructor makes every instance receive every device message.
 */
using System;
using Caliburn.Micro;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;

namespace brataVia.Features.CobraNetPage
{
    public class ReceiverDataView : IHandle<HmiMessage>
    {
        /// <summary>
        /// The index is both the receiver number in commands and echoes and the row in
        /// DspProcessor's Rx arrays, so it must lie within those arrays' bounds.
        /// </summary>
        public ReceiverDataView(int index)
        {
            Receiver = index;
            BundleNumber = new ViewProperty<int>(SetBundleNumber);
            Priority = new ViewProperty<int>(SetPriority);
            // Active gets no setter callback because the device only reports status; nothing here
            // sends it.
            Active = new ViewProperty<TriStateEnum>();
            SubChannel1 = new ViewProperty<int>(SetSubChannel1);
            SubChannel2 = new ViewProperty<int>(SetSubChannel2);
            SubChannel3 = new ViewProperty<int>(SetSubChannel3);
            SubChannel4 = new ViewProperty<int>(SetSubChannel4);
            SubChannel5 = new ViewProperty<int>(SetSubChannel5);
            SubChannel6 = new ViewProperty<int>(SetSubChannel6);
            SubChannel7 = new ViewProperty<int>(SetSubChannel7);
            SubChannel8 = new ViewProperty<int>(SetSubChannel8);
            DeviceMessageBus.Subscribe(this);
        }

        public int Receiver { get; private set; }
        public virtual ViewProperty<int> BundleNumber { get; private set; }
        public virtual ViewProperty<int> Priority { get; private set; }
        public virtual ViewProperty<TriStateEnum> Active { get; private set; }
        public virtual ViewProperty<int> SubChannel1 { get; private set; }
        public virtual ViewProperty<int> SubChannel2 { get; private set; }
        public virtual ViewProperty<int> SubChannel3 { get; private set; }
        public virtual ViewProperty<int> SubChannel4 { get; private set; }
        public virtual ViewProperty<int> SubChannel5 { get; private set; }
        public virtual ViewProperty<int> SubChannel6 { get; private set; }
        public virtual ViewProperty<int> SubChannel7 { get; private set; }
        public virtual ViewProperty<int> SubChannel8 { get; private set; }

        public void Handle(HmiMessage info)
        {
            // Messages for other receivers are skipped by comparing FirstArgument with the
            // receiver index as text, so receiver 3 reacts only to echoes whose first argument is
            // "3".
            switch (info.CommandEcho)
            {
                case "rxBundle":
                    if (info.FirstArgument.Equals(Receiver.ToString()))
                        BundleNumber.UpdateValue = UpdateBundle(info.Data);
                    break;
                case "rxPriority":
                    if (info.FirstArgument.Equals(Receiver.ToString()))
                        Priority.UpdateValue = UpdatePriority(info.Data);
                    break;
                case "rxStatus":
                    if (info.FirstArgument.Equals(Receiver.ToString()))
                        SetActiveState(info.Data);
                    break;
                case "rxSubMap":
                    if (info.FirstArgument.Equals(Receiver.ToString()))
                    {
                        // The protocol's sub-channel index starts at zero while the properties are
                        // numbered from one, so index 0 updates SubChannel1 and index 7 updates
                        // SubChannel8, and any other index is ignored. Convert.ToInt32 throws on
                        // text that is not a number.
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
            }
        }

        /// <summary>
        /// Parses the device value, caches it in DspProcessor under this receiver and returns it
        /// for display. The setters also call it so the cache matches what was sent.
        /// </summary>
        private int UpdateBundle(string value)
        {
            var parsed = Convert.ToInt32(value);
            DspProcessor.GetInstance().RxBundleValue[Receiver] = parsed;
            return parsed;
        }

        private int UpdatePriority(string value)
        {
            var parsed = Convert.ToInt32(value);
            DspProcessor.GetInstance().RxPriorityValue[Receiver] = parsed;
            return parsed;
        }

        private int UpdateSubMap(int subChannel, string value)
        {
            var parsed = Convert.ToInt32(value);
            DspProcessor.GetInstance().RxSubMapValue[Receiver, subChannel] = parsed;
            return parsed;
        }

        /// <summary>
        /// Any count above zero shows green, and zero or below turns the LED off. This status is
        /// not cached in DspProcessor.
        /// </summary>
        private void SetActiveState(string value)
        {
            var parsed = Convert.ToInt32(value);
            Active.UpdateValue = parsed > 0 ? TriStateEnum.Green : TriStateEnum.Off;
        } 
        
        /// <summary>
        /// Sends the set command and then requests the same item, so the device's echo comes back
        /// through Handle and refreshes UpdateValue. For receiver 2 and value 5 the commands are
        /// 'rxBundle 2 5' and 'rxBundle 2'.
        /// </summary>
        private void SetBundleNumber()
        {
            var receiver = Receiver.ToString();
            var value = BundleNumber.Value.ToString();
            var command = string.Format("{0} {1} {2}", "rxBundle", receiver, value);
            var echo = string.Format("{0} {1}", "rxBundle", receiver);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
            CommandBus.Execute(new SimpleHmiGetCommand(echo));
            UpdateBundle(value);
            
        }

        private void SetPriority()
        {
            var receiver = Receiver.ToString();
            var value = Priority.Value.ToString();
            var command = string.Format("{0} {1} {2}", "rxPriority", receiver, value);
            var echo = string.Format("{0} {1}", "rxPriority", Receiver);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
            CommandBus.Execute(new SimpleHmiGetCommand(echo));
            UpdatePriority(value);
        }

        /// <summary>
        /// Shared by the eight sub-channel setters. For receiver 1, sub-channel 3 and value 12 it
        /// sends 'rxSubMap 1 3 12' and then requests 'rxSubMap 1 3'.
        /// </summary>
        private void SetSubChannel(int subChannel, int value)
        {
            var receiver = Receiver.ToString();
            var val = value.ToString();
            var command = string.Format("{0} {1} {2} {3}", "rxSubMap", receiver, subChannel, val);
            var echo = string.Format("{0} {1} {2}", "rxSubMap", Receiver, subChannel);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
            CommandBus.Execute(new SimpleHmiGetCommand(echo));
            UpdateSubMap(subChannel,val);
        }

        /// <summary>
        /// Each wrapper passes its zero-based protocol index, which is one less than the property's
        /// number.
        /// </summary>
        private void SetSubChannel1()
        {
            SetSubChannel(0,SubChannel1.Value);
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
