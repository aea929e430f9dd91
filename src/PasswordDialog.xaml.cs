using System.Windows;
using Hobbyist_Core.MessageBoxMetro;
using Off_Helper_Core.SettingsService;

namespace Off_Helper_Configuration
{
    public partial class PasswordDialog
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores a non-empty password that both boxes agree on and closes; otherwise the dialog
        /// stays open. Cancel closes it without storing.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (passwordBox.Password.Length == 0 || passwordBox.Password != confirmBox.Password)
            {
                MessageBoxDispatcher.Instance.Show("Enter a password, and the same one again to confirm it.", "Off Remote Helper", MessageBoxType.Error, this);
                return;
            }
            ApplicationSettings.Instance.Password = passwordBox.Password;
            ApplicationSettings.Instance.PasswordEmpty = false;
            DialogResult = true;
        }
    }
}
