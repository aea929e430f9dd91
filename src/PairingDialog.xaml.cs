/*
 * Defines a WPF window whose constructor loads the layout declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Off_Helper_Configuration
{
    /// <summary>
    /// Interaction logic for PairingDialog.xaml
    /// </summary>
    public partial class PairingDialog:Window
    {
        public PairingDialog()
        {
            // InitializeComponent must run before any named controls from the XAML are used, or
            // they are still null.
            InitializeComponent();
        }
    }
}
