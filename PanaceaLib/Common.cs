using System.Windows;

namespace PanaceaLib
{
    public static class Common
    {
        /// <summary>
        ///     Brings a window in front of the others and gives it the focus.
        /// </summary>
        public static void BringWindowInFront(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }
    }
}
