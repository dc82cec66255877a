/*
 * Shows a registration page that hands the sign-up itself to registerControl, then either notifies
 * a subscriber or returns home. Login requests from the control are passed on through
 * LoginRequested. Each time the page becomes visible, focus is moved to the control's first
 * element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Panacea.Controls;
using PanaceaLib;
using PanaceaLib.Controls;

namespace Panacea.Pages
{
    /// <summary>
    /// Interaction logic for RegisterPage.xaml
    /// </summary>
    [Animatable]
    public partial class RegisterPage : PanaceaPage
    {
        public event EventHandler Registered;
        public event EventHandler LoginRequested;

        /// <summary>
        /// Raises Registered when it has subscribers; with none, it falls back to Host.GoHome.
        /// </summary>
        private void OnRegistered()
        {
            if (Registered != null)
            {
                Registered(this, EventArgs.Empty);
            }
            else
            {
                Host.GoHome();
            }
        }

        private void OnLoginRequested()
        {
            LoginRequested?.Invoke(this, EventArgs.Empty);
        }

        public RegisterPage()
        {
            InitializeComponent();
        }

        private void gotocapture_Click(object sender, RoutedEventArgs e)
        {
            // The first callback runs OnRegistered, and null is passed as the second argument.
            registerControl.Register(() =>
            {
                OnRegistered();
            }, null);
        }

        private void registerControl_LoginRequested(object sender, EventArgs e)
        {
            OnLoginRequested();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RegisterPage_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible moves focus, so hiding the page leaves focus alone.
            if ((bool) e.NewValue)
            {
                // Focusing is queued on the dispatcher rather than run inside the
                // visibility-change handler.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    registerControl.FocusFirstElement();
                }));
            }
        }
    }
}
