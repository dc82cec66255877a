using System.Windows;
using System.Windows.Controls;
using PanaceaLib.Controls;
using PanaceaLib.Interfaces;

namespace PanaceaLib
{
    public static partial class Utils
    {
        /// <summary>
        ///     Shows the on-screen keyboard while the box has the focus.
        /// </summary>
        public static void ActivateKeyboard(TextBox box)
        {
            Attach(box, KeyboardTypes.Standard);
        }

        public static void ActivateKeyboardNumeric(params Control[] boxes)
        {
            foreach (var box in boxes)
                Attach(box, KeyboardTypes.Numeric);
        }

        /// <summary>
        ///     Shows the date keyboard for the box: the picked date goes to its Text and the DateTime to its Tag.
        /// </summary>
        public static void ActivateKeyboardDatePicker(TextBox box)
        {
            box.GotFocus += (sender, args) =>
            {
                if (Host.Window?.DateKeyboard != null)
                    Host.Window.DateKeyboard.Target = box;
            };
            Attach(box, KeyboardTypes.Date);
        }

        private static void Attach(Control box, KeyboardTypes type)
        {
            if (box == null)
                return;
            RoutedEventHandler show = (sender, args) =>
            {
                if (!(Host.CurrentPage is IDoesNotAcceptKeyboard && Host.CurrentPage.IsAncestorOf(box)))
                    Host.ThemeManager?.ShowKeyboard(type);
            };
            box.GotFocus += show;
            // a tap on the box that kept the focus after the keyboard was hidden
            box.AddHandler(UIElement.PreviewMouseUpEvent, show);
            box.LostFocus += (sender, args) => Host.ThemeManager?.HideKeyboard();
        }
    }
}
