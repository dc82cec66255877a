using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;

namespace Panacea.Pages
{
    /// <summary>
    ///     The lock screen for a guest, shown as a fullscreen popup: a touch unlocks.
    /// </summary>
    public partial class LockPage : PanaceaPage
    {
        public LockPage()
        {
            InitializeComponent();
        }

        public IPopup Popup { get; set; }

        private void Unlock_Click(object sender, RoutedEventArgs e)
        {
            Host.ThemeManager.HidePopup(Popup);
        }
    }
}
