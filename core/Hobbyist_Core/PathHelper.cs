using System;
using System.IO;
using System.Reflection;

namespace Hobbyist_Core
{
    public static class PathHelper
    {
        /// <summary>
        /// Off Helper's per-machine data folder in ProgramData, shared with the service; the tests
        /// point it at a folder of their own.
        /// </summary>
        internal static string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Off Helper");

        public static string ConfiguratorPath
        {
            get { return Assembly.GetEntryAssembly().Location; }
        }

        public static string LogPath
        {
            get { return Path.Combine(DataFolder, "Off-Helper.log"); }
        }
    }
}
