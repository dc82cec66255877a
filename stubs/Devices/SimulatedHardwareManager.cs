// Stand-in for the terminal's hardware board (handset, LED, ringer): this machine has none, so the
// handset stays on its cradle (Good) and never changes, the LED is kept as state and the ringer is silent.
using System;
using PanaceaLib.Hardware;

namespace Devices
{
    public class SimulatedHardwareManager : IHardwareManager
    {
        public event EventHandler<HardwareStatus> HandsetStateChanged
        {
            add { }
            remove { }
        }

        public HardwareStatus HandsetState
        {
            get { return HardwareStatus.Good; }
        }

        public HardwareStatus LedState { get; set; }

        public void StartRinging()
        {
        }

        public void StopRinging()
        {
        }
    }
}
