/*
 * Hardware check window that opens centered on the screen. Its close button closes it, and
 * clicking a text link opens the microphone detection dialog through that view model's
 * WindowManager. GetInstance and the constructor share the static instance field, so there is one
 * window.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System.Windows;
using System.Windows.Input;
using Stylet;

namespace CaltaTo.Pages
{
    /// <summary>
    /// SystemHardWareCheckView.xaml 的交互逻辑
    /// </summary>
    public partial class SystemHardWareCheckView : Window
    {
        /// <summary>
        /// 单例实例
        /// </summary>
        private static SystemHardWareCheckView instance = null;
        /// <summary>
        /// 异步锁
        /// </summary>
        private static readonly object Lock = new object();


        public SystemHardWareCheckView()
        {
            // Any window built with new becomes the instance that GetInstance returns.
            instance = this;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }

        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        public static SystemHardWareCheckView GetInstance()
        {
            if (instance == null)
            {
                lock (Lock)
                {
                    instance = new SystemHardWareCheckView();
                }
            }
            return instance;
        }


        /// <summary>
        /// 隐藏预览窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideWindow(object sender, RoutedEventArgs e)
        {
            // This calls Close, not Hide, so the window is closed and not only hidden.
            Close();
        }

        /// <summary>
        /// 音视频设置    
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var mc = MicDetectiveViewModel.GetInstance(null);
            // ShowDialog is modal, so this handler does not return until the microphone dialog is
            // closed.
            MicDetectiveViewModel.WindowManager.ShowDialog(mc);
        }

    }
}
