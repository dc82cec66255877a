/*
 * Window whose Closing is always cancelled, so a close request neither closes nor hides it. It
 * shows only an empty grid.
 */
namespace Panacea.Controls
{
    using PanaceaLib.Controls;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UiBlockWindow.xaml
    /// </summary>
    public partial class UiBlockWindow : BoundWindow
    {
        public UiBlockWindow(Window window)
            : base(window)
        {
            this.InitializeComponent();
        }
        public UiBlockWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancel is set before the base call, so Closing subscribers already see it.
            e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
