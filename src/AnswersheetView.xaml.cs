/*
 * Code-behind for an answer-sheet window. A static accessor hands out one shared instance, and the
 * Loaded handler caches the DataContext as the view model. A popup listing answering users is
 * anchored to whichever button was clicked and can be reopened on demand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CaltaTo.Pages
{
    /// <summary>
    /// AnswersheetView.xaml 的交互逻辑
    /// </summary>
    public partial class AnswersheetView : Window
    {
        public AnswersheetViewModel vm;
        static object _Lock = new object();
        public static AnswersheetView instance = null;
        /// <summary>
        /// A new window is created only while the shared field is null. The constructor also writes
        /// that field, so a window built directly with new becomes the one returned here.
        /// </summary>
        public static AnswersheetView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new AnswersheetView();
                }
            }
            return instance;
        }
        public AnswersheetView()
        {
            instance = this;
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BindingEvent();
        }
        /// <summary>
        /// 获取相应用户列表对应的datacontext
        /// </summary>
        private void BindingEvent()
        {
            // Because of the as cast, vm is null when the DataContext is not an
            // AnswersheetViewModel, and it stays unset until Loaded fires.
            vm = this.DataContext as AnswersheetViewModel;
        }
        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        public void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// 弹出答题用户列表
        /// </summary>
        public void SwitchUserListDisplay()
        {
            // Closing before opening makes the popup reopen and place itself again even when it is
            // already open.
            SelectUserListPop.IsOpen = false;
            SelectUserListPop.IsOpen = true;
        }
        private void ViewListButton_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = (Popup)this.FindName("SelectUserListPop");
            // Only the anchor is set here, so a later SwitchUserListDisplay call shows the popup
            // beside the button that was clicked.
            popup.PlacementTarget = (Button)sender;
        }
    }
}
