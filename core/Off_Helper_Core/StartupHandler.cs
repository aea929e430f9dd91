using Hobbyist_Core;
using Off_Helper_Core.SettingsService;

namespace Off_Helper_Core
{
    public static class StartupHandler
    {
        /// <summary>
        /// Marks the stop as intentional, so the window says "stopped" rather than "crashed", and
        /// stops the Off-Helper service.
        /// </summary>
        public static void StopService()
        {
            ApplicationSettings.Instance.ServiceStopped = true;
            ServiceHelper.Stop("Off-Helper");
        }
    }
}
