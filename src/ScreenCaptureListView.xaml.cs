/*
 * Shows a single window, owned by the main view and centred over it, that stays out of the
 * taskbar. GetInstance returns the window that already exists or creates one.
 */
using CaltaTo.Utils;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ScreenCaptureListView.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenCaptureListView : Window
    {
        //单例代码块(起)
        static ScreenCaptureListView _instance = null;
        static readonly object _Lock = new object();
        public static ScreenCaptureListView GetInstance()
        {
            if (null == _instance)
            {
                lock (_Lock)
                {
                    _instance = new ScreenCaptureListView();
                }
            }
            return _instance;
        }
        //单例代码块(止)


        public ScreenCaptureListView()
        {
            // Assigning _instance here means that any construction, not only one through
            // GetInstance, becomes the instance that GetInstance returns.
            _instance = this;
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            // CenterOwner centres the window over the owner set here.
            this.Owner = MainView.GetInstance();
        }
        private void HideWindow(object sender, RoutedEventArgs e)
        {
            // This handler closes the window rather than only hiding it.
            this.Close();
        }

    }
}
