/*
 * Runs a sign-in page that checks date-of-birth or e-mail credentials and passes them to
 * Host.LoginUserWithCredentials, raising LoggedIn on success. Both sign-in buttons share
 * btnLogin_Click, which tells the two forms apart by sender, and pressing Return in a password box
 * calls the same handler. Startup arguments fill in the e-mail form, show the card tab and can
 * start an automatic login when the page loads. Failures appear in pop-ups that reuse one
 * TextBlock, while _signingIn, _popup and the password boxes' Focusable flag stop repeated Return
 * presses.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Interfaces;

namespace Panacea.Controls
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : PanaceaPage
    {
        /// <summary>
        /// Created once in the constructor and reused as the content of every failure pop-up; only
        /// its Text changes.
        /// </summary>
        private TextBlock error;
        /// <summary>
        /// True while btnLogin_Click runs, so Return presses are ignored while a login is awaited.
        /// </summary>
        private bool _signingIn = false;
        /// <summary>
        /// Holds only the pop-up opened by the login error callback and goes back to null when it
        /// closes; while it is set, Return in a password box does nothing.
        /// </summary>
        private IPopup _popup;

        public event EventHandler RegistrationRequested;
        public event EventHandler RecoverPasswordRequested;

        private void OnRegistrationRequested()
        {
            RegistrationRequested?.Invoke(this, EventArgs.Empty);
        }

        public LoginControl()
        {
            InitializeComponent();
            // The card tab stays collapsed, as declared in markup, unless this argument is exactly
            // "1".
            if (Utils.StartupArgs["loginwithcard"] == "1")
                CardLoginItem.Visibility = Visibility.Visible;
            Utils.ActivateKeyboard(userid);
            Utils.ActivateKeyboardNumeric(pass, passdob);
            Utils.ActivateKeyboardDatePicker(txtdob);
            error = new TextBlock();
            error.SetResourceReference(FontSizeProperty, "FontSize-Large");
            error.Margin = new Thickness(30);

            // Fills the fields from the same arguments that Page_Loaded uses for automatic login.
            userid.Text = Utils.StartupArgs["email"];
            pass.Password = Utils.StartupArgs["password"];
        }

        public event EventHandler LoggedIn;

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Logs in automatically only when no user ID is set and an e-mail argument exists;
                // no error callback is passed, and exceptions are swallowed, so a failed attempt
                // leaves the page silently usable.
                if (Utils.StartupArgs["autologin"] == "1" && Host.User.ID == null)
                    if (!string.IsNullOrEmpty(Utils.StartupArgs["email"]))
                    {
                        await Host.LoginUserWithCredentials(Utils.StartupArgs["email"], Utils.StartupArgs["password"],
                            OnLoggedIn, null);
                    }
            }
            catch
            {
            }
        }

        private void OnLoggedIn()
        {
            LoggedIn?.Invoke(this, EventArgs.Empty);
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _signingIn = true;
                // Shows a validation message; closing the pop-up makes both password boxes
                // focusable again, since pass_PreviewKeyDown cleared that flag before the call.
                var showValidationError = new Action<string>(s =>
                {
                    error.Text = s;
                    Host.ThemeManager.ShowPopup(error, "Login failed", PopupType.Error, true, true).Closed += (oo, ee) =>
                    {
                        pass.Focusable = true;
                        passdob.Focusable = true;
                    };
                });
                // Checks stop at the first failure; e-mail checks apply to btnLogin, date-of-birth
                // checks to any other sender.
                if (sender == btnLogin && string.IsNullOrEmpty(userid.Text))
                {
                    showValidationError("Please provide an email");
                    return;
                }
                if (sender == btnLogin && !Regex.IsMatch(userid.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                    RegexOptions.IgnoreCase))
                {
                    showValidationError("Please provide a valid email");
                    return;
                }
                if (sender == btnLogin && string.IsNullOrEmpty(pass.Password))
                {
                    showValidationError("Please provide a password");
                    return;
                }
                if (sender != btnLogin && (string.IsNullOrEmpty(txtdob.Text) || !(txtdob.Tag is DateTime)))
                {
                    showValidationError("Please provide a date of birth");
                    return;
                }
                if (sender != btnLogin && string.IsNullOrEmpty(passdob.Password))
                {
                    showValidationError("Please provide a password");
                    return;
                }

                var success = new Action(OnLoggedIn);
                // Marshals onto the UI thread with Dispatcher.Invoke before touching controls,
                // then clears both passwords so the user has to type them again.
                var errorCallback = new Action<string>(s =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.error.Text = s;
                        _popup = Host.ThemeManager.ShowPopup(this.error, "Login failed", PopupType.Warning, true, true);
                        _popup.Closed += (oo, ee) => { _popup = null; };
                        pass.Password = "";
                        passdob.Password = "";
                        passdob.Focusable = true;
                        pass.Focusable = true;
                    }));
                });
                if (sender == btnLogin)
                    await Host.LoginUserWithCredentials(userid.Text, pass.Password, success, errorCallback);
                else
                    await Host.LoginUserWithCredentials((DateTime)txtdob.Tag, passdob.Password, success, errorCallback);
            }
            catch
            {
                pass.Focusable = true;
                passdob.Focusable = true;
            }
            finally { _signingIn = false; }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        private void pass_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_signingIn || _popup != null)
                return;
            // Focusable acts as a one-shot latch: the first Return clears it, and later presses
            // are ignored until a pop-up's Closed handler sets it again.
            if (e.Key == Key.Return && (sender as PasswordBox).Focusable)
            {
                (sender as PasswordBox).Focusable = false;
                // Passes the matching button so btnLogin_Click runs the checks for that form.
                if (sender != passdob)
                    btnLogin_Click(btnLogin, null);
                else
                    btnLogin_Click(btnLogindob, null);
            }
        }

        /// <summary>
        /// Null arguments are fine because the handler reads only IsLoaded and tabs.SelectedIndex.
        /// </summary>
        public void FocusFirstElement()
        {
            TabControl_SelectionChanged(null, null);
        }

        private void register_Click(object sender, RoutedEventArgs e)
        {
            OnRegistrationRequested();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the page is loaded, focus requests are skipped.
            if (!IsLoaded)
                return;
            if (tabs.SelectedIndex == 0)
            {
                // Deferred to ContextIdle priority so focus is set after higher-priority work such
                // as the newly selected tab's layout; the card tab (index 2) gets no focus.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                    new Action(() => { txtdob.Focus(); }));
            }
            else if (tabs.SelectedIndex == 1)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                    new Action(() => { userid.Focus(); }));
            }
        }

        private void ForgotPass_OnClick(object sender, RoutedEventArgs e)
        {
            RecoverPasswordRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Data contract mapping the serialized keys "password" and "id" to Password and Id.
    /// </summary>
    [DataContract]
    public class RegisterResponse
    {
        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
