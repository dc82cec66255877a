/*
 * Shows one page at a time in pageHost and swaps it with the home screen, whose buttons are
 * rebuilt whenever Theme is set; each button calls the plugin loaded under its name. Popups are
 * stacked as layers in the popups panel and tracked in _popups. HidePopup, Refrain and Dispose all
 * close popups through that list, so each shown popup raises Closed once. The chrome buttons
 * navigate through Host rather than calling Navigate or GoHome here. Subclasses change only the
 * panel that holds a group's buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Interfaces;
using PanaceaLib.ServerResponses;

namespace ThemeManagers
{
    /// <summary>
    ///     The shell that the three layout styles share: the chrome, the home screen, the pages, popups, toasts,
    ///     notifications and the keyboard area. A layout style only says how the home screen lays out its buttons.
    /// </summary>
    public partial class ThemeManagerBase : UserControl, IThemeManager
    {
        /// <summary>
        /// Header symbol and colour for each popup type that has one.
        /// </summary>
        private static readonly Dictionary<PopupType, Tuple<string, Brush>> PopupLooks = new Dictionary<PopupType, Tuple<string, Brush>>
        {
            { PopupType.Info, Tuple.Create("\u2139", (Brush)Brushes.SteelBlue) },
            { PopupType.AcceptOnly, Tuple.Create("?", (Brush)Brushes.SteelBlue) },
            { PopupType.Success, Tuple.Create("\u2714", (Brush)Brushes.SeaGreen) },
            { PopupType.Warning, Tuple.Create("\u26A0", (Brush)Brushes.DarkOrange) },
            { PopupType.Error, Tuple.Create("\u2716", (Brush)Brushes.Firebrick) }
        };

        /// <summary>
        /// Popups currently shown, in showing order; HidePopup acts only on members, so a popup
        /// already removed is not closed twice.
        /// </summary>
        private readonly List<ShownPopup> _popups = new List<ShownPopup>();
        private Theme _theme;

        public ThemeManagerBase()
        {
            InitializeComponent();
            // Below the window's anonymous start page, which shows over the home screen when it is visible.
            Panel.SetZIndex(this, -1);
            // With no Host.Window at construction, the help button never changes colour.
            if (Host.Window != null)
                Host.Window.HelpStatusChanged += Window_HelpStatusChanged;
            Loaded += FirstLoaded;
        }

        /// <summary>
        ///     Starts at home through Host, so that the history is empty and the window's handlers of AfterNavigate
        ///     (the anonymous start page, the idle timer) see the home screen.
        /// </summary>
        private void FirstLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooked at once because WPF raises Loaded again whenever the control is reattached;
            // left hooked, every reload would send the user home.
            Loaded -= FirstLoaded;
            Host.GoHome();
        }

        public Theme Theme
        {
            get { return _theme; }
            set
            {
                _theme = value;
                // Clearing first makes a new Theme replace the home screen rather than add to it;
                // a null Theme leaves it empty.
                groups.Children.Clear();
                foreach (var group in value?.Groups ?? new List<ThemeGroup>())
                {
                    groups.Children.Add(new TextBlock { Text = group.Name, FontSize = 24, Margin = new Thickness(8, 16, 8, 4) });
                    var panel = CreateButtonsPanel();
                    // Only plugins whose Visibility is Visible get a button; the group heading is
                    // added even when none do.
                    foreach (var plugin in group.AppearancePlugins.Where(p => p.Visibility == Visibility.Visible))
                    {
                        var button = new Button { Content = plugin.Name, Margin = new Thickness(8), Padding = new Thickness(24), MinWidth = 200, FontSize = 20 };
                        var name = plugin.Name;
                        button.Click += (sender, args) =>
                        {
                            // The lookup runs at click time, so a plugin loaded after the theme
                            // was set is still found, and a missing one triggers
                            // NotifyUnsupportedFeature.
                            if (Host.LoadedIPlugins.ContainsKey(name))
                                Host.LoadedIPlugins[name].Call();
                            else
                                Host.Window.NotifyUnsupportedFeature();
                        };
                        panel.Children.Add(button);
                    }
                    groups.Children.Add(panel);
                }
            }
        }

        /// <summary>
        /// Starts true because pageHost holds nothing before the first GoHome; Navigate sets it
        /// false and GoHome sets it true.
        /// </summary>
        public bool IsHomeTheCurrentPage { get; private set; } = true;

        public PanaceaWindowStatus WindowStatus
        {
            get
            {
                var window = Window.GetWindow(this);
                // Before the control is in a window it reports Maximized; any state other than
                // Maximized, minimized included, counts as Windowed.
                return window == null || window.WindowState == WindowState.Maximized
                    ? PanaceaWindowStatus.Maximized
                    : PanaceaWindowStatus.Windowed;
            }
        }

        /// <summary>
        ///     The panel that holds the buttons of a theme group on the home screen.
        /// </summary>
        protected virtual Panel CreateButtonsPanel()
        {
            // Called once per group each time Theme is set; subclasses override it to change the
            // home-screen layout.
            return new WrapPanel();
        }

        #region Pages

        public void Navigate(UserControl page)
        {
            // Hidden on every page change so that a keyboard opened for a field of the old page
            // does not stay over the new one.
            HideKeyboard();
            homeScreen.Visibility = Visibility.Collapsed;
            pageHost.Content = page;
            pageHost.Visibility = Visibility.Visible;
            IsHomeTheCurrentPage = false;
            // Only page types marked Animatable, inherited marks included, fade in from opacity 0
            // over 250 ms; a null page shows an empty page host.
            if (page != null && page.GetType().IsDefined(typeof(AnimatableAttribute), true))
                pageHost.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(250)));
        }

        public void GoHome()
        {
            HideKeyboard();
            // Removing the page from the visual tree makes WPF raise its Unloaded event.
            pageHost.Content = null;
            pageHost.Visibility = Visibility.Collapsed;
            homeScreen.Visibility = Visibility.Visible;
            IsHomeTheCurrentPage = true;
        }

        #endregion

        #region Popups

        public IPopup ShowPopup(FrameworkElement content, string title = null, PopupType type = PopupType.None,
            bool disableParent = false, bool closeOnBackgroundTouch = false)
        {
            // Content already in a popup is closed there first, so showing the same element again
            // moves it to the new popup; a WPF element can have only one parent.
            HidePopup(content);
            var popup = new ShownPopup { Content = content, Layer = new Grid(), Presenter = new ContentControl { Content = content, Focusable = false } };
            // The backdrop covers the whole layer and takes the touches meant for what lies below;
            // closeOnBackgroundTouch has effect only when the backdrop is there.
            if (disableParent || type == PopupType.WithBlockingBackground)
            {
                // Black at alpha 0x99, which is 153 of 255, or 60 percent opacity.
                var blocker = new Border { Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)) };
                if (closeOnBackgroundTouch)
                    blocker.MouseLeftButtonUp += (sender, args) => HidePopup(popup);
                popup.Layer.Children.Add(blocker);
            }
            var box = new DockPanel { Background = Brushes.White };
            // Every type but Fullscreen gets a centred white box with a coloured header;
            // Fullscreen fills the layer and gets a corner close button instead.
            if (type != PopupType.Fullscreen)
            {
                box.HorizontalAlignment = HorizontalAlignment.Center;
                box.VerticalAlignment = VerticalAlignment.Center;
                box.Margin = new Thickness(40);
                box.MinWidth = 400;
                Tuple<string, Brush> look;
                // Types without an entry, such as None, get no symbol on dim gray.
                if (!PopupLooks.TryGetValue(type, out look))
                    look = Tuple.Create("", (Brush)Brushes.DimGray);
                var header = new DockPanel { Background = look.Item2 };
                DockPanel.SetDock(header, Dock.Top);
                // Without a close button, the popup closes only through code, or through the
                // backdrop when closeOnBackgroundTouch was asked.
                if (type != PopupType.AlertNoCloseButton)
                {
                    var close = CloseButton(popup);
                    DockPanel.SetDock(close, Dock.Right);
                    header.Children.Add(close);
                }
                // Trim drops the stray space when the symbol is empty or the title is null: Info
                // titled Saved reads as the info symbol, a space and Saved, and None with no title
                // gives an empty header text.
                header.Children.Add(new TextBlock
                {
                    Text = (look.Item1 + " " + title).Trim(),
                    Foreground = Brushes.White,
                    FontSize = 22,
                    Margin = new Thickness(12),
                    VerticalAlignment = VerticalAlignment.Center
                });
                box.Children.Add(header);
            }
            box.Children.Add(popup.Presenter);
            popup.Layer.Children.Add(box);
            // Added after the box so that it draws above it, at the top right of the layer.
            if (type == PopupType.Fullscreen)
                popup.Layer.Children.Add(CloseButton(popup));
            // Later layers are added last and so draw above earlier popups.
            popups.Children.Add(popup.Layer);
            _popups.Add(popup);
            return popup;
        }

        private Button CloseButton(IPopup popup)
        {
            var close = new Button { Content = "\u2715", Width = 48, Height = 48, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            // Captures the popup rather than its content, so the button closes exactly this popup
            // even if the same content is shown again later.
            close.Click += (sender, args) => HidePopup(popup);
            return close;
        }

        public void HidePopup(IPopup popup)
        {
            // Null, a popup not made here, or one already hidden is ignored, so repeated calls do
            // nothing.
            var shown = popup as ShownPopup;
            if (shown == null || !_popups.Remove(shown))
                return;
            popups.Children.Remove(shown.Layer);
            // Detaching the content lets it be shown again in another popup or page.
            shown.Presenter.Content = null;
            // Closed is raised last, synchronously, after the layer is gone, so handlers run
            // inside HidePopup and see the popup already removed.
            shown.OnClosed();
        }

        public void HidePopup(FrameworkElement content)
        {
            // With no popup showing this content, null goes to the IPopup overload and nothing
            // happens.
            HidePopup(_popups.FirstOrDefault(p => p.Content == content));
        }

        /// <summary>
        /// The IPopup handed to callers; it holds the layer put into the popups panel and the
        /// presenter whose content is cleared on close.
        /// </summary>
        private class ShownPopup : IPopup
        {
            public FrameworkElement Content;
            public Grid Layer;
            public ContentControl Presenter;

            public event EventHandler Closed;

            public void OnClosed()
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Toasts and notifications

        public void Toast(string text, int milliseconds)
        {
            toastText.Text = text;
            toast.Visibility = Visibility.Visible;
            // Removing the running animation first lets a new toast restart the fade from full
            // opacity.
            toast.BeginAnimation(OpacityProperty, null);
            // The text stays fully visible for the given milliseconds and then fades over 500 ms:
            // 2000 gives 2.5 s in all. Afterwards the toast stays Visible at opacity 0 until the
            // next call.
            toast.BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(500))
            {
                BeginTime = TimeSpan.FromMilliseconds(milliseconds)
            });
        }

        public Control Notify(string text, Action onClick = null)
        {
            var notification = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(12, 6, 12, 6) };
            notification.Click += (sender, args) =>
            {
                // The notification is removed before onClick runs, so the callback can add new
                // notifications without this one staying.
                Refrain(notification);
                onClick?.Invoke();
            };
            notifications.Children.Add(notification);
            return notification;
        }

        /// <summary>
        ///     Removes an element wherever it is shown: a notification, a popup's content or the current page.
        /// </summary>
        public void Refrain(FrameworkElement element)
        {
            // Each removal does nothing when the element is not there, so any element can be
            // passed.
            HidePopup(element);
            notifications.Children.Remove(element);
            // GoBack lets the history decide what replaces a page that removes itself.
            if (element != null && pageHost.Content == element)
                Host.GoBack();
        }

        #endregion

        #region Keyboard and fullscreen

        public void ShowKeyboard(KeyboardTypes type)
        {
            // Numeric and Date choose their own keyboards and every other type gets the normal
            // one; all three come from Host.Window, which must be set by then.
            keyboard.Content = type == KeyboardTypes.Numeric
                ? Host.Window.NumericKeyboard
                : type == KeyboardTypes.Date ? Host.Window.DateKeyboard : Host.Window.NormalKeyboard;
            keyboard.Visibility = Visibility.Visible;
        }

        public void HideKeyboard()
        {
            keyboard.Visibility = Visibility.Collapsed;
        }

        public void EnableFullscreen()
        {
            // Only the chrome is collapsed; pages, popups, toasts and the keyboard keep their
            // places.
            chrome.Visibility = Visibility.Collapsed;
        }

        public void DisableFullscreen()
        {
            chrome.Visibility = Visibility.Visible;
        }

        #endregion

        #region Chrome

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Host.GoBack();
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            Host.GoHome();
        }

        private void Account_Click(object sender, RoutedEventArgs e)
        {
            // A null user ID means nobody is signed in, so Account leads to sign-in instead.
            if (Host.User.ID != null)
                Host.Window.NavigateToUserAccountPage();
            else
                Host.Window.NavigateToLogin();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            Host.Window.Help();
        }

        private void Lock_Click(object sender, RoutedEventArgs e)
        {
            Host.Window.Lock();
        }

        private void Window_HelpStatusChanged(object sender, bool active)
        {
            // ClearValue returns the button to the background its style gives rather than forcing
            // a colour.
            if (active)
                helpButton.Background = Brushes.Gold;
            else
                helpButton.ClearValue(BackgroundProperty);
        }

        #endregion

        public void Dispose()
        {
            // Unhooked first so that the window no longer calls into a disposed manager.
            if (Host.Window != null)
                Host.Window.HelpStatusChanged -= Window_HelpStatusChanged;
            // ToList takes a copy because HidePopup removes from _popups during the loop; each
            // popup's Closed handlers still run.
            foreach (var popup in _popups.ToList())
                HidePopup(popup);
            keyboard.Content = null;
            pageHost.Content = null;
        }
    }
}

namespace ThemeManagers.Modern
{
    /// <summary>
    ///     The theme's buttons as tiles that wrap.
    /// </summary>
    public class ThemeManager : ThemeManagerBase
    {
    }
}

namespace ThemeManagers.Material
{
    /// <summary>
    ///     The theme's buttons in a grid of equal cells.
    /// </summary>
    public class ThemeManager : ThemeManagerBase
    {
        protected override Panel CreateButtonsPanel()
        {
            // Four equal columns with rows added as needed: six buttons fill one row and half of
            // the next.
            return new UniformGrid { Columns = 4 };
        }
    }
}

namespace ThemeManagers.Classic
{
    /// <summary>
    ///     The theme's buttons in a list.
    /// </summary>
    public class ThemeManager : ThemeManagerBase
    {
        protected override Panel CreateButtonsPanel()
        {
            // A vertical stack, one button per row.
            return new StackPanel();
        }
    }
}
