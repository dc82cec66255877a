using System;
using System.Windows;
using PanaceaLib.Controls;

namespace Panacea.Pages.Popups
{
    /// <summary>
    ///     A popup that asks whether to go on, with Continue and Cancel buttons.
    /// </summary>
    public class ContinueCancelPopup : PanaceaPage
    {
        public event EventHandler Continue;
        public event EventHandler Cancel;

        protected void Continue_Click(object sender, RoutedEventArgs e)
        {
            Continue?.Invoke(this, EventArgs.Empty);
        }

        protected void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class ChangeServiceTypeWarning
    {
        public ChangeServiceTypeWarning()
        {
            InitializeComponent();
        }
    }
}
