using System;

namespace PanaceaLib.Hardware
{
    /// <summary>
    /// The terminal's own hardware: the handset (Good while on its cradle), the LED and the ringer.
    /// </summary>
    public interface IHardwareManager
    {
        HardwareStatus HandsetState { get; }

        event EventHandler<HardwareStatus> HandsetStateChanged;

        HardwareStatus LedState { get; set; }

        void StartRinging();

        void StopRinging();
    }
}
