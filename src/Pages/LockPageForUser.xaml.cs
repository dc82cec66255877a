/*
 * Compares the typed password with the signed-in user's. A match hides the keyboard and the popup,
 * a miss clears the box and shows a translated message, and Enter in the box acts as the unlock
 * button. The Popup setter hooks the popup's Closed event so that a close without a match locks
 * the window again; assigning null to Popup throws.
 */
using System.Windows;
using System.Windows.Input;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Multilinguality;

namespace Panacea.Pages
{
    /// <summary>
    ///     The lock screen for a signed-in user, shown as a fullscreen popup: only the user's password unlocks.
    /// </summary>
    public partial class LockPageForUser : PanaceaPage
    {
        public LockPageForUser()
        {
            InitializeComponent();
            Utils.ActivateKeyboardNumeric(pass);
        }

        private IPopup _popup;
        private bool _unlocked;

        /// <summary>
        ///     Closing the lock screen without the password locks again.
        /// </summary>
        public IPopup Popup
        {
            get { return _popup; }
            set
            {
                _popup = value;
                _popup.Closed += (sender, args) =>
                {
                    if (!_unlocked)
                        Host.Window.Lock();
                };
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            pass.Focus();
        }

        private void Pass_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Unlock_Click(sender, e);
        }

        private void Unlock_Click(object sender, RoutedEventArgs e)
        {
            // A null user password counts as empty, so for such a user an empty box unlocks.
            if (pass.Password == (Host.User.Password ?? ""))
            {
                // Set before HidePopup, which raises Closed at once; setting it afterwards would
                // let the Closed handler lock again.
                _unlocked = true;
                Host.ThemeManager.HideKeyboard();
                Host.ThemeManager.HidePopup(Popup);
                return;
            }
            pass.Password = "";
            message.Text = new Translator("core").Translate("Wrong password. Please try again.");
        }
    }
}
