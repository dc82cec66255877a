using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Panacea.Pages.Popups;
using PanaceaLib;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Logging;
using PanaceaLib.Multilinguality;

namespace Panacea.Controls
{
    /// <summary>
    ///     The server calls of the account pages: a refusal, or a server that can't be reached, is shown in a popup.
    /// </summary>
    public static class AccountServer
    {
        public static async Task<ServerResponse<T>> Call<T>(string url, Dictionary<string, string> fields)
        {
            ServerResponse<T> response;
            try
            {
                response = await Host.Window.DoWhileBusy(() => Host.HospitalServer.GetObject<T>(url, fields.ToList()));
            }
            catch (Exception ex)
            {
                Host.Logger.Error(LogVerbosity.Normal, "AccountServer", url + ": " + ex.Message);
                response = new ServerResponse<T> { Error = "The server could not be reached. Please try again later." };
            }
            if (!response.Success)
                ShowError(response.Error);
            return response;
        }

        /// <summary>
        ///     Sends the account's changes; on success, apply copies them into Host.User, which is saved, and the
        ///     page is left.
        /// </summary>
        public static async Task Update(string url, Dictionary<string, string> fields, Action<User> apply)
        {
            var response = await Call<User>(url, fields);
            if (!response.Success)
                return;
            apply(response.Result);
            Host.SaveUserFile();
            Host.GoBack();
        }

        public static void ShowError(string text)
        {
            Host.ThemeManager.ShowPopup(new SimpleContentForPopup { Text = new Translator("core").Translate(text) }, "", PopupType.Error);
        }

        /// <summary>
        ///     The date keyboard's DateTime (in the box's Tag) as the server takes it.
        /// </summary>
        public static string Date(TextBox box)
        {
            return ((DateTime)box.Tag).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Signs in with the e-mail (or, without one, the date of birth) and the password the server gave, then
        ///     shows that password.
        /// </summary>
        public static Task SignIn(string email, TextBox dateOfBirth, string password, Action success, Action<string> error)
        {
            Action done = () =>
            {
                Host.ThemeManager.ShowPopup(new PasswordPopup { passwordBox = { Text = password } });
                success?.Invoke();
            };
            Action<string> failed = s =>
            {
                ShowError(s);
                error?.Invoke(s);
            };
            return string.IsNullOrEmpty(email)
                ? Host.LoginUserWithCredentials((DateTime)dateOfBirth.Tag, password, done, failed)
                : Host.LoginUserWithCredentials(email, password, done, failed);
        }
    }
}
