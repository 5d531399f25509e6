/*
 * A control that keeps its latest instance in a public static field and toggles its list panel on
 * click. Pressing the border sets the view model's IsMouseDown flag and switches the panel between
 * hidden and visible. Releasing the pending button clears the flag.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using StyletIoC;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// PendingListView.xaml 的交互逻辑
    /// </summary>
    public partial class PendingListView : UserControl
    {
        static public PendingListView  instance  = null;
        private static object _Lock = new object();
        public static PendingListView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new PendingListView();
                }
            }
            return instance;
        }

        public PendingListView()
        {
            instance = this;
            InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as PendingListViewModel).IsMouseDown = true;
            // Only Hidden counts as closed. A panel that starts out Collapsed is set to Hidden
            // here, not shown.
            if(PendingListPanel.Visibility == Visibility.Hidden)
            {
                PendingListPanel.Visibility = Visibility.Visible;
            }
            else
            {
                PendingListPanel.Visibility = Visibility.Hidden;

            }
        }

        private void BtnPending_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as PendingListViewModel).IsMouseDown = false;
        }
    }
}
