/*
 * Settings window for the roll-call countdown, where each checked option writes a number of
 * seconds into SettingCalloverViewModel's CalloverCountdown. GetInstance and the constructor share
 * the static _instance, so there is one window to reuse. The constructor makes the main window its
 * owner, centers it on screen and keeps it on top. A static IsLoaded flag records that the Loaded
 * event has run at least once in the process.
 */
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System.Windows;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// SettingCalloverView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingCalloverView : Window
    {
        /// <summary>
        /// 页面是否已经被加载过
        /// </summary>
        public static bool IsLoaded { set; get; }


        /// <summary>
        /// 单例实例
        /// </summary>
        private static SettingCalloverView _instance = null;
        /// <summary>
        /// 异步锁
        /// </summary>
        private static readonly object _Lock = new object();

        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        public static SettingCalloverView GetInstance()
        {
            // Creates the window only while _instance is null; after that the stored window is
            // returned.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new SettingCalloverView();  //初始化实例
                }
            }
            return _instance;
        }

        public SettingCalloverView()
        {
            _instance = this;
            InitializeComponent();
            // WPF only accepts as Owner a window that has been shown before, so the main window
            // must already be on screen when this runs.
            Owner = MainView.GetInstance();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Inside this class, IsLoaded means the static flag and not the element's own loaded
            // state, so it stays true for every later window instance.
            if (!IsLoaded)
            {
                IsLoaded = true;
            }
        }

        /// <summary>
        /// 鼠标按下左键放下拖动鼠标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left mouse button anywhere it receives
            // this event.
            this.DragMove();
        }


        public void CloseWindow()
        {
            Close();
        }

        /// <summary>
        /// 点名倒计时按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Time10Seconds_Checked(object sender, RoutedEventArgs e)
        {
            // The countdown values are in seconds: 10, 30, 60, 180 and 300, as the handler names
            // show.
            SettingCalloverViewModel.GetInstance().CalloverCountdown = 10;
        }

        /// <summary>
        /// 点名倒计时按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Time30Seconds_Checked(object sender, RoutedEventArgs e)
        {
            SettingCalloverViewModel.GetInstance().CalloverCountdown = 30;
        }

        /// <summary>
        /// 点名倒计时按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Time1Minutes_Checked(object sender, RoutedEventArgs e)
        {
            SettingCalloverViewModel.GetInstance().CalloverCountdown = 60;
        }

        /// <summary>
        /// 点名倒计时按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Time3Minutes_Checked(object sender, RoutedEventArgs e)
        {
            // Three minutes is stored as 180 seconds.
            SettingCalloverViewModel.GetInstance().CalloverCountdown = 180;
        }

        /// <summary>
        ///  点名倒计时按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Time5Minutes_Checked(object sender, RoutedEventArgs e)
        {
            // Five minutes is stored as 300 seconds.
            SettingCalloverViewModel.GetInstance().CalloverCountdown = 300;
        }
    }
}
