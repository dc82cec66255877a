/*
 * Shared window and page types. BoundWindow lays a dimmed overlay over another window and tracks
 * that window's position and size. NonFocusableWindow is a topmost window that Windows does not
 * activate.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace PanaceaLib.Controls
{
    public enum KeyboardTypes
    {
        Standard,
        Numeric,
        Date
    }

    /// <summary>
    ///     The base of the program's pages.
    /// </summary>
    public class PanaceaPage : UserControl
    {
    }

    /// <summary>
    ///     A window laid over the main window (or over the window it is given), following its place and size.
    /// </summary>
    public class BoundWindow : Window
    {
        private readonly Window _window;

        public BoundWindow() : this(Application.Current?.MainWindow)
        {
        }

        public BoundWindow(Window window)
        {
            _window = window;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            // Black at alpha 0x60, a translucent shade over the covered window.
            Background = new SolidColorBrush(Color.FromArgb(0x60, 0, 0, 0));
            if (window == null)
                return;
            window.LocationChanged += Follow;
            window.SizeChanged += Follow;
            window.StateChanged += Follow;
            // Setting Owner and the first placement wait for SourceInitialized, when this window
            // has a handle. Being owned keeps the overlay above the covered window.
            SourceInitialized += (sender, args) =>
            {
                Owner = window;
                Follow(sender, args);
            };
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_window == null)
                return;
            // Detaches from the followed window so that it stops moving the closed overlay and no
            // longer holds a reference to it.
            _window.LocationChanged -= Follow;
            _window.SizeChanged -= Follow;
            _window.StateChanged -= Follow;
        }

        private void Follow(object sender, EventArgs e)
        {
            var source = PresentationSource.FromVisual(_window);
            if (source == null)
                return;
            // PointToScreen returns device pixels, while Left and Top take device-independent
            // units. At 150% scaling, a corner at 300 device pixels becomes 200.
            var topLeft = source.CompositionTarget.TransformFromDevice.Transform(_window.PointToScreen(new Point(0, 0)));
            Left = topLeft.X;
            Top = topLeft.Y;
            Width = _window.ActualWidth;
            Height = _window.ActualHeight;
        }
    }

    /// <summary>
    ///     A window that never takes the focus, so the windowed keyboard types into the focused box.
    /// </summary>
    public class NonFocusableWindow : Window
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        public NonFocusableWindow()
        {
            Topmost = true;
            ShowActivated = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var handle = new WindowInteropHelper(this).Handle;
            // Adds WS_EX_NOACTIVATE to the existing extended style once the handle exists, so
            // clicking the window leaves the focus where it was.
            SetWindowLong(handle, GWL_EXSTYLE, GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
