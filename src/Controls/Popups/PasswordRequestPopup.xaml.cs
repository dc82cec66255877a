using System;
using System.Collections.Generic;
using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Implementations.ServerCommunication;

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

#pragma warning disable 1998
        private async void Button_Click(object sender, RoutedEventArgs e)
#pragma warning restore 1998
        {
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    dynamic hash = await ((ServerCommunicator) Host.HospitalServer).GetObject("change_password/",
                        new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("e_mail", Host.User.Email),
                            new KeyValuePair<string, string>("date_of_birth",
                                Host.User.DateOfBirth.ToString("yyyy-MM-dd"))
                        }, true, cacheResult: true);

                    Host.User.Password = hash.password.Value;

                    var ppopup = new Pages.Popups.PasswordPopup();
                    ppopup.passwordBox.Text = Host.User.Password;
                    Host.ThemeManager.ShowPopup(ppopup);
                    OnDone();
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

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            OnDone();
        }
    }
}
