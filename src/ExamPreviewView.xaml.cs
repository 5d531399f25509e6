/*
 * Code-behind for an exam preview window owned by the main view. It opens centered on the screen,
 * appears in the taskbar and is dragged by its top bar. A static accessor returns the shared
 * instance, which the constructor also sets.
 */
using CaltaTo.Utils.Logger;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ExamPreviewView.xaml 的交互逻辑
    /// </summary>
    public partial class ExamPreviewView : Window
    {
        public static ExamPreviewView instance = null;
        static object _Lock = new object();

        /// <summary>
        /// 获取实例对象
        /// </summary>
        /// <returns></returns>
        public static ExamPreviewView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new ExamPreviewView();
                }
            }
            return instance;
        }

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public ExamPreviewView()
        {
            InitializeComponent();
            instance = this;
            // Setting Topmost and then clearing it brings the window forward once without keeping
            // it above other windows.
            Topmost = true;
            Topmost = false;
            ShowInTaskbar = true;
            Owner = MainView.GetInstance();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Hooking the top bar rather than the whole window limits dragging to that bar.
            // DragMove needs the left button to be down, which this event ensures.
            TopBar.MouseLeftButtonDown += Window_MouseLeftButtonDown;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void RePush_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
