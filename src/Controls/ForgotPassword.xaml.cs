/*
 * Recovers a password in two steps. Next asks the server for the account's security question,
 * identifying the account by e-mail or, without one, by date of birth, and swaps the account panel
 * for the answer panel. Recover sends the same account fields plus the answer. On success it signs
 * in with the password the server returns and raises LoggedIn. FocusFirstElement resets the
 * control to the first step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PanaceaLib;

namespace Panacea.Controls
{
    public partial class ForgotPassword
    {
        public ForgotPassword()
        {
            InitializeComponent();
            Utils.ActivateKeyboard(email);
            Utils.ActivateKeyboard(answer);
            Utils.ActivateKeyboardDatePicker(txtdob);
        }

        public event EventHandler LoggedIn;
        public event EventHandler LoginRequested;

        /// <summary>
        ///     The account asked about: by e-mail, or without one by date of birth.
        /// </summary>
        private Dictionary<string, string> Account()
        {
            // A non-empty e-mail wins. The date is used only when the e-mail is empty, and
            // AccountServer.Date casts the Tag, which is why Next checks it first.
            return email.Text != ""
                ? new Dictionary<string, string> { ["e_mail"] = email.Text }
                : new Dictionary<string, string> { ["date_of_birth"] = AccountServer.Date(txtdob) };
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            if (email.Text == "" && !(txtdob.Tag is DateTime))
            {
                AccountServer.ShowError("Please provide an email or a date of birth");
                return;
            }
            var response = await AccountServer.Call<SecurityQuestion>("get_security_question/", Account());
            if (!response.Success)
                return;
            // The question is translated before it is shown.
            response.Result.Translate();
            question.Text = response.Result.Question;
            accountPanel.Visibility = Visibility.Collapsed;
            answerPanel.Visibility = Visibility.Visible;
            answer.Focus();
        }

        private async void Recover_Click(object sender, RoutedEventArgs e)
        {
            var fields = Account();
            // Account() is rebuilt from the current fields, so an e-mail edited between the two
            // steps changes the account that is sent.
            fields["security_answer"] = answer.Text;
            var response = await AccountServer.Call<RegisterResponse>("recover_password/", fields);
            // A failure has already been shown by AccountServer.Call. SignIn is passed no error
            // callback because it shows its own popup.
            if (response.Success)
                await AccountServer.SignIn(email.Text, txtdob, response.Result.Password, () => LoggedIn?.Invoke(this, EventArgs.Empty), null);
        }

        public void FocusFirstElement()
        {
            // Clears the previous answer so that reopening the control starts again at the account
            // step.
            answer.Text = "";
            answerPanel.Visibility = Visibility.Collapsed;
            accountPanel.Visibility = Visibility.Visible;
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => email.Focus()));
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            LoginRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
