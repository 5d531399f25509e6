/*
 * Plugin window that sets its title when it is built; its loaded handler, InitializeCefSharp and
 * CefManager.Init hold no statements.
 */
using System.Windows;

using CaltaTo.Model;

namespace CaltaTo.Pages
{
    public partial class PluginView
    {
        public PluginView()
        {
            InitializeComponent();
            Title = "插件页面";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// NoInlining keeps this method a separate call and stops it being folded into its caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void InitializeCefSharp()
        {
        }
    }

    public static class CefManager
    {
        public static void Init()
        {
        }
    }
}
