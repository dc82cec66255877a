/*
 * Shows the signed-in user's first and last name with a question mark, read once when built, and
 * reports Yes as true and No as false through Confirm.
 */
using System;
using System.Windows;
using PanaceaLib;

namespace Panacea.Pages.Popups
{
    public partial class UserConfirmationPopup
    {
        public UserConfirmationPopup()
        {
            InitializeComponent();
            name.Text = Host.User.FirstName + " " + Host.User.LastName + "?";
        }

        public event EventHandler<bool> Confirm;

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Confirm?.Invoke(this, true);
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Confirm?.Invoke(this, false);
        }
    }
}
