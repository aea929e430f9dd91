using System.Diagnostics;
using System.IO;
using System.Threading;
using Makaretu.Dns;

namespace Off_Helper_Core
{
    /// <summary>
    /// Browses the local network by multicast DNS for the instances of a service type.
    /// </summary>
    public class BonjourService
    {
        public static readonly BonjourService Instance = new BonjourService();

        /// <summary>
        /// How long a browse cycle listens before it reports that no instance answered.
        /// </summary>
        const int ListenMilliseconds = 3000;

        readonly object _lock = new object();
        ServiceDiscovery _discovery;
        Timer _listenTimer;

        /// <summary>
        /// Left as it is until a browse cycle reports: true as soon as an instance answers, false
        /// when the listening window passes with none.
        /// </summary>
        public volatile bool BrowseSuccess;

        public void Browse(string type, string responderPath)
        {
            if (File.Exists(responderPath) && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(responderPath)).Length == 0)
            {
                Process.Start(responderPath);
            }

            lock (_lock)
            {
                StopBrowse();
                var discovery = new ServiceDiscovery();
                var found = false;
                discovery.ServiceInstanceDiscovered += (sender, e) =>
                {
                    found = true;
                    BrowseSuccess = true;
                };
                _listenTimer = new Timer(state =>
                {
                    lock (_lock)
                    {
                        if (_discovery == discovery && !found) BrowseSuccess = false;
                    }
                }, null, ListenMilliseconds, Timeout.Infinite);
                _discovery = discovery;
                discovery.QueryServiceInstances(type);
            }
        }

        public void StopBrowse()
        {
            lock (_lock)
            {
                if (_listenTimer != null) _listenTimer.Dispose();
                if (_discovery != null) _discovery.Dispose();
                _listenTimer = null;
                _discovery = null;
            }
        }
    }
}
