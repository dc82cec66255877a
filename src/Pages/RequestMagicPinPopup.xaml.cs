/*
 * On each load, asks the hospital server's get_magic_pin/ through the window's busy wrapper. It
 * writes the pin into one text block, or the failed answer's error or an exception's message into
 * the other.
 */
using System;
using System.Windows;
using Newtonsoft.Json.Linq;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Pages
{
    /// <summary>
    ///     Asks the hospital server for the user's PIN and shows it.
    /// </summary>
    public partial class RequestMagicPinPopup : PanaceaPage
    {
        public RequestMagicPinPopup()
        {
            InitializeComponent();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var response = await Host.Window.DoWhileBusy(() => Host.HospitalServer.GetObject<JToken>("get_magic_pin/"));
                if (response.Success)
                    pin.Text = (string)response.Result["pin"];
                else
                    error.Text = response.Error;
            }
            catch (Exception ex)
            {
                // The catch keeps a failure in this async void handler from escaping to the
                // dispatcher.
                error.Text = ex.Message;
            }
        }
    }
}
