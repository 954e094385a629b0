/*
 * Represents one automixer channel for the view, holding its priority, bypass and open state. The
 * Priority and Bypass setters store the value, raise the change notice and send it to the device
 * through the owning AutomixerViewModel's Write. The Update methods only change state and notify.
 * The owning view model calls them when the device reports a value, so a reply is shown without
 * being written back.
 */
using brataVia.Device.DspElements;
using brataVia.Model;
using Caliburn.Micro;

namespace brataVia.Features.Automixer
{
    public class AutomixerChannelViewModel : PropertyChangedBase
    {
        private readonly AutomixerViewModel mAutomixer;
        private int mPriority;
        private bool mBypass;
        private TriStateEnum mOpen;

        public AutomixerChannelViewModel(AutomixerViewModel automixer, GatedAutomixer.Channel channel)
        {
            mAutomixer = automixer;
            Channel = channel;
            // Names are one-based: a channel with Index 0 shows as "1".
            ChannelName = (channel.Index + 1).ToString();
        }

        public GatedAutomixer.Channel Channel { get; private set; }

        public string ChannelName { get; private set; }

        public int Priority
        {
            get { return mPriority; }
            set
            {
                // The mixer's Priority summary is not rebuilt here; it changes only when the
                // device's priority reply is handled.
                UpdatePriority(value);
                mAutomixer.Write(Channel.DspPriority, value);
            }
        }

        public bool Bypass
        {
            get { return mBypass; }
            set
            {
                UpdateBypass(value);
                // Sent as 1 or 0; the owner reads a reply as bypassed only when it is exactly 1.
                mAutomixer.Write(Channel.DspBypass, value ? 1 : 0);
            }
        }

        public TriStateEnum Open
        {
            get { return mOpen; }
        }

        public void UpdatePriority(int value)
        {
            mPriority = value;
            NotifyOfPropertyChange(() => Priority);
        }

        public void UpdateBypass(bool value)
        {
            mBypass = value;
            NotifyOfPropertyChange(() => Bypass);
        }

        public void UpdateOpen(int value)
        {
            // Any nonzero reply, such as 2, shows Green; only 0 shows Off.
            mOpen = value != 0 ? TriStateEnum.Green : TriStateEnum.Off;
            NotifyOfPropertyChange(() => Open);
        }
    }
}
