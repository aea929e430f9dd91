using System.Windows;
using Hobbyist_Core.MessageBoxMetro;
using Off_Helper_Core.SettingsService;

namespace Off_Helper_Configuration
{
    public partial class NetworkPortDialog
    {
        public NetworkPortDialog()
        {
            InitializeComponent();
            portBox.Text = ApplicationSettings.Instance.NetworkPort.ToString();
        }

        /// <summary>
        /// Stores a whole number from 1 to 65535 and closes; anything else keeps the dialog open.
        /// Cancel closes it without storing.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            int port;
            if (!int.TryParse(portBox.Text, out port) || port < 1 || port > 65535)
            {
                MessageBoxDispatcher.Instance.Show("The port must be a whole number from 1 to 65535.", "Off Remote Helper", MessageBoxType.Error, this);
                return;
            }
            ApplicationSettings.Instance.NetworkPort = port;
            DialogResult = true;
        }
    }
}
