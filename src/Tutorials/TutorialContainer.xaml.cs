/*
 * Shows five fixed messages one at a time, translating each as it is shown, with a counter and a
 * Next button that hides on the last message.
 */
using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Multilinguality;

namespace Panacea.Tutorials
{
    /// <summary>
    ///     A short tutorial, a step at a time; Close goes back.
    /// </summary>
    public partial class TutorialContainer : PanaceaPage
    {
        private static readonly string[] Steps =
        {
            "Welcome! The home screen shows the services of this terminal: touch one to open it.",
            "Back returns to the previous screen and Home brings you to the home screen.",
            "Account lets you sign in, register, or see your account and purchases.",
            "Help shows what each part of the current screen does.",
            "Lock locks the terminal while you are away."
        };

        private int _index;

        public TutorialContainer()
        {
            InitializeComponent();
            // Run from the constructor so that the first message is there before any click.
            ShowStep();
        }

        private void ShowStep()
        {
            // _index is zero-based, so the third message reads 3 / 5.
            counter.Text = (_index + 1) + " / " + Steps.Length;
            step.Text = new Translator("core").Translate(Steps[_index]);
            // Hiding Next on the last message keeps _index inside Steps, since Next_Click adds one
            // without a bound check.
            next.Visibility = _index < Steps.Length - 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            _index++;
            ShowStep();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Host.GoBack();
        }
    }
}
