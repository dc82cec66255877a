// Stand-in for a second kind of card reader (patient wristbands), so that a terminal can list two
// readers; like SimulatedCardReader, it sees only simulated taps.
namespace Devices
{
    public class SimulatedWristbandReader : SimulatedCardReader
    {
    }
}
