// Stand-in for a card reader: no reader is attached to this machine, so cards arrive only through
// SimulateCardTap (the tap-card window, the developer page, tests).
using PanaceaLib.Hardware;

namespace Devices
{
    public class SimulatedCardReader : RFIDReaderBase
    {
    }
}
