/*
 * A startup splash window that shows progress text. If it is closed any other way than through
 * CloseWindow, the whole application shuts down.
 */
using System.Linq;
using System.Windows;
using PanaceaLib;

namespace Panacea.Controls
{
    /// <summary>
    ///     Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();

            // With the showwindowed startup argument, the splash runs as a centred 1366 by 768
            // normal window instead of its default state.
            if (Utils.StartupArgs.AllKeys.Contains("showwindowed"))
            {
                WindowState = WindowState.Normal;
                Width = 1366;
                Height = 768;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        public void ReportProgress(string msg)
        {
            Status.Text = msg;
        }

        private void SplashScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            Common.BringWindowInFront(this);
        }

        public void CloseWindow()
        {
            // The handler is detached first so that this deliberate close does not reach
            // Application.Current.Shutdown.
            Closed -= SplashScreen_OnClosed;
            Close();
        }

        private void SplashScreen_OnClosed(object sender, System.EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
