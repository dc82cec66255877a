/*
 * Binds the form to Host.User and attaches keyboards to the fields. Save sends the names, date of
 * birth and telephone to update_user/ through AccountServer.Update, whose callback copies those
 * four values from the returned user back onto Host.User.
 */
using System.Collections.Generic;
using System.Windows;
using Panacea.Controls;
using PanaceaLib;

namespace Panacea.Pages
{
    [Animatable]
    public partial class UpdateAccountPage
    {
        public UpdateAccountPage()
        {
            InitializeComponent();
            DataContext = Host.User;
            Utils.ActivateKeyboard(firstName);
            Utils.ActivateKeyboard(lastName);
            Utils.ActivateKeyboardNumeric(telephone);
            Utils.ActivateKeyboardDatePicker(txtdob);
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            await AccountServer.Update("update_user/", new Dictionary<string, string>
            {
                ["first_name"] = firstName.Text,
                ["last_name"] = lastName.Text,
                ["date_of_birth"] = AccountServer.Date(txtdob),
                ["telephone"] = telephone.Text
            }, user =>
            {
                // Only these four properties are copied; anything else in the returned user is
                // dropped.
                Host.User.FirstName = user.FirstName;
                Host.User.LastName = user.LastName;
                Host.User.DateOfBirth = user.DateOfBirth;
                Host.User.Telephone = user.Telephone;
            });
        }
    }
}
