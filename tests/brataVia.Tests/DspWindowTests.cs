using System;
using brataVia.Device;
using brataVia.Features.MainDspPage;
using Caliburn.Micro;

namespace brataVia.Tests
{
    /// <summary>
    /// The DSP window as the window manager shows it: connected, activated, and closed after each test.
    /// </summary>
    public abstract class DspWindowTests : IDisposable
    {
        protected readonly Cruncher mCruncher = Cruncher.GetInstance();
        protected readonly MainDspViewModel mDsp = new MainDspViewModel();

        protected DspWindowTests()
        {
            // Connects before activating so the reads made on activation reach the device.
            Rig.Connect();
            ((IScreen)mDsp).Activate();
        }

        public void Dispose()
        {
            ((IScreen)mDsp).Deactivate(true);
        }

        /// <summary>
        /// Leaves the page for another one for longer than any page polls, then shows it again.
        /// </summary>
        protected void ShowAgain(IScreen page)
        {
            // Input Mute is the page used to step away. Calling this while Input Mute itself is
            // shown would not leave it.
            mDsp.ShowInputMute();
            Rig.Pump(1500);
            mDsp.ActivateItem(page);
        }
    }
}
