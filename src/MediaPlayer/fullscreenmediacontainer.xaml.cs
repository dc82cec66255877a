/*
 * Shows media content in fullscreen. While the page is loaded, it hides the mouse cursor, switches
 * the theme into fullscreen mode and checks every two seconds whether its grid still holds
 * anything. Once the grid is empty, the page navigates back. Unloading reverses each of these
 * steps and empties the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PanaceaLib;
using PanaceaLib.Components;
using PanaceaLib.Controls;

namespace Panacea.MediaPlayer
{
    /// <summary>
    /// Interaction logic for FullscreenMediaContainer.xaml
    /// </summary>
    public partial class FullscreenMediaContainer : PanaceaPage
    {
        private readonly DispatcherTimer _checker;

        public FullscreenMediaContainer()
        {
            InitializeComponent();

            _checker =new DispatcherTimer{Interval = TimeSpan.FromSeconds(2)};
            _checker.Tick += _checker_Tick;
        }

        private void _checker_Tick(object sender, EventArgs e)
        {
            // With nothing left to show, the page leaves rather than staying on a blank fullscreen
            // view.
            if (mainGrid.Children.Count==0)
               Host.GoBack();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _checker.Start();
            System.Windows.Forms.Cursor.Hide();
            Host.ThemeManager.EnableFullscreen();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _checker.Stop();
            System.Windows.Forms.Cursor.Show();
            Host.ThemeManager.DisableFullscreen();
            // Because the grid is cleared here, a later load starts empty and goes back on the
            // first tick unless content is added within two seconds.
            mainGrid.Children.Clear();
        }
    }
}
