using System;
using System.ComponentModel;

namespace PanaceaLib.WebBrowser
{
    /// <summary>
    ///     Ends the browser's session (its cookies) on sign-out.
    /// </summary>
    public static class DeleteSession
    {
        public static void ClearSession()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    ///     Clears the browser's cache on sign-out.
    /// </summary>
    public static class ClearCacheHelper
    {
        public static void ClearCache()
        {
            throw new NotImplementedException();
        }
    }
}

namespace PanaceaLib.WebBrowser.Windows.WebBrowser
{
    public class WebBrowserNavigatingEventArgs : CancelEventArgs
    {
        public Uri Url { get; set; }
    }

    public class WebBrowserNavigatedEventArgs : EventArgs
    {
        public Uri Url { get; set; }
    }

    public class WebBrowserNewWindowEventArgs : CancelEventArgs
    {
        public string Url { get; set; }
    }
}

namespace PanaceaLib.WebBrowser.Windows.Forms
{
    using PanaceaLib.WebBrowser.Windows.WebBrowser;

    /// <summary>
    ///     The Windows Forms browser, raising its navigation events with their addresses and telling when an input
    ///     element gets (with its type) and loses the focus.
    /// </summary>
    public class WebBrowserEx : System.Windows.Forms.WebBrowser
    {
        public new event EventHandler<WebBrowserNavigatingEventArgs> Navigating;
        public new event EventHandler<WebBrowserNavigatedEventArgs> Navigated;
        public new event EventHandler<WebBrowserNewWindowEventArgs> NewWindow;
        public event EventHandler<string> InputElementGotFocus;
        public event EventHandler InputElementLostFocus;
    }
}
