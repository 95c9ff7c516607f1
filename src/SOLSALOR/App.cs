using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using SOLSALOR.LANDALIA;
using SOLSALOR.GUI;
using SOLSALOR.Comm;
using SOLSALOR.XMLRPC;

using H.NotifyIcon;

namespace SOLSALOR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Reference of TaskbarIcon object from the XAML file.
        /// </summary>
        TaskbarIcon _notifyIcon;

        /// <summary>
        /// For monitoring LANDALIA vairables (e.g. RSI_Status, RSI_Stop and so on) and configuring EvnoNia softwares.
        /// </summary>
        VariableMonitor _landaliaVariable = null;


        CommandClient _commandClient = new XMLRPCClient();

        ManualResetEvent _requestTerminationLANDALIAVar = new ManualResetEvent(false);

        ManualResetEvent _requestTerminationComputeBox = new ManualResetEvent(false);

        ManualResetEvent _requestTerminationConnection = new ManualResetEvent(false);

        Common.TCPClient _wrProgramRunningClient = new Common.TCPClient();

        bool _isThreadsRunning;

        /// <summary>
        /// Thread for periodically checking if there is any connecting driver box and fetching device information.
        /// </summary>
        Thread _computeBoxHeartBeatThread;

        /// <summary>
        /// Thread for checking if the monitoring thread is still running or not, and restarting it if necessary.
        /// </summary>
        Thread _landaliaHeartBeatThread;

        /// <summary>
        /// Thread for checking TCP client connection status and program running status regularly.
        /// </summary>
        private Thread _connectionHeartBeatThread;

        GUI.MainWindow _gui = null;

        bool _isCbNotFoundShowed = false;
        bool _isCbVersionMismatchShowed = false;

        /// <summary>
        /// If connected to a new driver box, set the pre-configured ip and netmask of another NIC to the driver box to enable
        /// the PCIe NIC to be connected.
        /// </summary>
        private bool _setIPSettings = true;

        /// <summary>
        /// Return version information about this controller application.
        /// </summary>
        public static string Version
        {
            get
            {
                return Common.Constants.ProgramVersion;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Add event handler to received driver box response events.
            _commandClient.ReceiveEvent += commandClient_ReceiveEvent;

            _gui = new GUI.MainWindow(_commandClient);

            _landaliaVariable = new VariableMonitorPE(_commandClient);

            _notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            _notifyIcon.ForceCreate(false);

            // Must be set before the threads start, otherwise each loop would exit immediately.
            _isThreadsRunning = true;

            // Create and configure threads
            _computeBoxHeartBeatThread = new Thread(computeBoxHeartBeat);
            _landaliaHeartBeatThread = new Thread(landaliaHeartBeat);
            _connectionHeartBeatThread = new Thread(connectionHeartBeat);

            _computeBoxHeartBeatThread.Start();
            _landaliaHeartBeatThread.Start();
            _connectionHeartBeatThread.Start();


            // Registry connection evetns
            _wrProgramRunningClient.ConnectionEvent += (sender, c) =>
            {
                if (c.ConnectionState == Common.ConnectionStates.Connected)
                {
                    _commandClient.SendCommand(new RobotConfig());
                }
                else
                {
                    // Any state other than Connected clears the active flag in KRL.
                    _landaliaVariable.SetActiveFlagToKRL(false);
                }
            };

            _landaliaVariable.ProgramRunningEvent += (sender, p) =>
            {
                // Connect to RSI robot program if any
                if (p.IsRunning && _commandClient.IsConnected)
                {
                    // The robot program is reached on port 49253 at the same address as the driver
                    // box. A successful connect then triggers RobotConfig through ConnectionEvent.
                    _wrProgramRunningClient.Connect(_commandClient.CurrentAddress.ToString(), Globals.WR_TRIGGER_PORT);
                }
                else
                {
                    _wrProgramRunningClient.Disconnect();
                }

                _gui.OnProgramRunning(p);
            };
        }

        private void commandClient_ReceiveEvent(object sender, CommandResponseArgs e)
        {
            if (e.CommandResponse is SecondaryIPResponse)
            {
                // Any non-zero result leaves _setIPSettings true, so the secondary IP is sent
                // again on the next cycle.
                if (e.CommandResponse.Result == 0)
                {
                    // The IP settings of another NIC has been set, no need to resend the settings in case of a brother connection.
                    _setIPSettings = false;
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Clear the flag before signalling the events, so each loop that wakes from WaitOne
            // sees false and exits instead of running one more cycle.
            _isThreadsRunning = false;

            _requestTerminationLANDALIAVar.Set();
            _requestTerminationComputeBox.Set();
            _requestTerminationConnection.Set();

            // The watchdog ends before the monitor stops, so it cannot start it again.
            _landaliaHeartBeatThread.Join();
            _landaliaVariable.Stop();
            _commandClient.Disconnect();

            _notifyIcon.Dispose();
            _gui.Close();

            base.OnExit(e);
        }

        /// <summary>
        /// Periodically report the state of the LANDALIA variable monitoring, the command client, the tcp client and the
        /// robot program to the GUI.
        /// </summary>
        private void connectionHeartBeat()
        {
            var isLandaliaProgramRunning = false;
            // This thread keeps its own copy of the running state, updated from the event, for the
            // periodic GUI report.
            _landaliaVariable.ProgramRunningEvent += (sender, p) =>
            {
                isLandaliaProgramRunning = p.IsRunning;
            };

            while (_isThreadsRunning)
            {
                var b = new Common.HeathBeatEventArgs(_landaliaVariable.IsRunning,   // LANDALIA var monitoring process is running
                    _commandClient.IsConnected,                                  // Connection status of commond client
                    _wrProgramRunningClient.isConnected,                         // Connection status of tcp client,
                    isLandaliaProgramRunning                                         // Robot program is running
                );

                // Update connection status in GUI.
                _gui.OnHearthBeat(b);

                {
                    // Returns after 1 second, or at once when exit signals the event.
                    _requestTerminationConnection.WaitOne(TimeSpan.FromSeconds(1));
                }
            }
        }

        /// <summary>
        /// Cyclically check if there is any driver box connecting, and fetching the device information.
        /// </summary>
        private void computeBoxHeartBeat()
        {
            String configPath = Common.Constants.ConfigPath;

            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new Etc.IPAddressConverter());

            bool enteredOnce = false;
            uint badRequestFromCB = 0;

            while (_isThreadsRunning)
            {
                // Cyclically wait
                if (!enteredOnce)
                {
                    // The first pass skips the wait so the menu is filled right at startup. Later
                    // passes run about every 5 seconds, or stop early when exit signals the event.
                    enteredOnce = true;
                }
                else
                {
                    _requestTerminationComputeBox.WaitOne(TimeSpan.FromSeconds(5));
                }

                // Read ip config
                Json.Config config = null;
                try
                {
                    // A missing file or malformed JSON is treated like a partial config and skips
                    // this cycle.
                    config = JsonConvert.DeserializeObject<Json.Config>(System.IO.File.ReadAllText(configPath), settings);
                }
                catch (Exception)
                {
                    config = null;
                }

                // Update incase 'config.json' is modified
                if (config != null && config.cb != null && config.cb.ip != null && config.rsi != null && config.rsi.ip != null && config.rsi.mask != null)
                {
                    // Reconnect if ip is different
                    if (_commandClient.IsConnected && !_commandClient.CurrentAddress.Equals(config.cb.ip))
                    {
                        _commandClient.Disconnect();
                        // Short pause between dropping the old connection and opening the new one.
                        Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    }

                    // Connect driver box
                    if (!_commandClient.IsConnected)
                    {
                        // Every new connection re-arms the secondary IP push. It is cleared only
                        // when the box answers with a SecondaryIPResponse whose Result is 0. Until
                        // then, the settings are resent on every cycle.
                        _setIPSettings = true;

                        // Wait about 1~2 sec.
                        DateTime updatedTime = DateTime.Now;
                        _commandClient.Connect(config.cb.ip.ToString(), Globals.CE_CMD_PORT);
                        // Polls for up to 2 seconds for the connection to come up.
                        while (!_commandClient.IsConnected && (DateTime.Now - updatedTime).TotalSeconds < 2)
                        {
                            Thread.Sleep(TimeSpan.FromMilliseconds(1));
                        }

                        // Failed to connect driver box
                        if (!_commandClient.IsConnected)
                        {
                            _commandClient.Disconnect();
                            // Skips the menu update and the secondary IP push. The next attempt
                            // comes after the 5 second wait.
                            continue;
                        }
                    }

                    // Parse driver box information
                    var cbStatus = new Common.CBStatus();
                    var infos = cbStatus.Infos(config.cb.ip);

                    // Update menu
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (Object item in _notifyIcon.ContextMenu.Items)
                        {
                            if (item is MenuItem)
                            {
                                var menuItem = item as MenuItem;

                                // set driver box version
                                if (menuItem.Name.Equals("miCBVersion"))
                                {
                                    string cbVersion = string.Empty;
                                    if (string.IsNullOrWhiteSpace(infos.Item1))
                                    {
                                        // Counted inside the dispatcher callback. The mismatch
                                        // warning appears only after three consecutive cycles with
                                        // an empty box version (the count must exceed 2), and only
                                        // once per run. A non-empty version resets the count.
                                        ++badRequestFromCB;

                                        cbVersion = SOLSALOR.Properties.Resources.str_not_found;

                                        // show warning
                                        if (badRequestFromCB > 2 && !_isCbNotFoundShowed)
                                        {
                                            _isCbNotFoundShowed = true;

                                            Etc.Utils.ShowMessageBox(SOLSALOR.Properties.Resources.str_cb_not_found);
                                        }
                                    }
                                    else
                                    {
                                        badRequestFromCB = 0;

                                        cbVersion = infos.Item1;
                                    }

                                    var header = string.Format("ComputeBox: {0}", cbVersion);
                                    // Assign only on change, so an unchanged header is not reset
                                    // every cycle.
                                    if (!menuItem.Header.Equals(header))
                                    {
                                        menuItem.Header = header;
                                    }

                                    // show warning
                                    if (!_isCbVersionMismatchShowed && !string.IsNullOrWhiteSpace(infos.Item1) && !Common.Constants.isValidComputeBoxVersion(infos.Item1))
                                    {
                                        _isCbVersionMismatchShowed = true;

                                        // %0 is replaced by the box version and %1 by this
                                        // application's version.
                                        Etc.Utils.ShowMessageBox(SOLSALOR.Properties.Resources.str_version_mismatch_update.Replace("%0", infos.Item1).Replace("%1", Version));
                                    }
                                }

                                // set devices version
                                if (menuItem.Name.Equals("miSeVersion"))
                                {
                                    string seVersions = string.Empty;
                                    foreach (var info in infos.Item2)
                                    {
                                        seVersions += string.Format("{0} ({1})", info.Name, info.Serial) + Environment.NewLine;
                                    }

                                    // Drops the trailing newline. For example, "A (1)\r\nB
                                    // (2)\r\n" becomes "A (1)\r\nB (2)". With no devices the text
                                    // stays empty.
                                    int cutIndex = seVersions.LastIndexOf(Environment.NewLine);
                                    if (cutIndex > 0)
                                    {
                                        seVersions = seVersions.Remove(cutIndex, Environment.NewLine.Length);
                                    }

                                    if (!menuItem.Header.Equals(seVersions))
                                    {
                                        menuItem.Header = seVersions;
                                    }
                                }
                            }
                        }
                    }));

                    // Set the secondary ip to the driver box
                    if (_setIPSettings)
                    {
                        var secondaryIP = new SecondaryIP();
                        secondaryIP.IP = config.rsi.ip;
                        secondaryIP.Netmask = config.rsi.mask;
                        _commandClient.SendCommand(secondaryIP);
                    }
                }
            }
        }

        /// <summary>
        /// Keep checking whether RSI process is still runing.
        /// </summary>
        private void landaliaHeartBeat()
        {
            // Gives the monitor time to start before its state is first checked.
            Thread.Sleep(TimeSpan.FromSeconds(2));

            while (_isThreadsRunning)
            {
                if (!_landaliaVariable.IsRunning)
                {
                    // Restart sequence: stop, wait 1 second, then start. The state is checked
                    // again every 5 seconds. Exit ends the wait and skips the start.
                    _landaliaVariable.Stop();

                    // wait 1 second
                    if (_requestTerminationLANDALIAVar.WaitOne(TimeSpan.FromSeconds(1)))
                    {
                        break;
                    }

                    // re-start
                    _landaliaVariable.Start();
                }

                // wait 5 seconds
                _requestTerminationLANDALIAVar.WaitOne(TimeSpan.FromSeconds(5));
            }
        }
    }
}
