using System;
using System.Windows;
using System.Windows.Controls;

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
        public BoundWindow() : this(Application.Current?.MainWindow)
        {
        }

        public BoundWindow(Window window)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    ///     A window that never takes the focus, so the windowed keyboard types into the focused box.
    /// </summary>
    public class NonFocusableWindow : Window
    {
    }

    /// <summary>
    ///     The date keyboard.
    /// </summary>
    public class EasyDatePicker : UserControl
    {
        /// <summary>
        ///     The box the picked date is written to: the date's text to Text, the DateTime to Tag.
        /// </summary>
        public TextBox Target { get; set; }
    }

    /// <summary>
    ///     The numeric keyboard.
    /// </summary>
    public class RandomNumberKeyboard : UserControl
    {
    }
}
