using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Hobbyist_Core.MessageBoxMetro;

namespace Hobbyist_Core
{
    public static class VersionHelper
    {
        public static string VersionStr
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
        }

        /// <summary>
        /// Asks the web service, off the UI thread, for the newest version and its download page
        /// (two lines). A newer one is offered to the user; otherwise the user is told only when
        /// the check was asked for, and a failure not asked for goes only to the log.
        /// </summary>
        public static void CheckForUpdates(bool userInitiated)
        {
            Task.Run(() =>
            {
                try
                {
                    string answer;
                    using (var client = new WebClient())
                    {
                        answer = client.DownloadString(WebService.Url + "version");
                    }
                    var lines = answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (new Version(lines[0].Trim()) > new Version(VersionStr))
                    {
                        if (MessageBoxDispatcher.Instance.Show("Version " + lines[0].Trim() + " is available. Do you want to open its download page?",
                            "Off Remote Helper", MessageBoxType.Question, null) == MessageBoxResult.Yes)
                        {
                            BrowserHelper.OpenURL(lines[1].Trim());
                        }
                    }
                    else if (userInitiated)
                    {
                        MessageBoxDispatcher.Instance.Show("You have the newest version.", "Off Remote Helper", MessageBoxType.Information, null);
                    }
                }
                catch (Exception exception)
                {
                    if (userInitiated)
                    {
                        MessageBoxDispatcher.Instance.Show("Couldn't check for updates: " + exception.Message, "Off Remote Helper", MessageBoxType.Error, null);
                    }
                    else
                    {
                        LogHelper.LogMessage("Update check failed: " + exception.Message);
                    }
                }
            });
        }
    }
}
