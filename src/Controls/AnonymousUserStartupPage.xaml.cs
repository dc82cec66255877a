/*
 * Start page for a guest. Start asks the hospital server to register an anonymous user and, on
 * success, sets a new anonymous User with the returned ID as the current user. The other two
 * buttons only navigate to the login or registration screens.
 */
namespace Panacea.Controls
{
    using PanaceaLib.Controls;
    using PanaceaLib;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AnonymousUserStartupPage.xaml
    /// </summary>
    public partial class AnonymousUserStartupPage : PanaceaPage
    {
        public AnonymousUserStartupPage()
        {
            InitializeComponent();
        }

        private async void StartButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The server call and SetUser run in order inside the DoWhileBusy callback.
            await Host.Window.DoWhileBusy(async () =>
            {
                List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("is_anonymous", "1")
                };
                try
                {
                    ServerResponse<RegisterResponse> result = await Host.HospitalServer.GetObject<RegisterResponse>("register_user/", data);
                    // On failure or any exception nothing happens, and the page stays where it is.
                    if (result.Success)
                    {
                        await Host.SetUser(new User() { ID = result.Result.Id, IsAnonymous = true });
                    }
                }
                catch
                {
                }


            });
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            Host.Window.NavigateToLogin();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            Host.Window.NavigateToRegister();
        }
    }
}
