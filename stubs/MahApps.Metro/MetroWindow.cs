// Stand-in for the MahApps.Metro package's window, which is not served here.
// MainWindow calls nothing of it beyond Window's own members.
namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Empty here, unlike MahApps.Metro, whose MetroWindow draws its own styled chrome.
    /// </summary>
    public class MetroWindow : System.Windows.Window
    {
    }
}
