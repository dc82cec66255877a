using System.Linq;
using Devices;
using PanaceaLib.Hardware;
using Xunit;

namespace Panacea.Tests
{
    public class CardReaderTests
    {
        [Fact]
        public void SimulatedTapRaisesCardConnectedFromAListedReader()
        {
            var manager = new RFIDReaderManager(Readers.FromArgument("SimulatedCardReader,SimulatedWristbandReader"));
            object connectedSender = null;
            string connectedCard = null;
            string disconnectedCard = null;
            manager.CardConnected += (sender, card) =>
            {
                connectedSender = sender;
                connectedCard = card;
            };
            manager.CardDisconnected += (sender, card) => disconnectedCard = card;

            manager.SimulateCardTap("04A1B2C3");

            Assert.Equal(new[] { "SimulatedCardReader", "SimulatedWristbandReader" },
                         manager.AllReaders.Select(r => r.GetType().Name));
            Assert.Equal("04A1B2C3", connectedCard);
            Assert.Contains(connectedSender, manager.AllReaders);
            Assert.Equal("04A1B2C3", disconnectedCard);
        }

    }
}
