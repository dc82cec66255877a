/*
 * Keeps the kb keyboard in a window that is hidden instead of closed, so one instance can be shown
 * again; close requests and kb's Hide event both just hide it.
 */
using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Controls
{
    /// <summary>
    /// Interaction logic for WindowedKeyboard.xaml
    /// </summary>
    public partial class WindowedKeyboard : NonFocusableWindow
    {
        public WindowedKeyboard()
        {
            InitializeComponent();
            kb.Hide += (sender, args) => Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception while passing Host.InputLanguages is swallowed, so the window
                // still loads without them.
                kb.SetLanguages(Host.InputLanguages);
            }
            catch { }
        }

        private void WindowedKeyboard_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
