/*
 * Each tab is filled from the shared Host object. The constructor builds the plugin, machine-info,
 * log-sender and card-reader views once. Loaded and Unloaded attach and detach the live handlers
 * that keep the log list, reply box, handset box and link indicators current. Handlers that may
 * run off the UI thread go through the Dispatcher before they touch controls. The console tab
 * wraps typed statements in a generated RunAtRuntime.Main, compiles it with CodeDOM and awaits it.
 * The ticket tab uploads the log files and creates a Redmine issue on a background task.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Hardware;
using PanaceaLib.Logging;
using Panacea.Pages.Windows;
using Redmine.Net.Api;
using Redmine.Net.Api.Types;
using ServiceStack.Text;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.CSharp;
using WebSocketCommunication;

namespace Panacea.Pages
{
    /// <summary>
    /// Interaction logic for DeveloperPage.xaml
    /// </summary>
    [Animatable]
    public partial class DeveloperPage
    {
        /// <summary>
        /// Rows shown in the readers list, one per reader found at construction, named after the
        /// reader's runtime type; card events find their row by that name.
        /// </summary>
        private readonly List<CardReader> allReaders = new List<CardReader>();
        /// <summary>
        /// Log sender names bound to the types combo; index 0 is always "all", and new senders are
        /// appended as logs arrive.
        /// </summary>
        private AsyncObservableCollection<string> allTypes;

        /// <summary>
        /// Console snippets run with F5, browsed with PageUp/PageDown; _historyIndex points at the
        /// entry currently shown, -1 before the first run.
        /// </summary>
        private List<string> _codeHistory = new List<string>();
        private int _historyIndex = -1;
        /// <summary>
        /// Log rows bound to listView; rebuilt on every sender change and appended to by
        /// Host_DebugLogAdded.
        /// </summary>
        private AsyncObservableCollection<Log> logs;

        public DeveloperPage()
        {
            InitializeComponent();

            // Plugins are sorted by name, then a synthetic CORE entry carrying this assembly's
            // version is placed first.
            var plugins = Host.Plugins.OrderBy(pl => pl.Name).ToList();
            plugins.Insert(0, new Plugin
            {
                Name = "CORE",
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                RealVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                IsInitialized = true
            });
            pluginList.ItemsSource = plugins;
            try
            {
                var data = new Dictionary<string, string>
                {
                    {
                        "HOSPITAL SERVER",
                        $"{Host.HospitalServerInfo.Name} ({Host.HospitalServerInfo.Url})"
                    },
                    {
                        "MANAGEMENT SERVER",
                        $"{Host.ManagementServerInfo.Name} ({Host.ManagementServerInfo.Url})"
                    },
                    {
                        "NAME",
                        Environment.MachineName
                    },
                    {
                        "MAC",
                        Utils.GetMacAddress(false)
                    },
                    {
                        "MACS",
                        string.Join(", ", Utils.GetAllMacAddresses())
                    }
                };
                // TerminalGroups may be null, in which case the Groups row is left out.
                if (Host.TerminalInfo.TerminalGroups != null)
                {
                    data.Add("Groups", string.Join(", ", Host.TerminalInfo.TerminalGroups));
                }
                // Dictionary.Add throws on a duplicate key, so a startup argument named like an
                // earlier row jumps to the catch and skips the log-type and reader setup below.
                foreach (string key in Utils.StartupArgs.Keys)
                {
                    data.Add(key, Utils.StartupArgs[key]);
                }
                generalLst.ItemsSource = data;

                var allSenders = Host.Logger.Logs.Where(a => a.Sender != null).Select(a => a.Sender).Distinct().OrderBy(t => t).ToList();
                allSenders.Insert(0, "all");
                allTypes = new AsyncObservableCollection<string>(allSenders);
                types.ItemsSource = allTypes;
                // Selecting index 0 ("all") fires listView_SelectionChanged, which creates logs
                // and binds listView before Loaded starts appending to it.
                if (types.SelectedItem == null)
                {
                    types.SelectedIndex = 0;
                }
                rfidreaders.Text = Utils.StartupArgs["Readers"];
                // Each reader becomes a row named after its type, so two readers of the same type
                // share the first matching row.
                foreach (var rfidReaderBase in Host.RFIDReaders.AllReaders)
                {
                    var cr = new CardReader()
                    {
                        Name = rfidReaderBase.GetType().Name,
                    };
                    readers.Items.Add(cr);
                    allReaders.Add(cr);
                }
            }
            catch (Exception e)
            {
                // Failures in this block only show a message; the page still opens with whatever
                // was filled before the exception.
                MessageBox.Show("DeveloperPage 1 " + e.Message);
            }
            // The two server indicators are set once here; they stay red from the markup
            // otherwise.
            if (Host.WebSocketCommunicator.IsConnected)
            {
                LineLocal.Fill = Brushes.Green;
            }
            if (Host.WebSocketCommunicator.IsConnectedWithHospitalServer)
            {
                LineHospital.Fill = Brushes.Green;
            }
            handset.IsChecked = Host.HardwareManager?.HandsetState == HardwareStatus.Good;
        }

        /// <summary>
        /// Appends each console line to the Output block and keeps the view scrolled to the latest
        /// line.
        /// </summary>
        private void Host_ConsoleOutput(object sender, string e)
        {
            Output.Text += e + Environment.NewLine;
            ConsoleScroll.ScrollToBottom();
        }

        /// <summary>
        /// Card events may come from reader threads, so the lookup and update run on the page's
        /// dispatcher; the sender's type name picks the row.
        /// </summary>
        private void OnCardConnectedW(object sender, string id)
        {
            if (sender == null) return;
            Dispatcher.Invoke(() =>
            {
                var senderName = sender.GetType().Name;

                if (allReaders.Any(r => r.Name == senderName))
                {
                    var reader = allReaders.First(r => r.Name == senderName);
                    // Setting Card raises PropertyChanged, which refreshes the Card column without
                    // rebinding.
                    reader.Card = id;
                }
            });
        }

        private void OnCardDisconnectedW(object sender, string id)
        {
            if (sender == null) return;
            Dispatcher.Invoke(() =>
            {
                var senderName = sender.GetType().Name;

                if (allReaders.Any(r => r.Name == senderName))
                {
                    var reader = allReaders.First(r => r.Name == senderName);
                    // On removal the row keeps the last id, e.g. "-- (last tapped: 1234)", so a
                    // tap that already ended stays visible.
                    reader.Card = "-- (last tapped: " + id + ")";
                }
            });
        }

        private void HardwareManager_HandsetStateChanged(object sender, HardwareStatus state)
        {
            Dispatcher.Invoke(() =>
            {
                handset.IsChecked = state == HardwareStatus.Good;
            });
        }

        
        /// <summary>
        /// Validates the form, then on a background task under the window's busy indicator uploads
        /// log.txt (and error.txt when present) and creates an issue with them attached.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // The account's API key is carried in the selected ComboBoxItem's Tag; without a
            // tagged item nothing is sent.
            var selectedAccount = (cmbKey.SelectedItem as ComboBoxItem)?.Tag;
            if (selectedAccount == null)
            {
                MessageBox.Show("Please select an account");
                return;
            }
            // Description and steps are joined with a newline into the single issue description.
            var description = txtDescription.Text + Environment.NewLine + txtSteps.Text;
            var subject = txtTitle.Text;

            if (string.IsNullOrEmpty(subject))
            {
                MessageBox.Show("Subject cannot be empty");
                return;
            }
            if (string.IsNullOrEmpty(txtDescription.Text))
            {
                MessageBox.Show("Description cannot be empty");
                return;
            }
            // Empty steps are allowed only after the user confirms.
            if (string.IsNullOrEmpty(txtSteps.Text))
            {
                if (MessageBox.Show("Leave steps blank?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            var apiKey = "YOUR_REDMINE_API_KEY";
            if (cmbKey.SelectedItem != null)
            {
                apiKey = ((ComboBoxItem)cmbKey.SelectedItem).Tag.ToString();
            }
            else
            {
                apiKey = cmbKey.Text;
            }

            try
            {
                await Host.Window.DoWhileBusy(() => Task.Run(() =>
                    {
                        //Redmine API
                        var webClient =
                            new RedmineWebClient();
                        var mgr = new RedmineManager(Utils.StartupArgs["ticketserver"] ?? "https://redmine.example", apiKey,
                                                     MimeFormat.xml, true);
                        var uploads = new List<Upload>();
                        // FileShare.ReadWrite lets the file be read while the logger still holds
                        // it open for writing.
                        var fs = File.Open(Utils.Path() + "log.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        var bytes = new byte[fs.Length];
                        // The whole file is read in one call into a buffer sized from the stream
                        // length.
                        fs.Read(bytes, 0, Convert.ToInt32(fs.Length));

                        fs.Close();

                        var logUpload = mgr.UploadFile(bytes);
                        logUpload.FileName = "log.txt";
                        uploads.Add(logUpload);
                        // error.txt is optional and attached only when it exists.
                        if (File.Exists(Utils.Path() + "error.txt"))
                        {
                            var upload = mgr.UploadFile(File.ReadAllBytes(Utils.Path() + "error.txt"));
                            upload.FileName = "error.txt";
                            uploads.Add(upload);
                        }
                        // The issue's project, status, tracker, priority and assignee are fixed
                        // ids; only subject, description and uploads come from the form.
                        var issue = new Issue
                        {
                            Description = description,
                            Subject = subject,
                            Project = new IdentifiableName
                            {
                                Id = 50,
                                Name = "panacea"
                            },
                            Status = new IdentifiableName
                            {
                                Id = 7
                            },
                            Tracker = new IdentifiableName
                            {
                                Id = 1
                            },
                            Priority = new IdentifiableName
                            {
                                Id = 4
                            },
                            AssignedTo = new IdentifiableName
                                {
                                    Id = 67
                                },
                            Uploads = uploads
                        };
                        mgr.CreateObject(issue);
                    }));
                // Fields are cleared only after CreateObject returns; any failure keeps the input
                // and shows a generic error.
                MessageBox.Show("Ticket created successfully!");
                txtTitle.Text = "";
                txtDescription.Text = "";
                txtSteps.Text = "";
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create the ticket.", "Error", MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Deletes user.txt before restarting, ignoring delete failures so the restart still
        /// happens; restartWithUser_Click restarts with that file kept.
        /// </summary>
        private async void restart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(Utils.Path() + "user.txt"))
                {
                    File.Delete(Utils.Path() + "user.txt");
                }
            }
            catch
            {
            }
            await App.Restart("Restart from user (Developer page exit button).");
        }

        private async void restartWithUser_Click(object sender, RoutedEventArgs e)
        {
            await App.Restart("Restart from user (Developer page exit button).");
        }

        /// <summary>
        /// Opens a fresh DeveloperPage in its own window owned by the current one, then navigates
        /// the host back away from this page.
        /// </summary>
        private void newwindow_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window
            {
                Content = new DeveloperPage(),
                Owner = Window.GetWindow(this)
            };
            window.Show();
            Host.GoBack();
        }

        /// <summary>
        /// Subscriptions here are paired with removals in UserControl_Unloaded; adding one in
        /// either place needs its counterpart in the other.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Host.ConsoleOutput += Host_ConsoleOutput;
            }

            if (Host.BoundTerminal != null)
            {
                TerminalRoleText.Text = Host.BoundTerminal.Relation.ToString();
                RemoteTerminalIp.Text = Host.BoundTerminal.HostName;
                // The remote side is shown as the opposite role: a Master terminal labels its peer
                // Slave and vice versa.
                RemoteTerminalText.Text = Host.BoundTerminal.Relation == TerminalRelation.Master
                    ? TerminalRelation.Slave.ToString()
                    : TerminalRelation.Master.ToString();
                Host.BoundTerminal.Connected += BoundTerminal_Connected;
                Host.BoundTerminal.Disconnected += BoundTerminal_Disconnected;
                if (Host.BoundTerminal.IsConnected)
                {
                    LineTerminalConnection.Fill = Brushes.Green;
                }
            }

            Host.WebSocketCommunicator.Message += WebSocketCommunicator_Message;
            Host.RFIDReaders.CardConnected += OnCardConnectedW;
            Host.RFIDReaders.CardDisconnected += OnCardDisconnectedW;
            Host.HardwareManager.HandsetStateChanged += HardwareManager_HandsetStateChanged;
            unitType.Text = Host.HardwareManager.GetType().FullName;
            Host.Logger.OnLog += Host_DebugLogAdded;
        }

        /// <summary>
        /// BeginInvoke queues the colour change on the application dispatcher without blocking the
        /// thread that raised the event.
        /// </summary>
        private void BoundTerminal_Disconnected(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LineTerminalConnection.Fill = Brushes.Red;
            }));
        }

        private void BoundTerminal_Connected(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LineTerminalConnection.Fill = Brushes.Green;
            }));
        }

        /// <summary>
        /// Each received message is appended as "verb -&gt; object" followed by a dashed separator
        /// line, then the box scrolls to the end.
        /// </summary>
        private void WebSocketCommunicator_Message(object sender, MessageEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                                         {
                                             ReplyText.Text += e.Message.Verb + " -> " + e.Message.Object +
                                                               Environment.NewLine +
                                                               "--------------------" + Environment.NewLine;
                                             ReplyText.ScrollToEnd();
                                         }));
        }

        /// <summary>
        /// Also removes the card handlers that Loaded attached.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Host.ConsoleOutput -= Host_ConsoleOutput;
            }
            Host.WebSocketCommunicator.Message -= WebSocketCommunicator_Message;
            Host.RFIDReaders.CardConnected -= OnCardConnectedW;
            Host.RFIDReaders.CardDisconnected -= OnCardDisconnectedW;
            Host.HardwareManager.HandsetStateChanged -= HardwareManager_HandsetStateChanged;
            Host.Logger.OnLog -= Host_DebugLogAdded;
            if (Host.BoundTerminal != null)
            {
                Host.BoundTerminal.Connected -= BoundTerminal_Connected;
                Host.BoundTerminal.Disconnected -= BoundTerminal_Disconnected;
            }
        }

        /// <summary>
        /// Runs for every new log; unknown senders are added to the combo, and the log is shown
        /// only when it matches the current selection.
        /// </summary>
        private void Host_DebugLogAdded(object sender, Log e)
        {
            try
            {
                Dispatcher.Invoke(new Action(() =>
                                             {
                                                 try
                                                 {
                                                     if (!allTypes.Contains(e.Sender))
                                                     {
                                                         allTypes.Add(e.Sender);
                                                     }
                                                     // The sender is compared by value; the "all" literal is
                                                     // interned, so it matches the entry inserted in the
                                                     // constructor.
                                                     if (e.Sender == types.SelectedItem as string || types.SelectedItem == (object)"all")
                                                     {
                                                         logs.Add(e);
                                                     }
                                                 }
                                                 catch
                                                 {
                                                 }
                                             }));
            }
            catch
            {
            }
        }

        private void led_Checked(object sender, RoutedEventArgs e)
        {
            Host.HardwareManager.LedState = HardwareStatus.Good;
        }

        private void led_Unchecked(object sender, RoutedEventArgs e)
        {
            Host.HardwareManager.LedState = HardwareStatus.Bad;
        }

        /// <summary>
        /// Rebuilds the log list from the logger's full history; index 0 ("all") keeps every entry,
        /// otherwise only logs whose Sender equals the selected name.
        /// </summary>
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logs = new AsyncObservableCollection<Log>(Host.Logger.Logs.Where(
                                                          l => l.Sender == (string)types.SelectedItem ||
                                                               types.SelectedIndex == 0).ToList());

            listView.ItemsSource = logs;
        }

        /// <summary>
        /// Opens TapCardWindow as a non-modal window owned by the page's window.
        /// </summary>
        private void SimulateCardTap_OnClick(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            var tapCardWindow = new TapCardWindow()
            {
                Owner = mainWindow
            };

            tapCardWindow.Show();
        }

        private void BtnStartRinging_OnClick(object sender, RoutedEventArgs e)
        {
            Host.HardwareManager.StartRinging();
        }

        private void BtnStopRinging_OnClick(object sender, RoutedEventArgs e)
        {
            Host.HardwareManager.StopRinging();
        }

        /// <summary>
        /// Parses JsonText with ServiceStack into a dynamic object and emits it under the verb in
        /// VerbText; parse or emit failures only show a message.
        /// </summary>
        private void EmitButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // without this scope ServiceStack reads an object as its text
                using (JsConfig.With(new Config { ConvertObjectTypesIntoStringDictionary = true, TryToParsePrimitiveTypeValues = true }))
                {
                    dynamic o = JsonSerializer.DeserializeFromString(JsonText.Text, typeof(object));
                    Host.WebSocketCommunicator.Emit(VerbText.Text, o);
                }
            }
            catch
            {
                MessageBox.Show("Invalid", "Caution", MessageBoxButton.YesNoCancel, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Enter sends the message instead of inserting a newline, then selects the JSON so the
        /// next typing replaces it.
        /// </summary>
        private void JsonText_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                EmitButton_OnClick(null, null);
                e.Handled = true;
                JsonText.SelectAll();
            }
        }

        /// <summary>
        /// "cls" clears both boxes; anything else becomes the body of an async static Main, so the
        /// input is statements and may use await.
        /// </summary>
        private void CompileButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (Input.Text == "cls")
            {
                Output.Text = Input.Text = "";
                return;
            }

            var assembly = CompileSourceCodeDom(@"using System;
            using PanaceaLib;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
            class RunAtRuntime {
              public static async Task Main() {" + Environment.NewLine + Input.Text + Environment.NewLine + "}}");

            // A null assembly means compilation failed and the errors were already logged.
            if (assembly == null) return;

            ExecuteFromAssembly(assembly);
        }

        /// <summary>
        /// Compiles the source in memory against PanaceaLib, WebSocketCommunication and the WPF and
        /// System framework assemblies, returning null on failure.
        /// </summary>
        private static Assembly CompileSourceCodeDom(string sourceCode)
        {
            CompilerResults cr = null;

            try
            {
                var codeProvider = new CSharpCodeProvider(new Dictionary<string, string>
                {
                    {"CompilerVersion", "v4.0"}
                });
                var cp = new CompilerParameters();
                // The Panacea libraries are referenced from the application's Lib folder;
                // framework assemblies are referenced by their GAC paths under the Windows folder.
                cp.ReferencedAssemblies.Add(Utils.Path() + "Lib\\PanaceaLib.dll");
                cp.ReferencedAssemblies.Add(Utils.Path() + "Lib\\WebSocketCommunication.dll");
                var gacMsil = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET\\assembly\\GAC_MSIL");
                var gac32 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET\\assembly\\GAC_32");
                cp.ReferencedAssemblies.Add(gacMsil+ "\\System\\v4.0_4.0.0.0__b77a5c561934e089\\System.dll");
                cp.ReferencedAssemblies.Add(gacMsil + "\\WindowsBase\\v4.0_4.0.0.0__31bf3856ad364e35\\WindowsBase.dll");
                cp.ReferencedAssemblies.Add(gacMsil + "\\\\PresentationFramework\\v4.0_4.0.0.0__31bf3856ad364e35\\PresentationFramework.dll");
                cp.ReferencedAssemblies.Add(gac32 + "\\PresentationCore\\v4.0_4.0.0.0__31bf3856ad364e35\\PresentationCore.dll");
                cp.ReferencedAssemblies.Add(gacMsil + "\\System.Xaml\\v4.0_4.0.0.0__b77a5c561934e089\\System.Xaml.dll");
                cp.GenerateExecutable = false;
                cp.WarningLevel = 0;
                cr = codeProvider.CompileAssemblyFromSource(cp, sourceCode);
                return cr.CompiledAssembly;
            }
            catch (Exception e)
            {
                // When results exist, each compiler error is logged; otherwise only the exception
                // message.
                if (cr != null)
                {
                    foreach (var cre in cr.Errors)
                    {
                        Host.Log(cre.ToString());
                    }
                }
                else
                {
                    Host.Log(e.Message);
                }
            }
            return null;

        }

        /// <summary>
        /// Invokes the static RunAtRuntime.Main by reflection and awaits the Task it returns;
        /// exceptions thrown by the snippet are logged through Host.Log.
        /// </summary>
        private static async void ExecuteFromAssembly(Assembly assembly)
        {
            try
            {
                await (Task)assembly.GetType("RunAtRuntime").GetMethod("Main").Invoke(null, BindingFlags.Static,
                                                                               null, null,
                                                                               System.Globalization.CultureInfo
                                                                                     .CurrentCulture);
            }
            catch
            (Exception e)
            {
                Host.Log(e.Message);
            }
        }

        /// <summary>
        /// F5 saves and runs the input; PageUp/PageDown walk the history. Example: after running A
        /// then B, history is [A, B] at index 1; PageUp shows A at index 0; running A' then inserts
        /// it at index 1, giving [A, A', B].
        /// </summary>
        private void Input_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                e.Handled = true;
                _historyIndex++;
                _codeHistory.Insert(_historyIndex, Input.Text);
                CompileButton_OnClick(null, null);
            }
            else if (e.Key == Key.PageUp)
            {
                e.Handled = true;
                // Navigation stops at either end of the history instead of wrapping.
                if (_historyIndex <= 0) return;
                _historyIndex--;
                Input.Text = _codeHistory[_historyIndex];
            }
            else if (e.Key == Key.PageDown)
            {
                e.Handled = true;
                if (_historyIndex >= _codeHistory.Count - 1) return;
                _historyIndex++;
                Input.Text = _codeHistory[_historyIndex];
            }
        }

        /// <summary>
        /// Used to show a summary of the card reader.
        /// </summary>
        public class CardReader : PropertyChangedBase
        {
            private string _name;
            private string _card;

            /// <summary>
            ///     Reader's name.
            /// </summary>
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            /// <summary>
            ///     Name of the last tapped card.
            /// </summary>
            public string Card
            {
                get
                {
                    return _card;
                }
                set
                {
                    _card = value;
                    OnPropertyChanged("Card");
                }
            }
        }
    }
}
