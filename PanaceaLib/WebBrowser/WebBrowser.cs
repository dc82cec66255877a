using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PanaceaLib.WebBrowser
{
    /// <summary>
    ///     Ends the browser's session (its cookies) on sign-out.
    /// </summary>
    public static class DeleteSession
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static void ClearSession()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }
    }

    /// <summary>
    ///     Clears the browser's cache on sign-out.
    /// </summary>
    public static class ClearCacheHelper
    {
        public static void ClearCache()
        {
            // 8: temporary Internet files.
            Process.Start(new ProcessStartInfo("RunDll32.exe", "InetCpl.cpl,ClearMyTracksByProcess 8") { CreateNoWindow = true, UseShellExecute = false });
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
    using WinForms = System.Windows.Forms;
    using PanaceaLib.WebBrowser.Windows.WebBrowser;

    /// <summary>
    ///     The Windows Forms browser, raising its navigation events with their addresses and telling when an input
    ///     element gets (with its type) and loses the focus.
    /// </summary>
    public class WebBrowserEx : WinForms.WebBrowser
    {
        private WinForms.HtmlDocument _document;

        public new event EventHandler<WebBrowserNavigatingEventArgs> Navigating;
        public new event EventHandler<WebBrowserNavigatedEventArgs> Navigated;
        public new event EventHandler<WebBrowserNewWindowEventArgs> NewWindow;
        public event EventHandler<string> InputElementGotFocus;
        public event EventHandler InputElementLostFocus;

        protected override void OnNavigating(WinForms.WebBrowserNavigatingEventArgs e)
        {
            base.OnNavigating(e);
            var args = new WebBrowserNavigatingEventArgs { Url = e.Url, Cancel = e.Cancel };
            Navigating?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnNavigated(WinForms.WebBrowserNavigatedEventArgs e)
        {
            base.OnNavigated(e);
            Navigated?.Invoke(this, new WebBrowserNavigatedEventArgs { Url = e.Url });
        }

        /// <summary>
        ///     The new window's address is the link that was activated, or else the one the status bar shows.
        /// </summary>
        protected override void OnNewWindow(CancelEventArgs e)
        {
            base.OnNewWindow(e);
            var url = Document?.ActiveElement?.GetAttribute("href");
            var args = new WebBrowserNewWindowEventArgs { Url = string.IsNullOrEmpty(url) ? StatusText : url, Cancel = e.Cancel };
            NewWindow?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnDocumentCompleted(WinForms.WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            var document = Document;
            if (document == null || document == _document)
                return;
            _document = document;
            document.Focusing += Document_Focusing;
            document.LosingFocus += Document_LosingFocus;
        }

        private static bool IsInput(WinForms.HtmlElement element)
        {
            return element != null && (element.TagName == "INPUT" || element.TagName == "TEXTAREA");
        }

        private void Document_Focusing(object sender, WinForms.HtmlElementEventArgs e)
        {
            var element = Document?.ActiveElement;
            if (!IsInput(element))
                return;
            var type = element.GetAttribute("type");
            InputElementGotFocus?.Invoke(this, string.IsNullOrEmpty(type) || element.TagName == "TEXTAREA" ? "text" : type.ToLowerInvariant());
        }

        private void Document_LosingFocus(object sender, WinForms.HtmlElementEventArgs e)
        {
            if (IsInput(Document?.ActiveElement))
                InputElementLostFocus?.Invoke(this, EventArgs.Empty);
        }
    }
}
