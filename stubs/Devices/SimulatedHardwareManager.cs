// Stand-in for the terminal's hardware board (handset, LED, ringer): this machine has none, so the
// three are kept as state. Setting HandsetState (or LiftHandset/PutDownHandset) raises
// HandsetStateChanged as the board would.
using System;
using PanaceaLib.Hardware;

namespace Devices
{
    public class SimulatedHardwareManager : IHardwareManager
    {
        private readonly object _lock = new object();
        private HardwareStatus _handsetState = HardwareStatus.Good;

        public event EventHandler<HardwareStatus> HandsetStateChanged;

        /// <summary>
        /// Good while the handset is on its cradle.
        /// </summary>
        public HardwareStatus HandsetState
        {
            get { return _handsetState; }
            set
            {
                lock (_lock)
                {
                    if (_handsetState == value) return;
                    _handsetState = value;
                }
                OnHandsetStateChanged(value);
            }
        }

        public HardwareStatus LedState { get; set; }

        public bool IsRinging { get; private set; }

        public void LiftHandset()
        {
            HandsetState = HardwareStatus.Bad;
        }

        public void PutDownHandset()
        {
            HandsetState = HardwareStatus.Good;
        }

        public void StartRinging()
        {
            IsRinging = true;
        }

        public void StopRinging()
        {
            IsRinging = false;
        }

        protected virtual void OnHandsetStateChanged(HardwareStatus state)
        {
            var handler = HandsetStateChanged;
            if (handler != null)
            {
                handler(this, state);
            }
        }
    }
}
