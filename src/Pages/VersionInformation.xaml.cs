/*
 * Shows the executing assembly's version once the window has loaded; the close button only closes
 * the window.
 */
using System.Reflection;
using System.Windows;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Help window that shows the program's version.
    /// </summary>
    public partial class VersionInformation : Window
    {
        public VersionInformation()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The version is read at load time from the assembly's own metadata, not from any
            // setting.
            VersionText.Text = "版本号： " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
