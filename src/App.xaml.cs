/*
 * Starts the program and owns its restart and shutdown. The startup handler reads the command line
 * and fills the shared Host services in order: server and websocket connections, simulated
 * hardware, RFID readers, an optional bound terminal, then plugins. It then creates PanaceaWindow,
 * loads the terminal info and the theme from the server, restores the user file, and swaps the
 * splash screen for the window. Any exception during start is logged and shown on the splash,
 * which stays open. Restart relaunches the executable with the saved arguments, and ShutDownSafe
 * disposes the Host services before the application shuts down.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Devices;
using PanaceaLib;
using PanaceaLib.Hardware;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Logging;
using PanaceaLib.MasterSlave;
using PanaceaLib.Multilinguality;
using PanaceaLib.ServerResponses;
using WebSocketCommunication;
using SplashScreen = Panacea.Controls.SplashScreen;

namespace Panacea
{
    /// <summary>
    ///     The start: reads the command line, sets up Host's services, then shows PanaceaWindow with the theme.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the arguments so that Restart can hand them to the new process. It stays empty
        /// until startup has run.
        /// </summary>
        private static string[] _args = new string[0];

        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            _args = e.Args;
            Utils.ReadStartupArgs(e.Args);
            var splash = new SplashScreen();
            splash.Show();
            try
            {
                splash.ReportProgress("Connecting to the hospital server...");
                // The language argument is optional. An unknown culture name throws here, and the
                // catch below ends the start.
                if (!string.IsNullOrEmpty(Utils.StartupArgs["language"]))
                    LanguageContext.Instance.Culture = new CultureInfo(Utils.StartupArgs["language"]);
                var server = Utils.StartupArgs["server"] ?? "http://localhost:5000/";
                Host.HospitalServer = new ServerCommunicator(server);
                Host.HospitalServerInfo = new ServerInfo { Name = "Hospital server", Url = server };
                // Without a "websocket" argument, the address is the server's absolute "ws" path
                // with its scheme replaced by ws, on the same host.
                Host.WebSocketCommunicator = new WebSocketCommunicator(Utils.StartupArgs["websocket"]
                    ?? new UriBuilder(Host.HospitalServer.RelativeToAbsoluteFromServer("ws")) { Scheme = "ws" }.ToString());
                Host.WebSocketCommunicator.Start();

                splash.ReportProgress("Starting the devices...");
                Host.HardwareManager = new SimulatedHardwareManager();
                Host.RFIDReaders = new RFIDReaderManager(Readers.FromArgument(Utils.StartupArgs["Readers"]));
                if (!string.IsNullOrEmpty(Utils.StartupArgs["boundterminal"]))
                {
                    // The value must have the form "name:9000"; "name:9000" gives host "name" and
                    // port 9000. A missing colon or a port that is not a number throws, and the
                    // catch handles it. The relation is parsed case-insensitively and defaults to
                    // Slave.
                    var address = Utils.StartupArgs["boundterminal"].Split(':');
                    Host.BoundTerminal = new BoundTerminal(address[0], int.Parse(address[1]),
                        (TerminalRelation)Enum.Parse(typeof(TerminalRelation), Utils.StartupArgs["relation"] ?? "Slave", true));
                    Host.BoundTerminal.Start();
                }

                splash.ReportProgress("Loading plugins...");
                Host.LoadPlugins(Utils.Path() + "Plugins");

                var window = new PanaceaWindow();
                Host.Window = window;
                MainWindow = window;
                // The window has to finish its Init before the theme is applied to it below.
                await window.Init();

                splash.ReportProgress("Loading the theme...");
                // Terminal info is optional: if it fails, the name "Hospital server" is kept. A
                // failed theme, by contrast, throws and aborts the start.
                var terminal = await Host.HospitalServer.GetObject<TerminalInfo>("get_terminal_info/", null, null, true);
                if (terminal.Success)
                {
                    Host.TerminalInfo = terminal.Result;
                    Host.HospitalServerInfo.Name = terminal.Result.HospitalName;
                }
                var theme = await Host.HospitalServer.GetObject<Theme>("get_theme/", null, null, true);
                if (!theme.Success)
                    throw new InvalidOperationException(theme.Error);
                await window.SetTheme(theme.Result);

                await Host.RestoreUserFile();
                window.Show();
                splash.CloseWindow();
            }
            catch (Exception ex)
            {
                // The splash is not closed, so the failure message stays on screen and the
                // application keeps running.
                Host.Logger.Error(LogVerbosity.Important, "App", "Startup failed: " + ex);
                splash.ReportProgress("Startup failed: " + ex.Message);
            }
        }

        /// <summary>
        ///     Logs the reason, starts the program again with the same arguments and shuts this one down.
        /// </summary>
        public static Task Restart(string reason, Exception ex = null)
        {
            if (ex == null)
                Host.Logger.Debug("App", "Restart: " + reason);
            else
                Host.Logger.Error(LogVerbosity.Important, "App", "Restart: " + reason + " " + ex);
            // Each argument is wrapped in quotes so that arguments containing spaces reach the new
            // process as single arguments.
            Process.Start(Assembly.GetExecutingAssembly().Location, string.Join(" ", _args.Select(a => "\"" + a + "\"")));
            ShutDownSafe();
            return Task.CompletedTask;
        }

        /// <summary>
        ///     Closes what the start opened and shuts down.
        /// </summary>
        public static void ShutDownSafe()
        {
            // The null checks cover a start that failed before a service was created. A throwing
            // Dispose is logged, and Shutdown still runs.
            try
            {
                Host.WebSocketCommunicator?.Dispose();
                Host.BoundTerminal?.Dispose();
                Host.MediaPlayer?.Stop();
                Host.ThemeManager?.Dispose();
            }
            catch (Exception ex)
            {
                Host.Logger.Error(LogVerbosity.Normal, "App", "Shutdown: " + ex.Message);
            }
            Current.Shutdown();
        }
    }
}
