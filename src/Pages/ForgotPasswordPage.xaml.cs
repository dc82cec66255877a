/*
 * Passes the forgotPassword control's sign-in outcomes on as this page's LoggedIn and
 * LoginRequested events, with the page as sender and empty arguments, and gives focus to that
 * control's first element whenever the page becomes visible.
 */
using System;
using System.Windows;
using PanaceaLib;

namespace Panacea.Pages
{
    [Animatable]
    public partial class ForgotPasswordPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        public event EventHandler LoggedIn;
        public event EventHandler LoginRequested;

        private void ForgotPassword_LoggedIn(object sender, EventArgs e)
        {
            LoggedIn?.Invoke(this, EventArgs.Empty);
        }

        private void ForgotPassword_LoginRequested(object sender, EventArgs e)
        {
            LoginRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ForgotPasswordPage_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                forgotPassword.FocusFirstElement();
        }
    }
}
