/*
 * Asks whether to call staff, and is shown as a popup, since both answers close it with HidePopup.
 * Yes sends an "assistance" request to the same endpoint that refund requests use, shows the
 * outcome and goes back on success. No only closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PanaceaLib;
using PanaceaLib.Multilinguality;
using PanaceaLib.Controls.Popups;

namespace Panacea.Pages
{
    [Animatable]
    public partial class RequestAssistance
    {
        public RequestAssistance()
        {
            InitializeComponent();
        }
        
        private async void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The question is closed first, so the busy indicator and the result popup are not
            // shown behind it.
            Host.ThemeManager.HidePopup(this);
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    // Assistance carries no message, so the text is empty; the server tells the
                    // two kinds apart only by requestType.
                    var response =
                        await Host.HospitalServer.GetObject<object>(@"billing/store_request/",
                            new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("requestType", "assistance"),
                                new KeyValuePair<string, string>("text", "")
                            });

                    if (response.Success)
                    {
                        Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                        {
                            Text = new Translator("core").Translate("Your request has been sent successfully. A service representative will assist you during office hours.")
                        }, "", PopupType.Success);
                        // Returns to the previous page only after a confirmed send.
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

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            Host.ThemeManager.HidePopup(this);
        }
    }
}
