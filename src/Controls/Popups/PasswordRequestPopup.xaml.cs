/*
 * Asks the hospital server for a new password for the current user, shows it in a separate popup
 * and then saves it. The request runs inside the window's busy wrapper. On success, the returned
 * password is written to Host.User, shown to the user, Done is raised and the user file is saved.
 * Any exception is swallowed, so Done is not raised when the request fails. Cancel raises Done
 * without contacting the server.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Controls.Popups
{
    /// <summary>
    ///     Een scherm om wachtwoorden aan te vragen
    /// </summary>
    public partial class PasswordRequestPopup
    {
        public PasswordRequestPopup()
        {
            InitializeComponent();
        }
        
        #region Events

        public event EventHandler Done;

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    // Identifies the user by e-mail address and by birth date in yyyy-MM-dd form,
                    // so 2 March 1980 is sent as 1980-03-02. The result is dynamic, so a missing
                    // password field only fails at run time and is caught below.
                    dynamic hash = await Host.HospitalServer.GetObject("change_password/",
                        new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("e_mail", Host.User.Email),
                            new KeyValuePair<string, string>("date_of_birth",
                                Host.User.DateOfBirth.ToString("yyyy-MM-dd"))
                        }, true, cacheResult: true);

                    // This is assigned before the popup is built, because the popup's box is
                    // filled from Host.User.Password.
                    Host.User.Password = hash.password.Value;

                    var passwordPopup = new Pages.Popups.PasswordPopup();
                    passwordPopup.passwordBox.Text = Host.User.Password;
                    Host.ThemeManager.ShowPopup(passwordPopup);
                    OnDone();
                    // Saving comes after Done, and the file is only written once the server call
                    // and the popup have succeeded.
                    Host.SaveUserFile();
                }
                catch
                {
                }
            });
        }

        private void OnDone()
        {
            if (Done != null)
                Done(this, null);
        }

        #endregion

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            OnDone();
        }
    }
}
