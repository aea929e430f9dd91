/*
 * Code-behind for the helper's settings window: it clamps the window to the screen, builds a tray
 * icon with a context menu, and fills the controls from stored settings and the service's
 * autostart state. Two System.Timers timers drive it from thread-pool threads. One polls
 * UpdateServiceStatus through the Dispatcher, and the other restarts network discovery every 15
 * seconds. UpdateServiceStatus shows exactly one of three states: a service problem with a Start
 * button, a discovery problem with a Restart button, or the all-ok panel. Each settings handler
 * writes to ApplicationSettings and then calls LoadSettings, so the controls always reflect the
 * stored values. Actions that need elevation relaunch the app elevated and shut this instance
 * down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Hobbyist_Core;
using Hobbyist_Core.MessageBoxMetro;
using MahApps.Metro.Controls;
using Off_Helper_Core;
using Off_Helper_Core.SettingsService;

namespace Off_Helper_Configuration
{
    public partial class MainWindow : IDisposable
    {
        /// <summary>
        /// Kept in a field so Dispose can release it; the tray icon only references it.
        /// </summary>
        readonly System.Windows.Forms.ContextMenu _mTrayContextMenu;

        readonly System.Windows.Forms.NotifyIcon _mTrayIcon;

        /// <summary>
        /// Created only after the first Browse call succeeds, so it stays null if that call throws;
        /// every later use sits inside a try block.
        /// </summary>
        Timer _browseTimer;

        /// <summary>
        /// Its interval changes as the app runs: 2000 ms for the first tick, 5000 ms after that,
        /// and 10000 ms once the autostart checkbox is clicked.
        /// </summary>
        Timer _updateUiTimer;

        /// <summary>
        /// Gives the service one poll of grace: the first not-running check only sets this flag,
        /// and the problem UI appears only if the next check still finds it stopped.
        /// </summary>
        bool _serviceProblemTicked;
        /// <summary>
        /// Milliseconds between discovery restarts, so 15 seconds.
        /// </summary>
        const int BrowseTimeout = 15000;

        /// <summary>
        /// When true, the next LoadSettings reloads the custom-port checkbox from settings and then
        /// clears the flag. While false, a checked box survives reloads even though the stored port
        /// is still the default.
        /// </summary>
        private bool _networkPortCheckboxRefresh = true;

        public MainWindow()
        {
            InitializeComponent();

            // The window is kept 10 px inside the work area; for example, on a work area 600 px
            // high, the XAML height of 620 becomes 590.
            double maxX = SystemParameters.WorkArea.Width;
            double maxY = SystemParameters.WorkArea.Height;

            if (Width >= maxX)
            {
                Width = maxX - 10;
            }
            if (Height >= maxY)
            {
                Height = maxY - 10;
            } 

            versionLabel.Text = "Version " + VersionHelper.VersionStr;
            versionLabel.Text += ". Built on " + File.GetLastWriteTime(PathHelper.ConfiguratorPath);

            SetupUac();

            // Preset so the discovery-problem message stays hidden until a browse cycle has
            // actually reported a result.
            BonjourService.Instance.BrowseSuccess = true;

            _mTrayIcon = new System.Windows.Forms.NotifyIcon
            {
                Text = Properties.Resources.MainWindow_MainWindow_Off_Helper,
                Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Off_Helper_Configuration.off-tray.ico"))
            };

            _mTrayIcon.DoubleClick += OnNotifyDoubleClick;
            // Stays hidden until LoadSettings applies the saved tray-icon setting.
            _mTrayIcon.Visible = false;

            _mTrayContextMenu = new System.Windows.Forms.ContextMenu();
            _mTrayContextMenu.MenuItems.Add("Configure Off Remote Helper", OnConfigureClick);
            _mTrayContextMenu.MenuItems.Add("Exit", OnExit);
            _mTrayIcon.ContextMenu = _mTrayContextMenu;
            
            // With corrupted settings, this instance shows the error, starts a fresh configurator
            // with "ignoreinstance" and shuts down; the return skips the timers, discovery and
            // service start.
            if (ApplicationSettings.Instance.SettingsCorrupted)
            {
                MessageBoxDispatcher.Instance.Show("The application settings have become corrupted, so they have been reset to the defaults.", "Off Remote Helper", MessageBoxType.Error, this);
                Process.Start(PathHelper.ConfiguratorPath, "ignoreinstance");
                Application.Current.Shutdown();
                return;
            }

            LoadSettings();

            UpdateServiceStatus();

            // Elapsed runs on a thread-pool thread, so the handler must marshal to the UI thread
            // before touching controls.
            _updateUiTimer = new Timer(2000);
            _updateUiTimer.Start();
            _updateUiTimer.Elapsed += UpdateUiTimerElapsed;
            
            VersionHelper.CheckForUpdates(false);
            
            try
            {
                // If discovery cannot start, the exception is dropped, the window still opens, and
                // no browse timer is created.
                BonjourService.Instance.Browse("_hs-off._tcp", ApplicationSettings.GetMDNSResponderPath());

                _browseTimer = new Timer(BrowseTimeout);
                _browseTimer.Start();
                _browseTimer.Elapsed += BrowseTimerElapsed;
            }
            catch
            {
            }
    
            // Without elevation the configurator starts a stopped service itself and ignores any
            // failure; the second LoadSettings refreshes the controls after that attempt.
            if (!UACService.NeedUAC() && !ServiceHelper.Running("Off-Helper"))
            {
                try
                {
                    ServiceHelper.Start("Off-Helper");
                }
                catch
                { }
                LoadSettings();
            }
        }

        /// <summary>
        /// Touches controls, so it must run on the UI thread; the timer calls it through
        /// Dispatcher.Invoke. A hidden window is skipped and gets updated on a later tick.
        /// </summary>
        private void UpdateServiceStatus()
        {
            // If the window is not visible just return
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            // Example: a first poll finding the service down only arms _serviceProblemTicked; if
            // the next poll, 5 s later, still finds it down, the Start button and the crashed or
            // stopped message appear.
            if (!ApplicationSettings.Instance.ServiceRunning)
            {
                // If the service is not running and we didn't tick earlier then set GridRestart Visible and display what problem there is
                // else ignore problem and try restart in next tick.
                if (_serviceProblemTicked)
                {
                    GridRestart.Visibility = Visibility.Visible;

                    if (ApplicationSettings.Instance.ServiceStopped)
                    {
                        // If service was stopped intentionally
                        textBoxServiceCrashed.Visibility = Visibility.Collapsed;
                        textBoxServiceStopped.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Else it crashed
                        textBoxServiceCrashed.Visibility = Visibility.Visible;
                        textBoxServiceStopped.Visibility = Visibility.Collapsed;
                    }

                    // Modify button text and display it.
                    buttonRestart.Content = "Start";
                    textBoxStatus.Visibility = Visibility.Collapsed;
                    textBoxBonjourProblem.Visibility = Visibility.Collapsed;
                    buttonRestart.Visibility = Visibility.Visible;
                    AllOkPanel.Visibility = Visibility.Collapsed;
                }
                // Set _serviceProblemTicked so that if problem is still there in 2 seconds we should show it.
                _serviceProblemTicked = true;
            }
            else
            {
                //Everything is ok so reset ticked status and make sure to remove ServiceStopped as that's the only way we can know if it is not running that the service shutdown was a intentional shutdown.
                _serviceProblemTicked = false;
                ApplicationSettings.Instance.ServiceStopped = false;

                // BrowseSuccess is the value preset in the constructor or the one left by the
                // latest browse; it is consulted only while the service is running.
                if (!BonjourService.Instance.BrowseSuccess)
                {
                    // Set GridRestart to Visible and don't show any error not crash of service instead show that no registered service were found
                    // User can use GridRestart to reregister the service no problem.
                    GridRestart.Visibility = Visibility.Visible;
                    textBoxServiceCrashed.Visibility = Visibility.Collapsed;
                    textBoxStatus.Visibility = Visibility.Collapsed;
                    buttonRestart.Content = "Restart";
                    textBoxServiceStopped.Visibility = Visibility.Collapsed;
                    textBoxBonjourProblem.Visibility = Visibility.Visible;
                    buttonRestart.Visibility = Visibility.Visible;
                    AllOkPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Show AllOkPanel and don't show GridRestart at all. Everything is ok now so there is no reason to need it.
                    GridRestart.Visibility = Visibility.Collapsed;
                    textBoxServiceCrashed.Visibility = Visibility.Collapsed;
                    textBoxBonjourProblem.Visibility = Visibility.Collapsed;
                    textBoxStatus.Visibility = Visibility.Collapsed;
                    buttonRestart.Visibility = Visibility.Collapsed;
                    textBoxServiceStopped.Visibility = Visibility.Collapsed;
                    AllOkPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Needing elevation disables the three checkboxes that change service-level settings and
        /// shows the unlock panel; the tray-icon checkbox stays enabled in both cases.
        /// </summary>
        public void SetupUac()
        {
            if (UACService.NeedUAC())
            {
                checkBoxEnabled.IsEnabled = false;
                usePasswordCheck.IsEnabled = false;
                unlockPanel.Visibility = Visibility.Visible;
                checkBoxCustomPort.IsEnabled = false;
            }
            else
            {
                checkBoxEnabled.IsEnabled = true;
                usePasswordCheck.IsEnabled = true;
                checkBoxCustomPort.IsEnabled = true;
                unlockPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The first tick raises the interval from 2 s to 5 s. Invoke blocks this timer thread
        /// until the UI update finishes, and any exception is dropped so polling continues.
        /// BrowseTimerElapsed also calls this method, passing nulls.
        /// </summary>
        void UpdateUiTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_updateUiTimer != null)
            {
                _updateUiTimer.Interval = 5000;
            }

            try
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(UpdateServiceStatus));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Refreshes the controls from settings and the service; it is called after every change
        /// and after every dialog closes.
        /// </summary>
        private void LoadSettings()
        {
            trayIconCheck.IsChecked = ApplicationSettings.Instance.TrayIcon;
            checkBoxEnabled.IsChecked = ServiceHelper.IsAutostartEnabled("Off-Helper");
            usePasswordCheck.IsChecked = !ApplicationSettings.Instance.PasswordEmpty;
            if (_networkPortCheckboxRefresh)
            {
                checkBoxCustomPort.IsChecked = !ApplicationSettings.Instance.NetworkPortIsDefault;
                _networkPortCheckboxRefresh = false;
            }
            // The change buttons appear only when their checkbox is ticked and no elevation is
            // needed. Hidden keeps their layout space, so the controls below them don't shift.
            passwordButton.Visibility = (usePasswordCheck.IsChecked != null && (bool)usePasswordCheck.IsChecked && !UACService.NeedUAC()) ? Visibility.Visible : Visibility.Hidden;
            networkPortButton.Visibility = (checkBoxCustomPort.IsChecked != null && (bool)checkBoxCustomPort.IsChecked && !UACService.NeedUAC()) ? Visibility.Visible : Visibility.Hidden;
            networkPortLabel.Content = "Using port " + ApplicationSettings.Instance.NetworkPort;
            _mTrayIcon.Visible = trayIconCheck.IsChecked != null && (bool)trayIconCheck.IsChecked;
        }

        private void SaveSettings()
        {
            // An unchecked or null checkbox stores PasswordEmpty as true. Checking it stores false
            // and, after LoadSettings, shows the Change password button.
            ApplicationSettings.Instance.PasswordEmpty = usePasswordCheck.IsChecked == null || !(bool)usePasswordCheck.IsChecked;
            SaveLocalSettings();
        }

        private void SaveLocalSettings()
        {
            ApplicationSettings.Instance.TrayIcon = trayIconCheck.IsChecked != null && (bool)trayIconCheck.IsChecked;
        }

        /// <summary>
        /// The modal dialog blocks until it closes; LoadSettings then updates the "Using port"
        /// label.
        /// </summary>
        private void NetworkPortButtonClick(object sender, RoutedEventArgs e)
        {
            Window dlg = new NetworkPortDialog { Owner = this };
            dlg.ShowDialog();
            LoadSettings();
        }

        /// <summary>
        /// Setting Topmost on and then off lifts the window above others without pinning it there.
        /// </summary>
        public void BringToTop()
        {
            Topmost = true;
            Show();
            Focus();
            Topmost = false;
        }

        void OnNotifyDoubleClick(object sender, EventArgs e)
        {
            BringToTop();
        }

        /// <summary>
        /// The UI timer is stopped first so it makes no more Dispatcher.Invoke calls during
        /// shutdown. Disposing the NotifyIcon removes it from the tray.
        /// </summary>
        public void Exit()
        {
            if (_updateUiTimer != null)
            {
                _updateUiTimer.Stop();
                _updateUiTimer = null;
            }

            _mTrayIcon.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Tray "Exit" stops a running service before quitting. When elevation is needed, an
        /// elevated copy is started with /stopservice and this one shuts down. If that launch
        /// returns false, the method falls through to Exit and the service is left running.
        /// </summary>
        void OnExit(object sender, EventArgs e)
        {
            // Only using elevated privileges here if needed
            if (UACService.NeedUAC())
            {
                if (ApplicationSettings.Instance.ServiceRunning)
                {
                    if (UACService.RunElevated(ApplicationSettings.GetApplicationExePath(), " /stopservice"))
                    {
                        Exit();
                        return;
                    }
                }
            }
            else
            {
                if (ApplicationSettings.Instance.ServiceRunning)
                {
                    StartupHandler.StopService();
                }
            }
            Exit();
        }

        void OnConfigureClick(object sender, EventArgs e)
        {
            BringToTop();
        }

        /// <summary>
        /// SaveSettings writes both the password flag and the tray-icon flag, then LoadSettings
        /// updates the password button.
        /// </summary>
        private void UsePasswordCheckClick(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            LoadSettings();
        }

        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            var link = sender as System.Windows.Documents.Hyperlink;

            if (link == null) return;

            // Uri.Equals also accepts a string and compares it as a Uri.
            if (link.NavigateUri.Equals("hobbyist://log"))
            {
                try
                {
                    Process.Start(PathHelper.LogPath);
                }
                catch (Exception)
                {
                    MessageBoxDispatcher.Instance.Show("Couldn't open the log file.",
                        "Off Remote Helper", MessageBoxType.Error, this);
                }
            }
            else if (link.NavigateUri.Equals("hobbyist://report"))
            {
                // The report window gets the log text if the log can be read, or an empty string
                // if it can't.
                var logContents = "";
                try
                {
                    var sr = new StreamReader(PathHelper.LogPath);
                    logContents = sr.ReadToEnd();
                    sr.Close();
                }
                catch
                {
                    // No log contents loaded
                }

                ProblemReportContents.Instance.SetAppSpecificData("Off Remote Helper", VersionHelper.VersionStr, logContents);

                Window wnd = new ProblemReportWindow { Owner = this };
                wnd.ShowDialog();
            }
            else
            {
                // Any other URI is passed to the shell, and failures are ignored.
                try
                {
                    Process.Start(link.NavigateUri.ToString());
                }
                catch
                {
                    // Couldn't open link
                }
            }
        }

        private void TrayIconCheckClick(object sender, RoutedEventArgs e)
        {
            SaveLocalSettings();
            LoadSettings();
        }

        /// <summary>
        /// Closing is cancelled, so the window is only hidden and stays reachable from the tray;
        /// the app ends through Exit or Application shutdown.
        /// </summary>
        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        private void WindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void WindowStateChanged(object sender, EventArgs e)
        {
        }

        ~MainWindow()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
        }

        /// <summary>
        /// Each resource sits in its own try block, so a null timer or a failed disposal doesn't
        /// skip the ones after it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose of unmanaged resources.
            try
            {
                _mTrayContextMenu.Dispose();
            }
            catch
            { }


            // Dispose of timers
            try
            {
                _browseTimer.Dispose();
            }
            catch
            { }

            try
            {
                _updateUiTimer.Dispose();
            }
            catch
            { }
        }

        /// <summary>
        /// The button is disabled while the elevation prompt is pending, to block repeat clicks. On
        /// success this instance exits in favour of the elevated one; otherwise the button is
        /// re-enabled.
        /// </summary>
        private void UnlockUACButtonClick(object sender, RoutedEventArgs e)
        {
            unlockUACButton.IsEnabled = false;
            if (UACService.RunElevated(ApplicationSettings.GetApplicationExePath(), ""))
            {
                Exit();
            }
            unlockUACButton.IsEnabled = true;
        }

        private void PasswordButtonClick(object sender, RoutedEventArgs e)
        {
            Window dlg = new PasswordDialog { Owner = this };
            dlg.ShowDialog();
            LoadSettings();
        }

        /// <summary>
        /// The 10 s interval gives the service time to change state before the next poll. Clearing
        /// _serviceProblemTicked means the next not-running poll only arms the flag instead of
        /// showing an error.
        /// </summary>
        private void CheckBoxEnabledClick(object sender, RoutedEventArgs e)
        {
            _updateUiTimer.Interval = 10000;
            ApplicationSettings.Instance.ServiceEnabled = checkBoxEnabled.IsChecked != null && (bool)checkBoxEnabled.IsChecked;
            _serviceProblemTicked = false;
            UpdateServiceStatus();
        }

        private void ButtonConnectionHelpClick(object sender, RoutedEventArgs e)
        {
            BrowserHelper.OpenURL(ConnectionHelpRequestHelper.ConnectionHelpString("offRemote", ApplicationSettings.Instance.NetworkPort));
        }

        /// <summary>
        /// Unchecking resets the port to the default and re-arms the checkbox refresh. Checking
        /// saves nothing about the port: the flag is already false, so the box stays ticked and the
        /// Change port button appears for picking one.
        /// </summary>
        private void CheckBoxCustomPortClick(object sender, RoutedEventArgs e)
        {
            if (checkBoxCustomPort.IsChecked == null || !((bool)checkBoxCustomPort.IsChecked))
            {
                ApplicationSettings.Instance.NetworkPortIsDefault = true;
                _networkPortCheckboxRefresh = true;
            }
            SaveSettings();
            LoadSettings();
        }

        private void WindowKeyUp(object sender, KeyEventArgs e)
        {
            // The equality means Control must be the only modifier held, so Ctrl+L shows the
            // hidden report and log links but Ctrl+Shift+L does not.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.L)
                {
                    textBlockSendLog.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Serves both the "Start" and "Restart" captions. When elevation is needed, an elevated
        /// copy is started with /restartservice and this one exits. Otherwise the service is
        /// started here, and a failure's message is shown to the user.
        /// </summary>
        private void ButtonRestartClick(object sender, RoutedEventArgs e)
        {
            if (UACService.NeedUAC())
            {
                if (UACService.RunElevated(ApplicationSettings.GetApplicationExePath(), " /restartservice"))
                {
                    Exit();
                }
            }
            else
            {
                LoadSettings();
                _serviceProblemTicked = false;
                try
                {
                    ServiceHelper.Start("Off-Helper");
                }
                catch (Exception exception)
                {
                    MessageBoxDispatcher.Instance.Show("There was a problem restarting Off-Helper Service. Description is: " + exception.Message, "Off Remote Helper", MessageBoxType.Error, this);
                }
            }
        }

        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            VersionHelper.CheckForUpdates(true);
        }

        // There is a bug in Bonjour browse service where sometimes registered services are not advertised back until a second browse call
        void BrowseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Captured before the browse is restarted, so the decision uses the result of the
            // browse that ran for the last 15 seconds.
            var browseSuccess = BonjourService.Instance.BrowseSuccess;

            try
            {
                BonjourService.Instance.StopBrowse();
                BonjourService.Instance.Browse("_hs-off._tcp", ApplicationSettings.GetMDNSResponderPath());
            }
            catch
            {

            }

            if (browseSuccess)
            {
                // Stop here
                return;
            }

            LogHelper.LogMessage("Advertised service not found with bonjour browser - reregistering!");

            // BeginInvoke queues an immediate status refresh on the UI thread without blocking the
            // timer thread; the timer keeps firing, so a browse is retried every 15 seconds.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateUiTimerElapsed(null, null)));
        }

        /// <summary>
        /// Stops discovery and its retry timer when the window unloads; any failure is ignored.
        /// </summary>
        private void MainWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BonjourService.Instance.StopBrowse();
                _browseTimer.Stop();
            }
            catch
            {
                // Don't care if we don't catch all and yes that is lazy but just making sure that it is stopped doesn't matter.
            }
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
