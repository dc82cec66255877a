using System;
using System.Windows;
using Panacea.Controls;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Pages
{
    [Animatable]
    public partial class LoginPage : PanaceaPage
    {
        #region Events
        /// <summary>
        /// Raised by OnLoggedIn; whether anything subscribes decides where the page navigates after
        /// a successful login.
        /// </summary>
        public event EventHandler LoggedIn;
        public event EventHandler RegistrationRequested;
        public event EventHandler RecoverPasswordRequested;

        private void OnRegistrationRequested()
        {
            RegistrationRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Constructor Methods
        public LoginPage()
        {
            InitializeComponent();
        }

        #endregion
        
        #region Event Handlers
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            login.FocusFirstElement();
            // Subscribed on each load and removed in LoginPage_OnUnloaded, so loads and unloads
            // must pair or handlers stack up on Host.
            Host.UserLoggedIn += Host_UserLoggedIn;
        }

        /// <summary>
        /// Has an empty body, so the subscription made in Page_Loaded has no effect on the page.
        /// </summary>
        private void Host_UserLoggedIn(object sender, User e)
        {
        }

        /// <summary>
        /// With subscribers, raises LoggedIn and then goes back only if this page is still
        /// Host.CurrentPage, since a handler may already have navigated away; with none, sends Host
        /// home.
        /// </summary>
        private void OnLoggedIn()
        {
            if (LoggedIn != null)
            {
                LoggedIn(this, EventArgs.Empty);
                if (Host.CurrentPage == this) Host.GoBack();
            }
            else
            {
                Host.GoHome();
            }
        }
        #endregion


        /// <summary>
        /// Passes the embedded login control's success on to OnLoggedIn.
        /// </summary>
        private void login_LoggedIn(object sender, EventArgs e)
        {
            OnLoggedIn();
        }

        private void login_RegistrationRequested(object sender, EventArgs e)
        {
            OnRegistrationRequested();
        }

        private void Login_OnRecoverPasswordRequested(object sender, EventArgs e)
        {
            // Forwards the request without navigating, leaving subscribers to decide what to show.
            RecoverPasswordRequested?.Invoke(this, EventArgs.Empty);
        }

        private void LoginPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Host.UserLoggedIn -= Host_UserLoggedIn;
        }
    }
}
