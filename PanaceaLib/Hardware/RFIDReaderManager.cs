using System;
using System.Collections.Generic;
using System.Linq;

namespace PanaceaLib.Hardware
{
    /// <summary>
    /// All the terminal's card readers behind one pair of events; the sender of each event is the
    /// reader that saw the card.
    /// </summary>
    public class RFIDReaderManager
    {
        public RFIDReaderManager(IEnumerable<RFIDReaderBase> readers)
        {
            AllReaders = (readers ?? Enumerable.Empty<RFIDReaderBase>()).Where(r => r != null).ToList();
            foreach (var reader in AllReaders)
            {
                reader.CardConnected += Reader_CardConnected;
                reader.CardDisconnected += Reader_CardDisconnected;
            }
        }

        public List<RFIDReaderBase> AllReaders { get; private set; }

        public event EventHandler<string> CardConnected;

        public event EventHandler<string> CardDisconnected;

        /// <summary>
        /// A simulated tap of the card on the first listed reader (nothing when there is none).
        /// </summary>
        public void SimulateCardTap(string card)
        {
            var reader = AllReaders.FirstOrDefault();
            if (reader != null)
            {
                reader.SimulateCardTap(card);
            }
        }

        protected virtual void OnCardConnected(RFIDReaderBase reader, string card)
        {
            var handler = CardConnected;
            if (handler != null)
            {
                handler(reader, card);
            }
        }

        protected virtual void OnCardDisconnected(RFIDReaderBase reader, string card)
        {
            var handler = CardDisconnected;
            if (handler != null)
            {
                handler(reader, card);
            }
        }

        private void Reader_CardConnected(object sender, string card)
        {
            OnCardConnected((RFIDReaderBase)sender, card);
        }

        private void Reader_CardDisconnected(object sender, string card)
        {
            OnCardDisconnected((RFIDReaderBase)sender, card);
        }
    }
}
