using System;
using System.IO;

namespace Hobbyist_Core
{
    public static class LogHelper
    {
        static readonly object LogLock = new object();

        /// <summary>
        /// Appends one line, stamped with the date and time, to the log at PathHelper.LogPath.
        /// </summary>
        public static void LogMessage(string message)
        {
            lock (LogLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathHelper.LogPath));
                File.AppendAllText(PathHelper.LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
