/*
 * Opens a URL through the shell, which passes it to its registered handler.
 */
using System.Diagnostics;

namespace Hobbyist_Core
{
    public static class BrowserHelper
    {
        public static void OpenURL(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
