/*
 * Queries and controls Windows services by name through ServiceController, looking each one up
 * afresh among the installed services on every call. A null from the lookup means the service is
 * not installed, and each method disposes the controller it found. Start and Stop block for up to
 * 30 seconds for the new status, and throw a timeout exception if it isn't reached. SetAutostart
 * changes the start type by running sc.exe and waiting for it to exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Hobbyist_Core
{
    /// <summary>
    /// Windows services by name; a service that isn't installed reads as not running and not
    /// automatic.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// ServiceName is compared with ==, so the match is exact and case-sensitive; null when no
        /// installed service has the name.
        /// </summary>
        static ServiceController Find(string name)
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
        }

        public static bool Running(string name)
        {
            // A using over null is allowed and only skips disposal, so the null check below still
            // covers an uninstalled service.
            using (var service = Find(name))
            {
                return service != null && service.Status == ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// Waits until the service runs; throws with the reason when it can't be started.
        /// </summary>
        public static void Start(string name)
        {
            using (var service = Find(name))
            {
                if (service == null)
                {
                    throw new InvalidOperationException("The service " + name + " is not installed.");
                }
                // An already running service needs nothing more, so this returns before calling
                // Start.
                if (service.Status == ServiceControllerStatus.Running)
                {
                    return;
                }
                try
                {
                    service.Start();
                }
                catch (InvalidOperationException exception) when (exception.InnerException != null)
                {
                    // ServiceController.Start reports a system failure as an
                    // InvalidOperationException whose inner exception holds the reason, so that
                    // message is raised and the original kept inside it.
                    throw new InvalidOperationException(exception.InnerException.Message, exception);
                }
                // Start only sends the request; this blocks until the service reports Running.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
        }

        public static void Stop(string name)
        {
            using (var service = Find(name))
            {
                // Both a missing and an already Stopped service are skipped, so a repeated call
                // returns at once.
                if (service != null && service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }
        }

        public static bool IsAutostartEnabled(string name)
        {
            using (var service = Find(name))
            {
                return service != null && service.StartType == ServiceStartMode.Automatic;
            }
        }

        /// <summary>
        /// Sets the start type to automatic or manual with the system's sc tool.
        /// </summary>
        public static void SetAutostart(string name, bool enabled)
        {
            // sc needs the space after "start="; auto gives Automatic, which IsAutostartEnabled
            // reads back, and demand gives manual start.
            var info = new ProcessStartInfo("sc.exe", "config \"" + name + "\" start= " + (enabled ? "auto" : "demand"))
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
