/*
 * A user control whose button opens a PluginView each time it is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// InteractionView.xaml 的交互逻辑
    /// </summary>
    public partial class InteractionView : UserControl
    {
        public InteractionView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new PluginView is created on every click rather than reusing one.
            PluginView pluginView = new PluginView();
            pluginView.Show();
        }
    }
}
