/*
 * Binds the form to Host.User. Save sends the old password, e-mail and new password to
 * update_credentials/ through AccountServer.Update, whose callback copies the returned e-mail,
 * password and anonymous flag onto Host.User.
 */
using System.Collections.Generic;
using System.Windows;
using Panacea.Controls;
using PanaceaLib;

namespace Panacea.Pages
{
    [Animatable]
    public partial class UpdateUserCredentials
    {
        public UpdateUserCredentials()
        {
            InitializeComponent();
            DataContext = Host.User;
            Utils.ActivateKeyboard(email);
            Utils.ActivateKeyboardNumeric(oldPassword, password);
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            await AccountServer.Update("update_credentials/", new Dictionary<string, string>
            {
                ["old_password"] = oldPassword.Password,
                ["e_mail"] = email.Text,
                ["password"] = password.Password
            }, user =>
            {
                Host.User.Email = user.Email;
                Host.User.Password = user.Password;
                // Copied because the answer can change whether the account is anonymous.
                Host.User.IsAnonymous = user.IsAnonymous;
            });
        }
    }
}
