/*
 * Popup contracts: a closing notification, the popup kinds, and a wrapping text block used as
 * popup content.
 */
using System;
using System.Windows.Controls;

namespace PanaceaLib.Controls.Popups
{
    public interface IPopup
    {
        event EventHandler Closed;
    }

    public enum PopupType
    {
        None,
        Info,
        Success,
        Warning,
        Error,
        AcceptOnly,
        AlertNoCloseButton,
        Fullscreen,
        WithBlockingBackground
    }

    /// <summary>
    ///     A popup's content that shows a text.
    /// </summary>
    public class SimpleContentForPopup : TextBlock
    {
        public SimpleContentForPopup()
        {
            TextWrapping = System.Windows.TextWrapping.Wrap;
            Margin = new System.Windows.Thickness(30);
            // This is a dynamic resource reference, so the text follows FontSize-Large when
            // Host.ResizeFonts replaces it.
            SetResourceReference(FontSizeProperty, "FontSize-Large");
        }
    }
}
