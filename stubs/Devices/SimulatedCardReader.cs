// Stand-in for a card reader: no reader is attached to this machine, so cards arrive only through
// SimulateCardTap (the tap-card window, the developer page, tests) or Lay/Remove.
using PanaceaLib.Hardware;

namespace Devices
{
    public class SimulatedCardReader : RFIDReaderBase
    {
        /// <summary>
        /// The card lying on the reader, or null.
        /// </summary>
        public string CurrentCard { get; private set; }

        /// <summary>
        /// Lays a card on the reader (taking away the one there first).
        /// </summary>
        public void Lay(string card)
        {
            Remove();
            CurrentCard = card;
            OnCardConnected(card);
        }

        public void Remove()
        {
            var card = CurrentCard;
            if (card == null) return;
            CurrentCard = null;
            OnCardDisconnected(card);
        }
    }
}
