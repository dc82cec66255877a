/*
 * Signs an administrator in by posting the username and password to admin_login/. On success it
 * raises Authenticated with the "administrator" value from the reply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Panacea.Controls;
using PanaceaLib;

namespace Panacea.Pages
{
    public partial class AdminLoginPage
    {
        public AdminLoginPage()
        {
            InitializeComponent();
            Utils.ActivateKeyboard(username);
            // The password box uses the numeric keyboard.
            Utils.ActivateKeyboardNumeric(password);
        }

        /// <summary>
        ///     Raised with the administrator value that refunds are sent with.
        /// </summary>
        public event EventHandler<string> Authenticated;

        private async void SignIn_Click(object sender, RoutedEventArgs e)
        {
            var response = await AccountServer.Call<Dictionary<string, string>>("admin_login/", new Dictionary<string, string>
            {
                ["username"] = username.Text,
                ["password"] = password.Password
            });
            // A refusal has already been shown by AccountServer.Call, and Authenticated is not
            // raised.
            if (response.Success)
                Authenticated?.Invoke(this, response.Result["administrator"]);
        }
    }
}
