/*
 * Holds the program's process-wide services as static properties that are set from outside, and
 * adds logic for plugins, the signed-in user, navigation and font scaling. Plugins are found by
 * scanning the assemblies in a folder. Users sign in through the hospital server's login_user/
 * call and are kept in user.txt, so that RestoreUserFile can sign them in again. Navigation calls
 * and events forward to NavigationManager, and ResizeFonts rescales the FontSize-* resources from
 * the values it first saw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using PanaceaLib.Hardware;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Interfaces;
using PanaceaLib.Logging;
using PanaceaLib.MasterSlave;
using PanaceaLib.Media;
using PanaceaLib.ServerResponses;
using WebSocketCommunication;

namespace PanaceaLib
{
    /// <summary>
    ///     The services that pages, theme managers and plugins use.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Original sizes of the FontSize-* resources, each filled on the first ResizeFonts call
        /// that sees its key.
        /// </summary>
        private static readonly Dictionary<string, double> BaseFontSizes = new Dictionary<string, double>();

        /// <summary>
        /// Starts as a new User, and SetUser never stores null, so User is never null.
        /// </summary>
        private static User _user = new User();

        #region Services

        public static IPluginHostWindow Window { get; set; }
        public static IThemeManager ThemeManager { get; set; }
        public static ServerCommunicator HospitalServer { get; set; }
        public static ServerInfo HospitalServerInfo { get; set; } = new ServerInfo();
        public static ServerInfo ManagementServerInfo { get; set; } = new ServerInfo();
        public static TerminalInfo TerminalInfo { get; set; } = new TerminalInfo();
        public static Logger Logger { get; set; } = new Logger();
        public static WebSocketCommunicator WebSocketCommunicator { get; set; }
        public static BoundTerminal BoundTerminal { get; set; }
        public static IHardwareManager HardwareManager { get; set; }
        public static RFIDReaderManager RFIDReaders { get; set; }

        /// <summary>
        /// Null when no Window is set.
        /// </summary>
        public static IMediaPlayerContainer MediaPlayer
        {
            get { return Window?.MediaPlayer; }
        }

        #endregion

        #region Plugins

        public static List<Plugin> Plugins { get; } = new List<Plugin>();

        public static Dictionary<string, IPlugin> LoadedIPlugins { get; } = new Dictionary<string, IPlugin>();

        /// <summary>
        ///     Loads every IPlugin found in the assemblies of a folder.
        /// </summary>
        public static void LoadPlugins(string folder)
        {
            // A missing folder loads nothing. Otherwise every DLL in the folder and its subfolders
            // is tried.
            if (!Directory.Exists(folder))
                return;
            foreach (var file in Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    var assembly = Assembly.LoadFrom(file);
                    // Every non-abstract type assignable to IPlugin is created through its
                    // parameterless constructor.
                    foreach (var type in assembly.GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        var plugin = (IPlugin)Activator.CreateInstance(type);
                        // A second plugin with the same Name replaces the first in LoadedIPlugins,
                        // while Plugins keeps an entry for each of them.
                        LoadedIPlugins[plugin.Name] = plugin;
                        // Version is the assembly version, and RealVersion is the file version
                        // from the DLL's version resource.
                        Plugins.Add(new Plugin
                        {
                            Name = plugin.Name,
                            Version = assembly.GetName().Version.ToString(),
                            RealVersion = FileVersion(file),
                            IsInitialized = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A failure skips the rest of that file but not the other files. Plugins
                    // created from the file before the failure stay registered.
                    Logger.Error(LogVerbosity.Important, "Host", $"Could not load plugin {file}: {ex.Message}");
                }
            }
        }

        private static string FileVersion(string file)
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(file).FileVersion;
        }

        #endregion

        #region Console

        public static event EventHandler<string> ConsoleOutput;

        public static void Log(string text)
        {
            Logger.Debug("Console", text);
            // Raised with a null sender, like the user and input language events.
            ConsoleOutput?.Invoke(null, text);
        }

        #endregion

        #region Users

        public static User User
        {
            get { return _user; }
        }

        public static event EventHandler<User> UserLoggedIn;
        public static event EventHandler<User> UserLoggedOut;

        /// <summary>
        ///     Makes a user the current one (null signs out) and saves it in user.txt.
        /// </summary>
        public static Task SetUser(User user)
        {
            var previous = _user;
            // A null user becomes a new User, which is how signing out works.
            _user = user ?? new User();
            SaveUserFile();
            // The file is saved first, then UserLoggedOut is raised for a previous user that had
            // an ID, then UserLoggedIn. Switching directly from one user to another raises both
            // events.
            if (previous.ID != null)
                UserLoggedOut?.Invoke(null, previous);
            if (_user.ID != null)
                UserLoggedIn?.Invoke(null, _user);
            return Task.CompletedTask;
        }

        /// <summary>
        ///     Signs out; unless stayOnPage, the home screen is shown.
        /// </summary>
        public static async Task LogoutUser(bool stayOnPage = true)
        {
            // SetUser completes synchronously, so the sign-out is finished before GoHome runs.
            await SetUser(null);
            if (!stayOnPage)
                GoHome();
        }

        public static Task LoginUserWithCredentials(string email, string password, Action success, Action<string> error)
        {
            return Login(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("e_mail", email),
                new KeyValuePair<string, string>("password", password)
            }, success, error);
        }

        public static Task LoginUserWithCredentials(DateTime dateOfBirth, string password, Action success, Action<string> error)
        {
            // The date is always sent as yyyy-MM-dd in the invariant culture, for example
            // 1980-01-01, whatever the terminal's culture is.
            return Login(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("date_of_birth", dateOfBirth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("password", password)
            }, success, error);
        }

        private static async Task Login(List<KeyValuePair<string, string>> fields, Action success, Action<string> error)
        {
            ServerResponse<User> response;
            try
            {
                response = await HospitalServer.GetObject<User>("login_user/", fields);
            }
            catch (Exception ex)
            {
                // Any exception from the call is logged and reported with a fixed message. A reply
                // that is not Success passes on its own Error text instead.
                Logger.Error(LogVerbosity.Normal, "Host", "Login failed: " + ex.Message);
                error?.Invoke("The server could not be reached. Please try again later.");
                return;
            }
            if (!response.Success)
            {
                error?.Invoke(response.Error);
                return;
            }
            // success runs only after the user is stored and the login events have fired.
            await SetUser(response.Result);
            success?.Invoke();
        }

        public static string UserFile
        {
            get { return System.IO.Path.Combine(Utils.Path(), "user.txt"); }
        }

        /// <summary>
        ///     Writes the signed-in user to user.txt; with nobody signed in the file is removed.
        /// </summary>
        public static void SaveUserFile()
        {
            try
            {
                // No ID means nobody is signed in, so the file is removed. File.Delete does not
                // fail when the file is already gone.
                if (_user.ID == null)
                    File.Delete(UserFile);
                else
                    File.WriteAllText(UserFile, JsonConvert.SerializeObject(_user));
            }
            catch (IOException ex)
            {
                Logger.Error(LogVerbosity.Normal, "Host", "Could not save the user file: " + ex.Message);
            }
        }

        /// <summary>
        ///     Signs in again the user that user.txt holds, if any.
        /// </summary>
        public static Task RestoreUserFile()
        {
            if (!File.Exists(UserFile))
                return Task.CompletedTask;
            try
            {
                // The stored user goes through SetUser, so UserLoggedIn fires as it would for a
                // fresh login. Unreadable JSON is logged and leaves the current user in place.
                return SetUser(JsonConvert.DeserializeObject<User>(File.ReadAllText(UserFile)));
            }
            catch (JsonException ex)
            {
                Logger.Error(LogVerbosity.Normal, "Host", "Could not read the user file: " + ex.Message);
                return Task.CompletedTask;
            }
        }

        #endregion

        #region Navigation

        public static event EventHandler<BeforeNavigateEventArgs> BeforeNavigate
        {
            add { NavigationManager.BeforeNavigate += value; }
            remove { NavigationManager.BeforeNavigate -= value; }
        }

        public static event EventHandler<BeforeNavigateEventArgs> Back
        {
            add { NavigationManager.Back += value; }
            remove { NavigationManager.Back -= value; }
        }

        public static event EventHandler<UserControl> AfterNavigate
        {
            add { NavigationManager.AfterNavigate += value; }
            remove { NavigationManager.AfterNavigate -= value; }
        }

        public static UserControl CurrentPage
        {
            // The page of NavigationManager's last entry, or null when there is no entry.
            get { return NavigationManager.GetLastEntry()?.Page; }
        }

        /// <summary>
        ///     Shows a page; unless keepInHistory, it takes the current page's place in the history.
        /// </summary>
        public static void ShowPage(UserControl page, bool keepInHistory = true)
        {
            NavigationManager.ShowPage(page, keepInHistory);
        }

        public static void GoBack()
        {
            NavigationManager.GoBack();
        }

        public static void GoHome()
        {
            NavigationManager.GoHome();
        }

        #endregion

        #region Appearance

        public static double FontSizeRatio { get; set; } = 1;

        /// <summary>
        ///     Scales the application's FontSize-* resources by FontSizeRatio.
        /// </summary>
        public static void ResizeFonts()
        {
            var resources = Application.Current.Resources;
            // The keys are copied to a list because the loop writes back to the same dictionary.
            foreach (var key in resources.Keys.OfType<string>().Where(k => k.StartsWith("FontSize-")).ToList())
            {
                // The first value seen is kept as the base, so ratios never compound.
                // FontSize-Large at 20 with a ratio of 1.5 becomes 30, and a later ratio of 1
                // brings it back to 20.
                if (!BaseFontSizes.ContainsKey(key))
                    BaseFontSizes[key] = (double)resources[key];
                resources[key] = BaseFontSizes[key] * FontSizeRatio;
            }
        }

        public static Task ApplyCoreAppearanceSettings()
        {
            ResizeFonts();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts with the culture that is current when Host is first used.
        /// </summary>
        public static ObservableCollection<CultureInfo> InputLanguages { get; } =
            new ObservableCollection<CultureInfo> { CultureInfo.CurrentCulture };

        public static event EventHandler InputLanguageChanged;

        /// <summary>
        /// Field initializers run before this body, so InputLanguages already exists when the
        /// handler is attached.
        /// </summary>
        static Host()
        {
            // Any change to InputLanguages, whether adding, removing or replacing, raises
            // InputLanguageChanged.
            InputLanguages.CollectionChanged += (sender, args) => InputLanguageChanged?.Invoke(null, EventArgs.Empty);
        }

        #endregion
    }
}
