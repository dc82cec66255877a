/*
 * Only runs InitializeComponent; it has no code of its own.
 */
namespace Panacea.Pages.Popups
{
    public partial class PasswordPopup
    {
        public PasswordPopup()
        {
            InitializeComponent();
        }
    }
}
