/*
 * Shows an empty grid; the constructor's translate step and the load and unload handlers do no
 * work.
 */
using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Pages
{
    public partial class DemoPluginPage : PanaceaPage
    {
        public DemoPluginPage()
        {
            InitializeComponent();
            Translate(null, null);
        }

        private void Translate(object o, object e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
