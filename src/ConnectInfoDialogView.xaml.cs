/*
 * Code-behind for a topmost dialog owned by the main window and placed near its bottom. It can be
 * dragged by a border and is closed by a button handler, while a static accessor shares one
 * instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ConnectInfoDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectInfoDialogView : Window
    {
        private static ConnectInfoDialogView _instance = null;
        private static readonly object _Lock = new object();
        public static ConnectInfoDialogView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ConnectInfoDialogView();
                }
            }

            return _instance;
        }

        public ConnectInfoDialogView()
        {
            InitializeComponent();
            this.Topmost = true;
            this.Owner = MainView.GetInstance();
            // Left is half the main window's width minus 235.5, so a width of 1280 gives 404.5,
            // and Top is its height minus 180. Both use only the owner's size, not its screen
            // position.
            Left = MainView.GetInstance().Width / 2 - 235.5;
            Top = MainView.GetInstance().Height - 180;
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
