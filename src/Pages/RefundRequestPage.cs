/*
 * Lets a patient type a refund reason and send it to the server as a "refund" request, then
 * returns to the previous page once it is accepted. The Administrator link opens the admin login
 * page, and after authentication it shows RefundPage for that administrator.
 */
using PanaceaLib;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Multilinguality;
using System;
using System.Collections.Generic;
using System.Windows;
using PanaceaLib.Controls.Popups;

namespace Panacea.Pages
{
    public partial class RefundRequestPage
    {
        public RefundRequestPage()
        {
            InitializeComponent();

            // The keyboard is opened from the constructor, so it is ready for the reason box when
            // the page appears.
            Utils.ActivateKeyboard(ReasonText);
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            var adminLogin = new AdminLoginPage();
            // The handler is attached before the login page is shown; the event argument is the
            // administrator value that RefundPage sends with refunds.
            adminLogin.Authenticated += (oo, ee) => { Host.ShowPage(new RefundPage(ee)); };
            Host.ShowPage(adminLogin);
        }

        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Null or empty text stops here with a hint and no request; text made only of spaces
            // still passes.
            if (string.IsNullOrEmpty(ReasonText.Text))
            {
                Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                {
                    Text = new Translator("core").Translate("Please write the reason why you would like a refund.")
                }, "", PopupType.Info);
                return;
            }

            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    var response =
                        await Host.HospitalServer.GetObject<object>(@"billing/store_request/",
                            new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("requestType", "refund"),
                                new KeyValuePair<string, string>("text", ReasonText.Text)
                            });

                    if (response.Success)
                    {
                        Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                        {
                            Text = new Translator("core").Translate("Your request was sent.")
                        }, "", PopupType.Success);
                        // Only a successful send leaves the page; on failure the typed reason
                        // stays for another try.
                        Host.GoBack();
                    }
                    else
                    {
                        Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                        {
                            Text = new Translator("core").Translate("Request was not sent. Please try again later..")
                        }, "", PopupType.Error);
                    }
                }
                catch
                {
                    Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                    {
                        Text = new Translator("core").Translate("Request was not sent. Please try again later..")
                    }, "", PopupType.Error);
                }
            });
        }
    }
}
