/*
 * Main window of the host: it implements IPluginHostWindow and holds the active theme manager
 * inside containergrid, along with the keyboards and the media player container. Plugins call into
 * it to download through IBTCache, to run work behind a blocking window, and to start the login,
 * register and password recovery page flows, which report back through success and cancel
 * callbacks. A 20-second idle timer that runs only while the home page is shown can start a
 * screensaver, suspend the machine or show a blank lock page. SetTheme swaps theme managers by
 * layout style, and Help plays guides found in assembly resources for each visible control in
 * turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using Panacea.Code;
using Panacea.Controls;
using Panacea.Pages;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Interfaces;
using PanaceaLib.Media;
using PanaceaLib.MasterSlave;
using PanaceaLib.Multilinguality;
using PanaceaLib.ServerResponses;
using PanaceaLib.UserHelp;
using static PanaceaLib.Utils;
using WindowsInput;
using Application = System.Windows.Forms.Application;
using Timer = System.Timers.Timer;



namespace Panacea
{
    /// <summary>
    /// Interaction logic for ibt.xaml
    /// </summary>
    public partial class PanaceaWindow : Window, IPluginHostWindow
    {
        /// <summary>
        /// Blocking window shown while _runningTasks is above zero. Window_Loaded creates it, so
        /// busy calls made before then only change the counter and show nothing.
        /// </summary>
        private UiBlockWindow _doingWork;

        /// <summary>
        /// Number of DoWhileBusy calls still awaiting their action; each call adds one before
        /// awaiting and removes one in its finally block.
        /// </summary>
        private int _runningTasks;
        #region private vars

        /// <summary>
        /// Content of the popup opened by the latest RequestService call; each call replaces it.
        /// </summary>
        private RequestServicePopup rsp;

        /// <summary>
        /// Handle returned by ShowPopup for rsp. Its Closed event decides whether the denied
        /// callback runs.
        /// </summary>
        private IPopup _requestServicePopup;

        /// <summary>
        /// Progress through the Ctrl+D then 7, 8, 9 key sequence: 0 before 7, 1 after 7, 2 after 8.
        /// Any other key resets it to 0.
        /// </summary>
        private int _showDev;

        private static readonly AutoResetEvent SEvent = new AutoResetEvent(false);

        /// <summary>
        /// Network notice now on screen; it is withdrawn through ThemeManager.Refrain before a new
        /// one is posted, so only one notice shows at a time.
        /// </summary>
        private Control networkchangeControl;

        /// <summary>
        /// Polls idle time every 20 seconds. AfterNavigate starts it only while the home page is
        /// current and stops it on every other page.
        /// </summary>
        private Timer activityTimer;


        /// <summary>
        /// Screensaver process started by the idle timer; Unlock kills it if it has not exited.
        /// </summary>
        internal Process screensaver;
        /// <summary>
        /// Set when the screensaver is launched and cleared once idle time drops below the timeout,
        /// so each idle period launches it at most once.
        /// </summary>
        internal bool screensaverRunning;

        /// <summary>
        /// Windowed keyboard created on first use by ShowOnScreenKeyboard and reused after that.
        /// </summary>
        private WindowedKeyboard wkb;

        private UserGuide pageGuide;
        private UserGuide managerGuide;

        /// <summary>
        /// Visible user controls gathered by Help, in reversed order, that Playguide walks by
        /// _currentGuideIndex.
        /// </summary>
        private List<UserControl> _helpControls;

        private int _currentGuideIndex;
        #endregion

        [DllImport("kernel32.dll")]
        private static extern Boolean TerminateThread(IntPtr hThread, UInt32 dwExitCode);

        [DllImport("kernel32.dll")]
        static extern IntPtr OpenThread(uint dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        public IThemeManager ThemeManager { get; set; }

        public FrameworkElement NormalKeyboard { get; set; }

        public EasyDatePicker DateKeyboard { get; set; }

        public RandomNumberKeyboard NumericKeyboard { get; set; }

        /// <summary>
        /// Top entry of the navigation stack, or null when the stack is empty.
        /// </summary>
        public UserControl CurrentPage
        {
            get
            {
                if (NavigationManager.GetNavigationEntriesCount() > 0)
                    return NavigationManager.GetLastEntry().Page;
                return null;
            }
        }

        public Task Restart(string reason, Exception ex = null)
        {
            return App.Restart(reason, ex);
        }

        public void EnableFullscreen()
        {
            ThemeManager.EnableFullscreen();
        }

        public void DisableFullscreen()
        {
            ThemeManager.DisableFullscreen();
        }

        public void StartTutorial()
        {
            Host.ShowPage(new Tutorials.TutorialContainer());
        }

        /// <summary>
        /// Shows a progress control, then either serves bytes from the IBTCache entry for url or
        /// downloads them with WebClient, stores them in the cache and hands them to
        /// downloadedCallback. The control closes on every path, whether the data was cached,
        /// downloaded, cancelled or failed.
        /// </summary>
        public void DownloadData(string url, Action<byte[]> downloadedCallback, Action failedCallback)
        {
            var f = new DownloadFileControl();
            f.Show();
            var entry = IBTCache.GetDataEntry(url);
            // Cache hit: the callback runs at once and nothing is fetched.
            if (entry.Exists)
            {
                f.Close();
                if (downloadedCallback != null)
                    downloadedCallback(entry.Data);
            }
            else
            {
                var wc = new WebClient();

                // Cancel closes the control and stops the transfer; the completed handler then
                // sees Cancelled and only disposes the client.
                f.Cancel += (oo, ee) =>
                {
                    f.Close();
                    if (wc.IsBusy)
                        wc.CancelAsync();
                };
                wc.DownloadDataCompleted += (oo, ee) =>
                {
                    if (!ee.Cancelled)
                    {
                        try
                        {
                            f.Close();
                            // The result is written to the cache before the callback runs, so a
                            // later call with the same url gets it from the cache.
                            entry.Data = ee.Result;
                            IBTCache.SetEntry(entry);
                            if (downloadedCallback != null)
                                downloadedCallback(ee.Result);
                        }
                        catch
                        {
                            // Reading ee.Result throws when the download failed, which lands here;
                            // failedCallback runs only when an error was recorded.
                            if (ee.Error != null)
                                failedCallback();
                        }
                    }
                    // The client is disposed after every completion: success, failure or cancel.
                    wc.Dispose();
                };
                wc.DownloadProgressChanged += (oo, ee) => f.pb.Value = ee.ProgressPercentage;
                // A malformed or relative url makes new Uri throw. Start-up failures are caught,
                // closing the control, showing a 5-second toast and calling failedCallback.
                try
                {
                    var address = new Uri(url);
                    wc.DownloadDataAsync(address);
                }
                catch
                {
                    f.Close();
                    Host.ThemeManager.Toast(
                        new Translator("core").Translate("The resource could not be found. Please contact support."), 5000);
                    failedCallback();
                }
            }
        }

        /// <summary>
        /// File version of DownloadData: the cache key is the path IBTCache.GetFileName gives for
        /// url, and a file at that path counts as cached. The callback receives the path, not the
        /// bytes.
        /// </summary>
        public void DownloadFile(string url, Action<string> downloadedCallback, Action failedCallback)
        {
            var f = new DownloadFileControl();
            f.Show();
            if (File.Exists(IBTCache.GetFileName(url)))
            {
                f.Close();
                if (downloadedCallback != null)
                    downloadedCallback(IBTCache.GetFileName(url));
            }
            else
            {
                var wc = new WebClient();
                f.Cancel += (oo, ee) =>
                {
                    f.Close();
                    if (wc.IsBusy)
                        wc.CancelAsync();
                };
                wc.DownloadFileCompleted += (oo, ee) =>
                {
                    f.Close();
                    // The file counts as good only if the transfer was neither cancelled nor
                    // failed.
                    if (!ee.Cancelled && ee.Error == null)
                    {
                        if (downloadedCallback != null)
                            downloadedCallback(IBTCache.GetFileName(url));
                    }
                    else
                    {
                        // The partial file is deleted so that the File.Exists check on the next
                        // call does not take an incomplete download as cached.
                        if (File.Exists(IBTCache.GetFileName(url)))
                            File.Delete(IBTCache.GetFileName(url));
                        // A user cancel is quiet; only real failures call failedCallback.
                        if (!ee.Cancelled)
                            failedCallback();
                    }
                    wc.Dispose();
                };
                wc.DownloadProgressChanged += (oo, ee) => f.pb.Value = ee.ProgressPercentage;
                // The target folder is created first, using backslash separators, so the download
                // has a folder to write into.
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(IBTCache.GetFileName(url).Replace("/", "\\"))))
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(IBTCache.GetFileName(url).Replace("/", "\\")));
                try
                {
                    var address = new Uri(url);
                    wc.DownloadFileAsync(address, IBTCache.GetFileName(url).Replace("/", "\\"));
                }
                catch
                {
                    f.Close();
                    Host.ThemeManager.Toast(
                        new Translator("core").Translate("The resource could not be found. Please contact support."), 5000);
                    failedCallback();
                }
            }
        }

        /// <summary>
        /// Runs action while the blocking window is up. The counter lets calls overlap. For two
        /// overlapping calls the count goes 0→1 (show), 1→2 (show), 2→1 (still shown), 1→0 (hide).
        /// The finally block lowers the count even when action throws.
        /// </summary>
        public async Task DoWhileBusy(Func<Task> action)
        {
            _runningTasks++;
            SetTaskLockVisibility();
            try
            {
                await action();
            }
            finally
            {
                _runningTasks--;
                SetTaskLockVisibility();
            }
        }

        /// <summary>
        /// Same counting as the non-generic overload, and it passes the action's result back to the
        /// caller.
        /// </summary>
        public async Task<TResult> DoWhileBusy<TResult>(Func<Task<TResult>> action)
        {
            _runningTasks++;
            SetTaskLockVisibility();
            try
            {
                return await action();
            }
            finally
            {
                _runningTasks--;
                SetTaskLockVisibility();
            }
        }

        /// <summary>
        /// Does nothing until Window_Loaded has created _doingWork. Otherwise it runs on the
        /// window's dispatcher and reads the count under a lock on the window, showing the block
        /// for any nonzero value.
        /// </summary>
        private void SetTaskLockVisibility()
        {
            if (_doingWork == null)
                return;
            this.Dispatcher.Invoke(() =>
            {
                lock (this) //prevents race conditions
                {
                    if (_runningTasks == 0)
                        _doingWork.Hide();
                    else
                        _doingWork.Show();
                }
            });
        }

        /// <summary>
        /// Offers a service in a fullscreen popup with three outcomes. Sign in starts the login
        /// flow with the same callbacks. Click opens ServiceWizard with success. Closing the popup
        /// any other way calls denied.
        /// </summary>
        public void RequestService(string text, Action success, Action denied)
        {
            EventHandler click = null;
            EventHandler signin = null;
            EventHandler closed = null;
            var isGoingToBuy = false;
            signin = (oo, ee) =>
            {
                // The flag is set before HidePopup, so if hiding raises Closed, the closed handler
                // does not call denied.
                isGoingToBuy = true;
                Host.ThemeManager.HidePopup(_requestServicePopup);
                NavigateToLogin(success, denied);
            };
            click = (oo, ee) =>
            {
                isGoingToBuy = true;
                var page = new ServiceWizard(success);
                Host.ThemeManager.HidePopup(_requestServicePopup);
                // Handlers are detached before the wizard opens so this popup cannot fire them
                // again.
                rsp.Click -= click;
                rsp.SignIn -= signin;
                _requestServicePopup.Closed -= closed;
                Host.ShowPage(page);
            };
            rsp = new RequestServicePopup
            {
                Title = text
            };
            closed = (oo, ee) =>
            {
                rsp.Click -= click;
                rsp.SignIn -= signin;
                _requestServicePopup.Closed -= closed;
                if (!isGoingToBuy)
                    if (denied != null)
                        denied();
            };
            rsp.Click += click;
            rsp.SignIn += signin;
            // Closed can only be hooked after ShowPopup returns the popup handle.
            _requestServicePopup = Host.ThemeManager.ShowPopup(rsp, null, PopupType.Fullscreen);
            _requestServicePopup.Closed += closed;
        }

        /// <summary>
        /// Shows ForgotPasswordPage. LoggedIn runs callback, or goes home if this page is still
        /// current. LoginRequested switches to the login flow with the same callbacks. When the
        /// page unloads, all handlers are removed and cancelCallback runs unless one of the other
        /// two ran first.
        /// </summary>
        internal void NavigateToRecoverPassword(Action callback, Action cancelCallback)
        {
            var doNotCallError = false;
            var p = new ForgotPasswordPage();
            EventHandler success = (oo, ee) =>
            {
                doNotCallError = true;
                if (callback != null)
                {
                    callback();
                }
                else
                {
                    // Without a callback, the flow goes home only if the user is still on this
                    // page, so it does not interrupt a page the user has moved to.
                    if (Host.CurrentPage == p)
                    {
                        Host.GoHome();
                    }
                }
            };
            EventHandler goToLogin = (oo, ee) =>
            {
                doNotCallError = true;
                NavigateToLogin(callback, cancelCallback);
            };
            RoutedEventHandler unloaded = null;
            unloaded = (oo, ee) =>
            {
                p.Unloaded -= unloaded;
                p.LoggedIn -= success;
                p.LoginRequested -= goToLogin;
                if (!doNotCallError)
                {
                    if (cancelCallback != null)
                        cancelCallback();
                }
            };
            p.LoggedIn += success;
            p.LoginRequested += goToLogin;
            p.Unloaded += unloaded;
            Host.ShowPage(p);
        }

        /// <summary>
        /// Shows LoginPage. On a terminal bound as Master it only shows a toast and returns,
        /// calling neither callback. Success, registration and recovery each set doNotCallError, so
        /// leaving the page through them does not count as a cancel.
        /// </summary>
        public void NavigateToLogin(Action callback, Action cancelCallback)
        {
            if (Host.BoundTerminal != null && Host.BoundTerminal.Relation == TerminalRelation.Master)
            {
                Host.ThemeManager.Toast(new Translator("core").Translate("Please use your bedside terminal to access this feature"), 5000);
                return;
            }

            var doNotCallError = false;
            var p = new LoginPage();
            EventHandler success = null;
            // Cancel is detected through Host.BeforeNavigate, filtered to events whose Page is
            // this login page, not through the page's Unloaded event.
            EventHandler<BeforeNavigateEventArgs> unloaded = null;

            success = (oo, ee) =>
            {
                // Detached before the callback runs, so navigation done by the callback is not
                // seen as leaving the page.
                Host.BeforeNavigate -= unloaded;
                p.LoggedIn -= success;

                doNotCallError = true;
                if (callback != null)
                {
                    callback();
                }
                else
                {
                    if (Host.CurrentPage == p)
                    {
                        Host.GoHome();
                    }
                }
            };
            EventHandler goToRegistration = (oo, ee) =>
            {
                Host.BeforeNavigate -= unloaded;
                p.LoggedIn -= success;

                doNotCallError = true;
                // The register and recover flows take over the same callbacks, so the result still
                // reaches the caller after a switch of page.
                NavigateToRegister(callback, cancelCallback);
            };
            EventHandler goToRecover = (oo, ee) =>
            {
                Host.BeforeNavigate -= unloaded;
                p.LoggedIn -= success;

                doNotCallError = true;
                NavigateToRecoverPassword(callback, cancelCallback);
            };
            unloaded = (oo, ee) =>
            {
                // Other navigations are ignored; the handler removes itself only when the event
                // concerns this page.
                if (ee.Page == p)
                {
                    Host.BeforeNavigate -= unloaded;
                    if (!doNotCallError)
                    {
                        if (cancelCallback != null)
                            cancelCallback();
                    }
                }
            };
            p.LoggedIn += success;
            p.RegistrationRequested += goToRegistration;
            p.RecoverPasswordRequested += goToRecover;
            Host.ShowPage(p);
            // Subscribed after ShowPage, so any BeforeNavigate raised while the login page is
            // being shown is not caught.
            Host.BeforeNavigate += unloaded;
        }

        /// <summary>
        /// Shows RegisterPage. Unlike the login flow, success runs callback and then still goes
        /// home if this page is current. Unloading without success or a switch to login calls
        /// cancelCallback.
        /// </summary>
        public void NavigateToRegister(Action callback, Action cancelCallback)
        {
            var doNotCallError = false;
            var p = new RegisterPage();
            EventHandler success = (oo, ee) =>
            {
                doNotCallError = true;
                if (callback != null)
                {
                    callback();
                }
                if (Host.CurrentPage == p)
                {
                    Host.GoHome();
                }
            };
            EventHandler goToLogin = (oo, ee) =>
            {
                doNotCallError = true;
                NavigateToLogin(callback, cancelCallback);
            };
            RoutedEventHandler unloaded = null;
            unloaded = (oo, ee) =>
            {
                p.Unloaded -= unloaded;
                p.Registered -= success;
                p.LoginRequested -= goToLogin;
                if (!doNotCallError)
                    if (cancelCallback != null)
                        cancelCallback();
            };
            p.LoginRequested += goToLogin;
            p.Registered += success;
            p.Unloaded += unloaded;
            Host.ShowPage(p);
        }

        /// <summary>
        /// Runs setup that needs Host. With a bound terminal it refreshes screen casting and
        /// handles "core" messages: turnscreenoff blanks the monitor and stops media, turnscreenon
        /// wakes the monitor, and signout clears any logged-in user. It finishes synchronously and
        /// returns a completed task.
        /// </summary>
        public Task Init()
        {
            if (Host.BoundTerminal != null)
            {
                var container = MediaPlayer as Panacea.MediaPlayer.MediaPlayerContainer;
                if (container != null)
                    container.UpdateScreenCast();

                Host.BoundTerminal.On<dynamic>("core", async obj =>
                {
                    switch ((string)obj.Action.ToString())
                    {
                        case "turnscreenoff":
                            WindowsInput.Monitor.off(new WindowInteropHelper(this).Handle);
                            // Media is stopped on the window's dispatcher because the message
                            // handler is not tied to the UI thread.
                            await Dispatcher.BeginInvoke(new Action(() => { Host.MediaPlayer.Stop(); }));
                            break;
                        case "turnscreenon":
                            WindowsInput.Monitor.on();
                            break;
                        case "signout":
                            if (Host.User.ID != null)
                                await Host.SetUser(null);
                            break;
                    }
                });
            }

            // The showwindowed start-up argument turns the window into a normal, resizable,
            // centred window.
            if (StartupArgs.AllKeys.Contains("showwindowed"))
            {
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            foreach (string key in StartupArgs.Keys)
            {
                Host.Logger.Debug("PanaceaWindow", key + "=" + StartupArgs[key]);
            }

            return Task.CompletedTask;
        }

        #region constructor

        /// <summary>
        /// Builds the media player and the three keyboards and wires navigation, login and logout
        /// events. The idle timer and network watch are set up only outside the designer. Tapping
        /// Hide on the virtual keyboard asks the theme manager to hide it.
        /// </summary>
        public PanaceaWindow()
        {
            InitializeComponent();
            LanguageContext.Instance.LanguageChanged += (oo, ee) => Language = XmlLanguage.GetLanguage(LanguageContext.Instance.Culture.IetfLanguageTag);
            MediaPlayer = new Panacea.MediaPlayer.MediaPlayerContainer(this);
            NormalKeyboard = new VirtualKeyboard();
            DateKeyboard = new EasyDatePicker();
            NumericKeyboard = new RandomNumberKeyboard();
            ((VirtualKeyboard) NormalKeyboard).Hide += (sender, args) => Host.ThemeManager.HideKeyboard();

            Host.AfterNavigate += (sender, page) =>
            {
                // The anonymous start overlay shows only when AnonymousMode is "1", no user is
                // logged in and the home page is current.
                if (StartupArgs["AnonymousMode"] == "1" && Host.User.ID == null && Host.ThemeManager.IsHomeTheCurrentPage)
                {
                    AnonymousUserStartupPage.Visibility = Visibility.Visible;
                }
                else
                {
                    AnonymousUserStartupPage.Visibility = Visibility.Hidden;
                }

                // activityTimer exists only outside design mode; the idle rules run only on the
                // home page because of this start and stop.
                if (Host.ThemeManager.IsHomeTheCurrentPage)
                {
                    activityTimer.Start();
                }
                else
                {
                    activityTimer.Stop();
                }
            };

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

                activityTimer = new Timer();
                activityTimer.Elapsed += (oo, ee) =>
                {
                    // Failures in this tick, such as an unparsable setting or a screensaver that
                    // cannot start, go to the empty catch below and skip the rest of the tick; the
                    // next tick tries again.
                    try
                    {
                        var time = Win32.GetIdleTime();
                        if (!String.IsNullOrEmpty(StartupArgs["ScreensaverTimeout"]))
                        {
                            // Timeouts are in minutes, parsed with en-US so "." is the decimal
                            // mark, and then converted to milliseconds for comparison with the
                            // idle time. Example: "2.5" becomes 150000.
                            double idleTime = Double.Parse(StartupArgs["ScreensaverTimeout"], new CultureInfo("en-US"));
                            idleTime *= 60000;


                            // The screensaver starts only if idle time is past the limit, no media
                            // is playing and it has not already been launched in this idle period.
                            if (time > idleTime && !Host.MediaPlayer.IsPlaying && !screensaverRunning)
                            {
                                ProcessStartInfo proc = new ProcessStartInfo();
                                proc.FileName = StartupArgs["ScreensaverFile"];
                                proc.Arguments = "\\s";


                                screensaver = new Process();

                                screensaver.StartInfo = proc;
                                screensaver.Start();
                                screensaverRunning = true;

                            }
                            else if (time < idleTime)
                            {
                                screensaverRunning = false;
                            }
                        }

                        if (!String.IsNullOrEmpty(StartupArgs["SleepTimeout"]))
                        {
                            double idleTime = Double.Parse(StartupArgs["SleepTimeout"], new CultureInfo("en-US"));
                            idleTime *= 60000;

                            // Suspends through SetSuspendState with force and disableWakeEvent
                            // both true. This is checked on every tick while idle and no media is
                            // playing.
                            if (time > idleTime && !Host.MediaPlayer.IsPlaying)
                                Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, true, true);
                        }

                        if (!String.IsNullOrEmpty(StartupArgs["TurnOffScreenTimeout"]))
                        {
                            double idleTime = Double.Parse(StartupArgs["TurnOffScreenTimeout"], new CultureInfo("en-US"));
                            idleTime *= 60000;

                            // Blank lock page; Unlock removes it later with GoBack.
                            if (time > idleTime && !Host.MediaPlayer.IsPlaying)
                                Dispatcher.Invoke(() => { Host.ShowPage(new LockBlankPage(false)); });
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                };
                // On login the overlay hides, and a Slave terminal sends turnscreenon to its bound
                // terminal, which handles it in Init's core handler.
                Host.UserLoggedIn += (oo, user) =>
                {
                    AnonymousUserStartupPage.Visibility = Visibility.Hidden;
                    if (Host.BoundTerminal?.Relation == TerminalRelation.Slave)
                    {
                        Host.BoundTerminal.Send("core", new { Action = "turnscreenon" });
                    }
                };
                Host.UserLoggedOut += (oo, user) =>
                {
                    // Browser session and cache are cleared on logout so the next user does not
                    // inherit them.
                    PanaceaLib.WebBrowser.DeleteSession.ClearSession();
                    PanaceaLib.WebBrowser.ClearCacheHelper.ClearCache();

                    if (Host.BoundTerminal?.Relation == TerminalRelation.Slave)
                        Host.BoundTerminal.Send("core", new { Action = "turnscreenon" });
                    if (StartupArgs["AnonymousMode"] == "1" && Host.User.ID == null && Host.ThemeManager.IsHomeTheCurrentPage)
                    {
                        AnonymousUserStartupPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        AnonymousUserStartupPage.Visibility = Visibility.Hidden;
                    }
                };
                // 20000 ms between idle checks. Starting the timer is left to AfterNavigate.
                activityTimer.Interval = 20000;
            }
        }

        #endregion

        #region networkhandling

        /// <summary>
        /// Handles a network change on the UI thread. It withdraws the previous notice, then posts
        /// "restored" (only when no terminal is bound) or a no-network notice.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (networkchangeControl != null)
                    ThemeManager.Refrain(networkchangeControl);
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    if (Host.BoundTerminal == null)
                        networkchangeControl = ThemeManager?.Notify("Network connection has been restored");
                }
                else
                {
                    NotifyNoNetwork();
                    return;
                }
            });
        }


        private void NotifyNoNetwork()
        {
            // The notice's action is this same method, so invoking it posts a fresh no-network
            // notice and replaces networkchangeControl.
            networkchangeControl = ThemeManager?.Notify("No network available", () => { NotifyNoNetwork(); });
        }

        #endregion

        #region events

        private void Grid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling boundary feedback keeps WPF from moving the window when a touch pan reaches
            // its limit.
            e.Handled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Creates the blocking window used by SetTaskLockVisibility and scales fonts to a
        /// 1920-pixel-wide design. Example: a width of 1280 gives a ratio of about 0.667,
        /// recomputed on each resize.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _doingWork = new UiBlockWindow();
            Common.BringWindowInFront(this);

            Host.FontSizeRatio = ActualWidth/1920;

            SizeChanged += (oo, ee) =>
            {
                Host.FontSizeRatio = ActualWidth/1920;
                Host.ResizeFonts();
            };
        }

        private void ibt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With a debugger attached, Escape opens the developer page directly.
            if (e.Key == Key.Escape)
                if (Debugger.IsAttached)
                {
                    ShowDeveloperPage();
                    e.Handled = true;
                    return;
                }
            // While Left Ctrl and D are held, pressing 7, 8 and 9 in that order opens the
            // developer page. Pressing 8 first, or any other key in between, drops the state back
            // to 0.
            if (InputSimulator.IsKeyDown(VirtualKeyCode.LCONTROL) && InputSimulator.IsKeyDown(VirtualKeyCode.VK_D))
            {
                if (e.Key == Key.D7 && _showDev == 0)
                {
                    _showDev = 1;
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.D8 && _showDev == 1)
                {
                    _showDev = 2;
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.D9 && _showDev == 2)
                {
                    e.Handled = true;
                    ShowDeveloperPage();
                    _showDev = 0;
                    return;
                }
            }
            _showDev = 0;
            e.Handled = false;
        }

        /// <summary>
        /// Opens the developer page in a separate, non-modal window owned by this one.
        /// </summary>
        private void ShowDeveloperPageAsWindow()
        {
            var win = new Window
            {
                Content = new DeveloperPage(),
                Title = "Developers",
                Owner = this
            };
            win.Show();
        }

        public void ShowDeveloperPage()
        {
            // Guard so repeated requests do not stack developer pages.
            if (Host.CurrentPage is DeveloperPage)
                return;
            Host.ShowPage(new DeveloperPage());
        }

        #endregion

        public IMediaPlayerContainer MediaPlayer { get; private set; }

        /// <summary>
        /// Creates a new keyboard window on every call and returns it to the caller, who owns it
        /// from then on.
        /// </summary>
        public Window ShowWindowedKeyboard()
        {
            var w = new WindowedKeyboard();
            w.Show();
            return w;
        }

        public async void RestartApplication()
        {
            await App.Restart("RestartApplication called");
        }

        private void PanaceaWindow_OnClosed(object sender, EventArgs e)
        {
            // Closing the main window shuts down the whole application.
            App.ShutDownSafe();
        }


        public void NavigateToUserAccountPage()
        {
            Host.ShowPage(new MyAccountPage(), true);
        }

        /// <summary>
        /// Places the shared keyboard 250 units tall along the bottom of the primary screen. Screen
        /// pixels are converted to WPF units using the internal DpiX and Dpi values read by
        /// reflection, divided by 96. Maximized, it is 1000 wide and centred: a 1920-pixel screen
        /// at 96 dpi gives a left edge of 960 - 500 = 460.
        /// </summary>
        public void ShowOnScreenKeyboard()
        {
            if (wkb == null)
                wkb = new WindowedKeyboard();
            var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX",
                BindingFlags.NonPublic | BindingFlags.Static);
            var dpiYProperty = typeof(SystemParameters).GetProperty("Dpi",
                BindingFlags.NonPublic | BindingFlags.Static);
            var dpiX = (int) dpiXProperty.GetValue(null, null)/96.0;
            var dpiY = (int) dpiYProperty.GetValue(null, null)/96.0;
            var keyboardWidth = 1000;
            var wkbLeft = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width/dpiX)/2 - 500;
            // When not maximized, the keyboard fills the working-area width left beside the
            // window, in working-area pixels. Example: width 1920 and ActualWidth 1440 give 480
            // wide with left = 960 - 240 + 720 = 1440.
            if (Host.ThemeManager.WindowStatus != PanaceaWindowStatus.Maximized)
            {
                keyboardWidth = (int) (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - ActualWidth);
                wkbLeft = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width/2 - keyboardWidth/2 +
                          ActualWidth/2;
            }
            wkb.Width = keyboardWidth;
            wkb.Height = 250;
            wkb.Left = wkbLeft;
            wkb.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height/dpiY - 250;
            wkb.Show();
        }

        public void HideOnScreenKeyboard()
        {
            if (wkb != null)
                wkb.Hide();
        }

        public void NotifyUnsupportedFeature()
        {
            Host.ThemeManager.ShowPopup(new DemoPluginPage(), null, PopupType.Fullscreen);
        }

        public void NavigateToServiceWizard()
        {
            Host.ShowPage(new ServiceWizard());
        }

        /// <summary>
        /// Runs on the UI thread: it kills a running screensaver, leaves the blank lock page if it
        /// is current, and wakes the monitor.
        /// </summary>
        public void Unlock()
        {
            Dispatcher.Invoke(() =>
            {
                if (screensaver != null && !screensaver.HasExited)
                    screensaver.Kill();

                if (CurrentPage?.GetType() == typeof (LockBlankPage))
                    Host.GoBack();

                WindowsInput.Monitor.on();
            });
        }

        /// <summary>
        /// An anonymous session gets LockPage and a logged-in user gets LockPageForUser, each shown
        /// fullscreen. The page is given its own popup handle after ShowPopup returns it.
        /// </summary>
        public void Lock()
        {
            if (Host.User.ID == null)
            {
                var p = new LockPage();
                var popup = Host.ThemeManager.ShowPopup(p, null, PopupType.Fullscreen);
                p.Popup = popup;
            }
            else
            {
                var p = new LockPageForUser();
                var popup = Host.ThemeManager.ShowPopup(p, null, PopupType.Fullscreen);
                p.Popup = popup;
            }
        }

        /// <summary>
        /// Static, so the last applied theme is shared by every window instance.
        /// </summary>
        private static Theme _currentTheme { get; set; }

        /// <summary>
        /// Applies theme. It returns early if theme is the same object as the current one.
        /// Otherwise it hides appearance buttons whose plugin is not loaded, swaps the theme
        /// manager if the layout style changed, and reassigns each plugin's main button.
        /// </summary>
        public async Task SetTheme(Theme theme)
        {
            Theme = theme;
            if (_currentTheme == theme) return;
            _currentTheme = theme;
            _currentTheme.Groups.ForEach(
                g =>
                {
                    // A button is hidden when no loaded plugin has its name and ShowAlways is
                    // false. Example: a theme lists "X", but X is not among LoadedIPlugins, so its
                    // button is hidden.
                    if (g.AppearancePlugins.Any(ap => Host.LoadedIPlugins.All(lp => lp.Key != ap.Name) && ap.ShowAlways == false))
                    {
                        g.AppearancePlugins.Where(ap => Host.LoadedIPlugins.All(lp => lp.Key != ap.Name) && ap.ShowAlways == false).ToList().ForEach(aPlugin => aPlugin.Visibility = Visibility.Hidden);
                    }
                }
                );


            string t = null;
            if (Host.ThemeManager != null)
            {
                t = Host.ThemeManager.GetType().FullName;
            }

            // The swap happens only when the current manager's full type name differs from
            // "ThemeManagers.<LayoutStyle>.ThemeManager". Example: a Modern manager with a
            // Material theme triggers a swap, while Material with Material only updates the theme.
            if (t != "ThemeManagers." + _currentTheme.LayoutStyle + ".ThemeManager")
            {
                try
                {
                    #region Theme

                    #region SetTheme for TM

                    IThemeManager nextManager = null;
                    // Only Modern, Material and Classic are recognised; any other style leaves
                    // nextManager null.
                    switch (_currentTheme.LayoutStyle)
                    {
                        case "Modern":
                            nextManager = new ThemeManagers.Modern.ThemeManager();
                            break;
                        case "Material":
                            nextManager = new ThemeManagers.Material.ThemeManager();
                            break;
                        case "Classic":
                            nextManager = new ThemeManagers.Classic.ThemeManager();
                            break;
                    }

                    #endregion

                    if (ThemeManager != null)
                    {
                        // They apparently forgot to dispose the ThemeManager. Workaround:
                        containergrid.Children.Remove((UserControl)ThemeManager);
                        ThemeManager.Dispose();
                    }

                    // Managers are handled as UserControls, so each one must derive from
                    // UserControl to be cast and placed in the grid.
                    containergrid.Children.Add((UserControl)nextManager);

                    ThemeManager = nextManager;
                    // The window and Host keep the same manager instance.
                    Host.ThemeManager = nextManager;

                    nextManager.Theme = _currentTheme;

                    #endregion
                }
                catch (Exception exception)
                {
                    Host.Logger.Error(PanaceaLib.Logging.LogVerbosity.Normal, "Host", "Could not load theme " + exception.Message);
                }
                // Core appearance settings are reapplied after a swap attempt, even when loading
                // failed and was logged.
                await Host.ApplyCoreAppearanceSettings();
            }
            else
            {
                Host.ThemeManager.Theme = _currentTheme;
            }
            // Use Host.Plugins as some of them may not want to register for some reason
            foreach (var plugin in Host.Plugins)
            {
                //insert magical buttons
                try
                {
                    // A plugin's button is set only when the theme lists it and it is loaded. That
                    // check guarantees First finds a match.
                    if (_currentTheme.Groups.Any(g => g.AppearancePlugins.Any(p => p.Name == plugin.Name))
                        && Host.LoadedIPlugins.Any(p => p.Key == plugin.Name))
                        Host.LoadedIPlugins[plugin.Name].MainButton =
                            _currentTheme.Groups.SelectMany(g => g.AppearancePlugins)
                                .First(p => p.Name == plugin.Name);
                }
                catch (Exception e)
                {
                    Host.Logger.Debug(null, $"Failed to exceute '{plugin.Name}': {e.Message}");
                }
            }

            // A forced, full collection runs after every applied theme change.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Read-only view of the static _currentTheme; the private setter ignores any value, so
        /// assigning Theme changes nothing.
        /// </summary>
        public Theme Theme
        {
            get { return _currentTheme; }
            private set { }
        }

        #region Helper

        /// <summary>
        /// Recursive walk over _helpControls. Each call looks up a guide for the current control's
        /// type and advances the index; a missing guide skips to the next, and a finished guide
        /// calls back in through Ended. From index Count - 1 onward it hands over to the theme
        /// manager guide. An empty list goes straight there, and with three entries, indices 0 and
        /// 1 are tried.
        /// </summary>
        private void Playguide()
        {
            if (_currentGuideIndex >= _helpControls.Count - 1)
            {
                PlayThemeManagerHelp();
                return;
            }

            var uType = _helpControls[_currentGuideIndex].GetType();
            _currentGuideIndex++;
            var url = FindResourceBestMatch(uType);

            if (url == null)
            {
                Playguide();
                return;
            }

            try
            {
                var aGuide = Guide.Load(url);
                // Null and failing guides raise status true and move straight on to the next
                // control.
                if (aGuide == null)
                {
                    OnHelpStatusChanged(true);
                    Playguide();
                    return;
                }
                pageGuide = new UserGuide(containergrid, this);
                pageGuide.Ended += (oo, ee) => Playguide();
                // A stop ends the whole walk; only Ended continues it.
                pageGuide.Stopped += (oo, ee) => OnHelpStatusChanged(false);
                OnHelpStatusChanged(true);
                pageGuide.Start(aGuide);
            }
            catch (Exception)
            {
                OnHelpStatusChanged(true);
                Playguide();
            }
        }


        /// <summary>
        /// Starts help from the beginning, collecting the visible logical UserControl children of
        /// containergrid, in reversed order. This happens only if at least one visual UserControl
        /// child is visible; otherwise the walk starts on an empty list.
        /// </summary>
        public void Help()
        {
            _currentGuideIndex = 0;
            var t = Host.CurrentPage?.GetType();

            _helpControls = new List<UserControl>();

            var usercontrols = UserGuide.FindVisualChildren<UserControl>(containergrid);

            if (usercontrols.Any(c => c.Visibility == Visibility.Visible))
            {
                _helpControls = UserGuide.FindLogicalChildren<UserControl>(containergrid)
                    .Where(c => c.Visibility == Visibility.Visible)
                    .ToList();
                _helpControls.Reverse();
            }

            Playguide();
        }

        /// <summary>
        /// Plays the guide for the current theme manager's type, if one exists. Both end and stop
        /// report status false.
        /// </summary>
        private void PlayThemeManagerHelp()
        {
            var url = FindResourceBestMatch(ThemeManager.GetType());

            if (url == null) return;


            var aGuide = Guide.Load(url);
            managerGuide = new UserGuide(containergrid, this);
            managerGuide.Ended += (ooo, eee) => OnHelpStatusChanged(false);
            managerGuide.Stopped += (ooo, eee) => OnHelpStatusChanged(false);
            managerGuide.Start(aGuide);
        }

        public event EventHandler<bool> HelpStatusChanged;

        protected void OnHelpStatusChanged(bool status)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null call.
            EventHandler<bool> handler = HelpStatusChanged;
            if (handler != null) handler(this, status);
        }

        private static string FindResourceBestMatch(Type t)
        {
            var assembly = t.Assembly;
            var packPath = $"pack://application:,,,/{assembly.GetName().Name};component/";

            var datafile = assembly.GetName().Name + ".g.resources";
            using (var stream = assembly.GetManifestResourceStream(datafile))
            using (var reader = new ResourceReader(stream))
            {
                var members = (from DictionaryEntry entry in reader select (string) entry.Key).ToList();
                if (members.Any(str => str.EndsWith(".guide")))
                {
                    members = members.Where(str => str.EndsWith(".guide")).ToList();
                    // Lower-cased because WPF stores compiled resource keys in lower case.
                    var searchString = (t.FullName.Replace('.', '/') + ".guide").ToLower();
                    var match = members.Where(searchString.EndsWith)
                        .OrderByDescending(str => str.Length)
                        .FirstOrDefault();
                    // Returns null when no guide key fits the type, so callers skip it.
                    return match == null ? null : packPath + match;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        public void RequestMagicPin()
        {
            // Shows the magic PIN request through ShowPage, as a page, not through ShowPopup.
            Host.ShowPage(new RequestMagicPinPopup());
        }
    }
}
