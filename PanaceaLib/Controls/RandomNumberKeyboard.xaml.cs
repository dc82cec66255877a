/*
 * Builds the numeric keypad in code and lays out the ten digits in a fresh random order every time
 * the keypad becomes visible.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using WindowsInput;

namespace PanaceaLib.Controls
{
    /// <summary>
    ///     The numeric keyboard: its digits change places each time it is shown, and type into the focused box.
    /// </summary>
    public partial class RandomNumberKeyboard : UserControl
    {
        private static readonly Random Random = new Random();

        public RandomNumberKeyboard()
        {
            InitializeComponent();
            IsVisibleChanged += (sender, args) =>
            {
                if (IsVisible)
                    Shuffle();
            };
            Shuffle();
        }

        private void Shuffle()
        {
            keys.Children.Clear();
            // Sorting by random keys shuffles the digits 0 to 9. Digit 7, for example, types
            // NUMPAD0 + 7, which is NUMPAD7.
            foreach (var digit in Enumerable.Range(0, 10).OrderBy(d => Random.Next()))
                AddKey(digit.ToString(), () => InputSimulator.SimulateKeyPress((VirtualKeyCode)((int)VirtualKeyCode.NUMPAD0 + digit)));
            // Backspace and Hide always come after the digits.
            AddKey("\u2190", () => InputSimulator.SimulateKeyPress(VirtualKeyCode.BACK));
            AddKey("Hide", () => Host.ThemeManager.HideKeyboard());
        }

        private void AddKey(string caption, Action action)
        {
            var button = new Button { Content = caption };
            // Each button runs its own action, and each digit action uses the digit captured in
            // its own loop pass.
            button.Click += (sender, args) => action();
            keys.Children.Add(button);
        }
    }
}
