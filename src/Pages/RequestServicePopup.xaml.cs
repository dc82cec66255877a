/*
 * Raises Click for the buy button and SignIn for the sign-in button and leaves the handling to its
 * listeners; the sign-in button is shown only while Host.User has no ID, checked on each load.
 */
using System;
using System.Windows;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Pages
{
    /// <summary>
    ///     Offers to buy the service a feature needs, or to sign in (when nobody is signed in).
    /// </summary>
    public partial class RequestServicePopup : PanaceaPage
    {
        public RequestServicePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes straight into the title text block, so it can be set right after construction.
        /// </summary>
        public string Title
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public event EventHandler Click;
        public event EventHandler SignIn;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            signIn.Visibility = Host.User.ID == null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            SignIn?.Invoke(this, EventArgs.Empty);
        }
    }
}
