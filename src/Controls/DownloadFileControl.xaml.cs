/*
 * Window with a public progress bar and a Cancel button. Clicking the button raises the Cancel
 * event. The window itself neither closes nor stops anything.
 */
namespace Panacea.Controls
{
    using PanaceaLib.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DownloadFileControl.xaml
    /// </summary>
    public partial class DownloadFileControl : BoundWindow
    {
        public event EventHandler Cancel;

        public DownloadFileControl()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers, the click does nothing.
            if(Cancel != null)
            {
                Cancel(this, EventArgs.Empty);
            }
        }
    }
}
