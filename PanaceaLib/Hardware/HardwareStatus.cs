/*
 * Good or bad state reported for the handset and the LED.
 */
namespace PanaceaLib.Hardware
{
    public enum HardwareStatus
    {
        Good,
        Bad
    }
}
