/*
 * Page_Loaded turns on the theme manager's fullscreen, writes the time at once and starts the
 * one-second timer. Page_Unloaded stops the timer and turns fullscreen off, so the two handlers
 * must stay paired or the chrome stays hidden after the page is left.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Pages
{
    /// <summary>
    ///     The black page of the turned-off screen, with a clock if asked; a touch brings the previous page back.
    /// </summary>
    public partial class LockBlankPage : PanaceaPage
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public LockBlankPage(bool showClock)
        {
            InitializeComponent();
            clock.Visibility = showClock ? Visibility.Visible : Visibility.Collapsed;
            // The timer ticks even when the clock is collapsed; only the hidden text changes.
            _timer.Tick += (sender, args) => clock.Text = DateTime.Now.ToShortTimeString();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Host.ThemeManager.EnableFullscreen();
            clock.Text = DateTime.Now.ToShortTimeString();
            _timer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            Host.ThemeManager.DisableFullscreen();
        }

        private void Page_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Host.GoBack();
        }
    }
}
