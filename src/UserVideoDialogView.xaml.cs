/*
 * Video dialog owned by the main window and kept on top. It is placed relative to the main
 * window's bottom edge and its left column. GetInstance and the constructor share _instance, so
 * there is one window. Closing it first resets the network quality in UserVideoDialogViewModel to
 * 1.
 */
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// UserVideoDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class UserVideoDialogView : Window
    {
        /// <summary>
        /// 单例实例
        /// </summary>
        private static UserVideoDialogView _instance = null;

        /// <summary>
        /// 异步锁
        /// </summary>
        private static object _Lock = new object();

        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        public static UserVideoDialogView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    // Built only while _instance is null, and the constructor stores itself there
                    // as well.
                    _instance = new UserVideoDialogView(); //初始化实例
                }
            }
            return _instance;
        }

        public UserVideoDialogView()
        {
            _instance = this;
            InitializeComponent();
            Owner = MainView.GetInstance();
            Topmost = true;
        }

        /// <summary>
        /// 显示视频对话框，目前支持在点击菜单栏的（视音频设置）的按钮弹出窗口
        /// </summary>
        public void ShowVideoDialog()
        {
            // The window is made visible first, then moved so that it sits 292 units above the
            // main window's bottom edge.
            Visibility = Visibility.Visible;
            var scaleValue = MainView.GetInstance().ScaleValue;
            var mv = MainView.GetInstance();
            var mainHeight = MainView.GetInstance().ActualHeight;
            if(mv.WindowState == WindowState.Normal)
            {
                // In the normal state, for example Top 100 and ActualHeight 800 give Top = 100 +
                // 800 - 292 = 608.
                Top = mv.Top + mv.ActualHeight - 292;
            }
            else if(mv.WindowState == WindowState.Maximized)
            {
                // When maximized, the main window's top is taken as 0. In any other state, such as
                // minimized, Top is left unchanged.
                Top = 0 + mv.ActualHeight - 292;
            }
            
            // Left is the scaled width of ResizeWidth1 minus 8; for example, 300 * 1.25 - 8 = 367.
            Left = MainView.GetInstance().ResizeWidth1.ActualWidth * scaleValue - 8;
        }

        /// <summary>
        /// 关闭视频窗口
        /// </summary>
        public void CloseVideoDialog()
        {
            // The view model's network quality is set to 1 before the window closes.
            UserVideoDialogViewModel.GetInstance().UpdateNetworkQuality(1);
            Close();
        }

        /// <summary>
        /// 拖动网格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
