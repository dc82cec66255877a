using System;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Interfaces;
using PanaceaLib.ServerResponses;

namespace ThemeManagers
{
    public class ThemeManagerBase : UserControl, IThemeManager
    {
        public Theme Theme { get; set; }
        public bool IsHomeTheCurrentPage { get; private set; }
        public PanaceaWindowStatus WindowStatus { get; private set; }
        public void Navigate(UserControl page) { throw new NotImplementedException(); }
        public void GoHome() { throw new NotImplementedException(); }
        public IPopup ShowPopup(FrameworkElement content, string title = null, PopupType type = PopupType.None, bool disableParent = false, bool closeOnBackgroundTouch = false) { throw new NotImplementedException(); }
        public void HidePopup(IPopup popup) { throw new NotImplementedException(); }
        public void HidePopup(FrameworkElement content) { throw new NotImplementedException(); }
        public void Toast(string text, int milliseconds) { throw new NotImplementedException(); }
        public Control Notify(string text, Action onClick = null) { throw new NotImplementedException(); }
        public void Refrain(FrameworkElement element) { throw new NotImplementedException(); }
        public void ShowKeyboard(KeyboardTypes type) { throw new NotImplementedException(); }
        public void HideKeyboard() { throw new NotImplementedException(); }
        public void EnableFullscreen() { throw new NotImplementedException(); }
        public void DisableFullscreen() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}

namespace ThemeManagers.Modern
{
    public class ThemeManager : ThemeManagerBase
    {
    }
}

namespace ThemeManagers.Material
{
    public class ThemeManager : ThemeManagerBase
    {
    }
}

namespace ThemeManagers.Classic
{
    public class ThemeManager : ThemeManagerBase
    {
    }
}
