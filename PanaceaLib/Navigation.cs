/*
 * Keeps a stack of the pages shown since home and drives page changes through Host.ThemeManager.
 * Every move first raises BeforeNavigate with the page being left, and GoBack raises Back before
 * that. A handler that sets Cancel stops the move before the stack changes. After the stack and
 * the shown page are updated, AfterNavigate reports the new page, or null for home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace PanaceaLib
{
    public class BeforeNavigateEventArgs : EventArgs
    {
        public BeforeNavigateEventArgs(UserControl page)
        {
            Page = page;
        }

        /// <summary>
        ///     The page that is being left.
        /// </summary>
        public UserControl Page { get; }

        public bool Cancel { get; set; }
    }

    public class NavigationEntry
    {
        public UserControl Page { get; set; }
    }

    /// <summary>
    ///     The pages shown since home, the last one being the current page.
    /// </summary>
    public static class NavigationManager
    {
        private static readonly List<NavigationEntry> Entries = new List<NavigationEntry>();

        public static event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        public static event EventHandler<BeforeNavigateEventArgs> Back;
        public static event EventHandler<UserControl> AfterNavigate;

        public static int GetNavigationEntriesCount()
        {
            return Entries.Count;
        }

        public static NavigationEntry GetLastEntry()
        {
            return Entries.LastOrDefault();
        }

        public static void ShowPage(UserControl page, bool keepInHistory)
        {
            if (Cancelled(BeforeNavigate))
                return;
            // Without history the current entry is replaced: with [A, B], ShowPage(C, false)
            // leaves [A, C], so GoBack then returns to A.
            if (!keepInHistory && Entries.Count > 0)
                Entries.RemoveAt(Entries.Count - 1);
            Entries.Add(new NavigationEntry { Page = page });
            // With no theme manager set, the history still changes and AfterNavigate is still
            // raised.
            Host.ThemeManager?.Navigate(page);
            AfterNavigate?.Invoke(null, page);
        }

        public static void GoBack()
        {
            // Back is asked first; if it cancels, BeforeNavigate is never raised.
            if (Cancelled(Back) || Cancelled(BeforeNavigate))
                return;
            if (Entries.Count > 0)
                Entries.RemoveAt(Entries.Count - 1);
            // Going back from the only page, or from an empty stack, ends on home.
            if (Entries.Count == 0)
            {
                Host.ThemeManager?.GoHome();
                AfterNavigate?.Invoke(null, null);
                return;
            }
            var page = Entries.Last().Page;
            Host.ThemeManager?.Navigate(page);
            AfterNavigate?.Invoke(null, page);
        }

        public static void GoHome()
        {
            if (Cancelled(BeforeNavigate))
                return;
            Entries.Clear();
            Host.ThemeManager?.GoHome();
            AfterNavigate?.Invoke(null, null);
        }

        private static bool Cancelled(EventHandler<BeforeNavigateEventArgs> handler)
        {
            // All handlers share one args object, so a later handler can clear a Cancel set by an
            // earlier one; the last value wins.
            var args = new BeforeNavigateEventArgs(GetLastEntry()?.Page);
            handler?.Invoke(null, args);
            return args.Cancel;
        }
    }
}
