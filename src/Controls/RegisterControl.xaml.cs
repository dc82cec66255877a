/*
 * Shows the registration form. On first load it fetches and translates the security questions.
 * Register checks the fields, posts them to register_user/, and on success signs in with the
 * password the server returns, reporting through the caller's success and error callbacks.
 * LoginRequested lets the host switch to the login form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PanaceaLib;

namespace Panacea.Controls
{
    public partial class RegisterControl
    {
        public RegisterControl()
        {
            InitializeComponent();
            Utils.ActivateKeyboard(firstName);
            Utils.ActivateKeyboard(lastName);
            Utils.ActivateKeyboard(email);
            Utils.ActivateKeyboard(answer);
            Utils.ActivateKeyboardNumeric(telephone);
            Utils.ActivateKeyboardDatePicker(txtdob);
        }

        public event EventHandler LoginRequested;

        private async void RegisterControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire each time the control re-enters the tree, and a list that is already
            // set is not fetched again. If a fetch fails, ItemsSource stays null, so the next load
            // tries again.
            if (questions.ItemsSource != null)
                return;
            try
            {
                var response = await Host.HospitalServer.GetObject<List<SecurityQuestion>>("get_security_questions/", null, true, true);
                if (!response.Success)
                    return;
                response.Result.ForEach(q => q.Translate());
                questions.ItemsSource = response.Result;
                questions.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Host.Logger.Error(PanaceaLib.Logging.LogVerbosity.Normal, this, "Security questions: " + ex.Message);
            }
        }

        public async void Register(Action success, Action<string> error)
        {
            // The checks run in order and the first failing one gives the message. With a name but
            // no date of birth, the message is about the date of birth, whatever else is missing.
            // An e-mail is optional but must contain "@" if given. The telephone is not checked.
            var problem = firstName.Text.Trim() == "" || lastName.Text.Trim() == "" ? "Please provide your name"
                : !(txtdob.Tag is DateTime) ? "Please provide a date of birth"
                : email.Text != "" && !email.Text.Contains("@") ? "Please provide a valid email"
                : questions.SelectedItem == null || answer.Text.Trim() == "" ? "Please answer a security question"
                : null;
            if (problem != null)
            {
                AccountServer.ShowError(problem);
                error?.Invoke(problem);
                return;
            }
            // The chosen question is sent as its Question text. An empty e-mail or telephone is
            // sent as an empty string.
            var response = await AccountServer.Call<RegisterResponse>("register_user/", new Dictionary<string, string>
            {
                ["first_name"] = firstName.Text,
                ["last_name"] = lastName.Text,
                ["date_of_birth"] = AccountServer.Date(txtdob),
                ["e_mail"] = email.Text,
                ["telephone"] = telephone.Text,
                ["security_question"] = ((SecurityQuestion)questions.SelectedItem).Question,
                ["security_answer"] = answer.Text
            });
            // On failure, Call has already shown a popup; the caller's error callback also
            // receives the server's message.
            if (response.Success)
                await AccountServer.SignIn(email.Text, txtdob, response.Result.Password, success, error);
            else
                error?.Invoke(response.Error);
        }

        public void FocusFirstElement()
        {
            // The focus is queued at ContextIdle priority so it runs after pending layout and
            // rendering work.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => firstName.Focus()));
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            LoginRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
