using System.Windows;

namespace Panacea.Pages.Windows
{
    /// <summary>
    ///     Interaction logic for TapCardWindow.xaml
    /// </summary>
    public partial class TapCardWindow
    {
        public TapCardWindow()
        {
            InitializeComponent();
        }

        private void SimulateCardTap_OnClick(object sender, RoutedEventArgs e)
        {
            PanaceaLib.Host.RFIDReaders.SimulateCardTap(simulatedCard.Text);
        }
    }
}
