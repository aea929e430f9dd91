using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;

namespace Hobbyist_Core
{
    public static class UACService
    {
        /// <summary>
        /// True while this process runs without administrator rights.
        /// </summary>
        public static bool NeedUAC()
        {
            return !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts path elevated; false when the user declines or it can't be started.
        /// </summary>
        public static bool RunElevated(string path, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true, Verb = "runas" });
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }
}
