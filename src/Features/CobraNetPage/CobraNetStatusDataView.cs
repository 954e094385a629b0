/*
 * Keeps CobraNet status view properties in step with device replies, matched by their echoed
 * command name. The error count is shown relative to the first count received after start or after
 * ClearErrorCount. Status and link appear as LEDs that are green when the value is nonzero. The
 * conductor priority is written to the device through its property callback, and both that write
 * and device replies copy the value into the DspProcessor singleton.
 */
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Events;
using brataVia.Infrastructure;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features.CobraNetPage
{
    public class CobraNetStatusDataView : IHandle<HmiMessage>
    {
        /// <summary>
        /// False until the first errorCount reply after construction or ClearErrorCount. That reply
        /// becomes the baseline.
        /// </summary>
        bool mCountErrors;
        int mInitialErrorCount;

        public CobraNetStatusDataView()
        {
            ErrorCount = new ViewProperty<int>();
            LastErrorCode = new ViewProperty<int>();
            ConductorPriority = new ViewProperty<int>(SetConductorPriority);
            ConductorStatus = new ViewProperty<TriStateEnum>();
            Link = new ViewProperty<TriStateEnum>();
            // Subscribing before GetErrors ensures the handler is already registered when replies
            // to the initial request arrive.
            DeviceMessageBus.Subscribe(this);
            GetErrors();
        }

        public virtual ViewProperty<int> ErrorCount { get; private set; }
        public virtual ViewProperty<int> LastErrorCode { get; private set; }
        public virtual ViewProperty<int> ConductorPriority { get; private set; }
        public virtual ViewProperty<TriStateEnum> ConductorStatus { get; private set; }
        public virtual ViewProperty<TriStateEnum> Link { get; private set; }

        public void Handle(HmiMessage info)
        {
            switch (info.CommandEcho)
            {
                case "errorCode":
                    SetPropertyValue(LastErrorCode, info.Data.ToInt());
                    break;
                case "errorCount":
                    SetPropertyValue(ErrorCount, ProcessErrorCount(info.Data.ToInt()));
                    break;
                case "conductorPriority":
                    SetPropertyValue(ConductorPriority, UpdateConductorPriority(info.Data));
                    break;
                case "conductorStatus":
                    SetPropertyValue(ConductorStatus, info.Data.ToInt(), TriStateEnum.Green);
                    break;
                case "linkStatus":
                    SetPropertyValue(Link, info.Data.ToInt(), TriStateEnum.Green);
                    break;
            }
        }

        /// <summary>
        /// For example, a first reply of 12 sets the baseline and shows 0, and a later 15 shows 3.
        /// </summary>
        int ProcessErrorCount(int value)
        {
            if (!mCountErrors)
            {
                mInitialErrorCount = value;
                mCountErrors = true;
            }
            return value - mInitialErrorCount;
        }

        static void SetPropertyValue(ViewProperty<int> property, int i)
        {
            property.UpdateValue = i;
        }

        /// <summary>
        /// Any nonzero value shows trueState; zero shows Off.
        /// </summary>
        static void SetPropertyValue(ViewProperty<TriStateEnum> property, int i, TriStateEnum trueState)
        {
            property.UpdateValue = i != 0 ? trueState : TriStateEnum.Off;
        }

        /// <summary>
        /// Sends "conductorPriority &lt;value&gt;" to the device and mirrors the value into
        /// DspProcessor. The returned int is ignored because the property already holds it.
        /// </summary>
        void SetConductorPriority()
        {
            var priorityValue = ConductorPriority.Value.ToString();
            var command = string.Format("{0} {1}", "conductorPriority", priorityValue);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
            UpdateConductorPriority(priorityValue);
        }

        /// <summary>
        /// Throws FormatException on non-numeric text. It serves both device replies and local
        /// changes, so DspProcessor is updated either way.
        /// </summary>
        static int UpdateConductorPriority(string value)
        {
            var priority = System.Convert.ToInt32(value);
            DspProcessor.GetInstance().ConductorPriorityValue = priority;
            return priority;
        }

        /// <summary>
        /// Clearing the flag makes the next errorCount reply the new baseline, so the shown count
        /// restarts at zero. No command is sent to the device.
        /// </summary>
        public void ClearErrorCount()
        {
            mCountErrors = false;
            LastErrorCode.Value = 0;
            ErrorCount.Value = 0;
        }

        public void GetErrors()
        {
            CommandBus.Execute(new ErrorCodeCommand(), new ErrorCountCommand());
        }
    }
}
