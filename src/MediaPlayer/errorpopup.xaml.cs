/*
 * Code-behind for an error popup page; its constructor does nothing beyond loading the
 * markup-defined layout.
 */
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.MediaPlayer
{
    /// <summary>
    /// Interaction logic for ErrorPopup.xaml
    /// </summary>
    public partial class ErrorPopup : PanaceaPage 
    {
        public ErrorPopup()
        {
            InitializeComponent();
        }
    }
}
