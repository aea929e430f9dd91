using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hobbyist_Core;

namespace Off_Helper_Core.SettingsService
{
    /// <summary>
    /// Settings kept in files of key=value lines. The machine-wide file lies in Off Helper's
    /// ProgramData folder, is shared with the service and is changed only when elevated; the
    /// per-user file lies in AppData. Each setter writes its file at once.
    /// </summary>
    public class ApplicationSettings
    {
        public const int DefaultNetworkPort = 8765;

        const string ServiceName = "Off-Helper";

        static readonly Lazy<ApplicationSettings> LazyInstance = new Lazy<ApplicationSettings>(() => new ApplicationSettings(PathHelper.DataFolder,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Off Helper")));

        public static ApplicationSettings Instance
        {
            get { return LazyInstance.Value; }
        }

        readonly string _machineFile;
        readonly string _userFile;

        int _networkPort = DefaultNetworkPort;
        bool _passwordEmpty = true;
        string _password = "";
        bool _serviceStopped;
        bool _trayIcon = true;

        internal ApplicationSettings(string machineFolder, string userFolder)
        {
            _machineFile = Path.Combine(machineFolder, "settings.txt");
            _userFile = Path.Combine(userFolder, "settings.txt");

            try
            {
                var machine = Read(_machineFile);
                string value;
                if (machine.TryGetValue("NetworkPort", out value)) _networkPort = int.Parse(value);
                if (machine.TryGetValue("PasswordEmpty", out value)) _passwordEmpty = bool.Parse(value);
                if (machine.TryGetValue("Password", out value)) _password = value;
                if (machine.TryGetValue("ServiceStopped", out value)) _serviceStopped = bool.Parse(value);
                var user = Read(_userFile);
                if (user.TryGetValue("TrayIcon", out value)) _trayIcon = bool.Parse(value);
            }
            catch (Exception)
            {
                // A file that exists but can't be read is replaced with the defaults.
                SettingsCorrupted = true;
                _networkPort = DefaultNetworkPort;
                _passwordEmpty = true;
                _password = "";
                _serviceStopped = false;
                _trayIcon = true;
                SaveMachine();
                SaveUser();
            }
        }

        /// <summary>
        /// True for the run in which a settings file was found unreadable and reset.
        /// </summary>
        public bool SettingsCorrupted { get; private set; }

        public int NetworkPort
        {
            get { return _networkPort; }
            set { _networkPort = value; SaveMachine(); }
        }

        /// <summary>
        /// Setting it to true puts the default port back; setting it to false changes nothing.
        /// </summary>
        public bool NetworkPortIsDefault
        {
            get { return _networkPort == DefaultNetworkPort; }
            set
            {
                if (value) NetworkPort = DefaultNetworkPort;
            }
        }

        public bool PasswordEmpty
        {
            get { return _passwordEmpty; }
            set { _passwordEmpty = value; SaveMachine(); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; SaveMachine(); }
        }

        /// <summary>
        /// Marks an intentional stop, so a stopped service reads as stopped rather than crashed.
        /// The window clears it on every poll that finds the service running, also when it runs
        /// without elevation and can't write the machine-wide file: only a change is written, and
        /// a refused write is logged.
        /// </summary>
        public bool ServiceStopped
        {
            get { return _serviceStopped; }
            set
            {
                if (_serviceStopped == value) return;
                _serviceStopped = value;
                try
                {
                    SaveMachine();
                }
                catch (UnauthorizedAccessException exception)
                {
                    LogHelper.LogMessage("Couldn't store ServiceStopped: " + exception.Message);
                }
            }
        }

        public bool TrayIcon
        {
            get { return _trayIcon; }
            set { _trayIcon = value; SaveUser(); }
        }

        public bool ServiceRunning
        {
            get { return ServiceHelper.Running(ServiceName); }
        }

        public bool ServiceEnabled
        {
            get { return ServiceHelper.IsAutostartEnabled(ServiceName); }
            set { ServiceHelper.SetAutostart(ServiceName, value); }
        }

        public static string GetApplicationExePath()
        {
            return PathHelper.ConfiguratorPath;
        }

        /// <summary>
        /// The mDNS responder installed beside the program.
        /// </summary>
        public static string GetMDNSResponderPath()
        {
            return Path.Combine(Path.GetDirectoryName(PathHelper.ConfiguratorPath), "mDNSResponder.exe");
        }

        static Dictionary<string, string> Read(string file)
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(file)) return values;
            foreach (var line in File.ReadAllLines(file).Where(l => l.Length > 0))
            {
                var split = line.IndexOf('=');
                if (split < 0) throw new FormatException("Not a setting: " + line);
                values[line.Substring(0, split)] = line.Substring(split + 1);
            }
            return values;
        }

        static void Write(string file, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
        }

        void SaveMachine()
        {
            Write(_machineFile, "NetworkPort=" + _networkPort, "PasswordEmpty=" + _passwordEmpty,
                "Password=" + _password, "ServiceStopped=" + _serviceStopped);
        }

        void SaveUser()
        {
            Write(_userFile, "TrayIcon=" + _trayIcon);
        }
    }
}
