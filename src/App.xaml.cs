/*
 * The application: it keeps one configurator running with a named mutex and reads the arguments.
 * "ignoreinstance" skips the check, and a new instance waits a few seconds for one that is
 * shutting down, since Unlock and the corrupted-settings path start the new instance just before
 * the old one shuts down. "/stopservice" stops the service and quits; "/restartservice" starts it
 * and then opens the window, as does a start without arguments.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows;
using Hobbyist_Core;
using Hobbyist_Core.MessageBoxMetro;
using Off_Helper_Core;
using Off_Helper_Core.SettingsService;

namespace Off_Helper_Configuration
{
    public partial class App
    {
        const string MutexName = "Off_Helper_Configuration_SingleInstance";

        Mutex _instanceMutex;

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            WebService.Url = ConfigurationManager.AppSettings["WebServiceUrl"];
            var args = e.Args.Select(a => a.Trim()).ToArray();

            // "ignoreinstance" still takes the mutex once the old instance lets go, but starts anyway.
            if (!TakeInstanceMutex() && !args.Contains("ignoreinstance"))
            {
                Shutdown();
                return;
            }

            try
            {
                if (args.Contains("/stopservice"))
                {
                    StartupHandler.StopService();
                    Shutdown();
                    return;
                }
                if (args.Contains("/restartservice"))
                {
                    ServiceHelper.Start("Off-Helper");
                }

                var window = new MainWindow();
                MainWindow = window;
                // The constructor has already shut down with corrupted settings.
                if (!ApplicationSettings.Instance.SettingsCorrupted)
                {
                    window.Show();
                }
            }
            catch (Exception exception)
            {
                MessageBoxDispatcher.Instance.Show("Off Remote Helper couldn't start: " + exception.Message, "Off Remote Helper", MessageBoxType.Error, null);
                Shutdown();
            }
        }

        /// <summary>
        /// Waits up to five seconds for an instance that is shutting down to let go of the mutex.
        /// </summary>
        bool TakeInstanceMutex()
        {
            _instanceMutex = new Mutex(false, MutexName);
            try
            {
                return _instanceMutex.WaitOne(TimeSpan.FromSeconds(5));
            }
            catch (AbandonedMutexException)
            {
                // The previous instance ended without releasing it; it is ours now.
                return true;
            }
        }

        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            if (_instanceMutex != null)
            {
                try
                {
                    _instanceMutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Not held by this instance.
                }
            }
        }
    }
}
