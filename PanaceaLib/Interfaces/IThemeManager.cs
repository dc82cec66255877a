using System;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.ServerResponses;

namespace PanaceaLib.Interfaces
{
    public enum PanaceaWindowStatus
    {
        Maximized,
        Windowed
    }

    /// <summary>
    ///     Shows the pages, popups, toasts and keyboards of the program in one layout style.
    /// </summary>
    public interface IThemeManager : IDisposable
    {
        Theme Theme { get; set; }
        bool IsHomeTheCurrentPage { get; }
        PanaceaWindowStatus WindowStatus { get; }

        void Navigate(UserControl page);
        void GoHome();

        IPopup ShowPopup(FrameworkElement content, string title = null, PopupType type = PopupType.None,
            bool disableParent = false, bool closeOnBackgroundTouch = false);
        void HidePopup(IPopup popup);
        void HidePopup(FrameworkElement content);

        void Toast(string text, int milliseconds);
        Control Notify(string text, Action onClick = null);
        void Refrain(FrameworkElement element);

        void ShowKeyboard(KeyboardTypes type);
        void HideKeyboard();

        void EnableFullscreen();
        void DisableFullscreen();
    }

    /// <summary>
    ///     A page that never opens the on-screen keyboard.
    /// </summary>
    public interface IDoesNotAcceptKeyboard
    {
    }
}
