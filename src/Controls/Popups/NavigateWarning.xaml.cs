/*
 * A popup that asks the user to confirm following a link to another website. Each of its two
 * buttons turns a click into one UserAnswered event: Button_Click sends true and
 * ButtonBase_OnClick sends false.
 */
using System;
using PanaceaLib.Controls;

namespace Panacea.Controls.Popups
{
    /// <summary>
    ///     Een scherm dat verschijnt bij het doorlinken naar andere websites
    /// </summary>
    public partial class NavigateWarning
    {
        public NavigateWarning()
        {
            InitializeComponent();
        }

        public event EventHandler<bool> UserAnswered;

        private void OnUserAnswered(bool choice)
        {
            // If nothing has subscribed, the answer is dropped, because the control does not store
            // the choice.
            if (UserAnswered != null)
                UserAnswered(this, choice);
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OnUserAnswered(true);
        }

        private void ButtonBase_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OnUserAnswered(false);
        }
    }
}
