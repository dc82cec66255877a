using System;

namespace PanaceaLib.Hardware
{
    /// <summary>
    /// A card reader. A reader raises CardConnected with the card's id when a card is tapped or
    /// laid on it, and CardDisconnected with the same id when the card is taken away.
    /// </summary>
    public abstract class RFIDReaderBase
    {
        public event EventHandler<string> CardConnected;

        public event EventHandler<string> CardDisconnected;

        /// <summary>
        /// A simulated tap of the card: CardConnected, then CardDisconnected.
        /// </summary>
        public virtual void SimulateCardTap(string card)
        {
            OnCardConnected(card);
            OnCardDisconnected(card);
        }

        protected virtual void OnCardConnected(string card)
        {
            var handler = CardConnected;
            if (handler != null)
            {
                handler(this, card);
            }
        }

        protected virtual void OnCardDisconnected(string card)
        {
            var handler = CardDisconnected;
            if (handler != null)
            {
                handler(this, card);
            }
        }
    }
}
