// Stands in for MahApps.Metro, which NuGet doesn't serve here: its MetroWindow is a plain WPF
// window, without the Metro styling.
namespace MahApps.Metro.Controls
{
    public class MetroWindow : System.Windows.Window
    {
    }
}
