/*
 * Code-behind for a small centered dialog owned by the main window. It stays out of the taskbar,
 * can be dragged by its confirm element, and hands activation back to its owner when it closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CallOverView.xaml 的交互逻辑
    /// </summary>
    public partial class CallOverView : Window
    {
        public CallOverView()
        {
            this.InitializeComponent();
            SetWindowPosition();
            this.Owner = MainView.GetInstance();

            /*任务栏图标*/
            this.ShowInTaskbar = false;
            // Setting Topmost on and then off raises the owner to the front once without leaving
            // it pinned above other windows.
            this.Owner.Topmost = true;
            this.Owner.Topmost = false;
            /*获取焦点，防止主窗口顶上来*/
            this.Closed += (s, e) =>
            {
                // The owner is reactivated and raised again after close.
                this.Owner.Activate();
                this.Owner.Topmost = true;
                this.Owner.Topmost = false;
            };
        }
        /// <summary>
        /// 设置窗口位置
        /// </summary>
        public void SetWindowPosition()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            this.Topmost = false;
            SetWindowPosition();
        }
        private void Confirm_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is down, which this preview handler
            // guarantees.
            this.DragMove();
        }
    }
}
