/*
 * A per-user connection control. The constructor builds a SingleConnectControlViewModel for the
 * given user id, passes it VideoPanel's native handle and records an action for that user through
 * UserActionManager. Hovering over the border shows the close button, and clicking it asks the
 * view model to close the connection.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// SingleConnectControlView.xaml 的交互逻辑
    /// </summary>
    public partial class SingleConnectControlView : UserControl
    {
        public SingleConnectControlView(string userId)
        {
            InitializeComponent();
            var viewModel = new SingleConnectControlViewModel(userId);
            this.DataContext = viewModel;
          
            viewModel.VideoPanelHwnd = VideoPanel.Handle.ToInt32();
            UserActionManager.AddMicLinkStudentCountAction(userId);
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnClose.Visibility = Visibility.Visible;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            // Collapsed rather than Hidden, so the hidden button takes no layout space.
            this.btnClose.Visibility = Visibility.Collapsed;
        }



        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SingleConnectControlViewModel).CloseConnect();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
