/*
 * A user control whose code-behind loads its XAML layout and declares a mouse-enter handler for
 * the control panel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// MediaControlView.xaml 的交互逻辑
    /// </summary>
    public partial class MediaControlView : UserControl
    {
        public MediaControlView()
        {
            InitializeComponent();
        }

        private void MediaContorlPanel_MouseEnter(object sender, MouseEventArgs e)
        {

        }
    }
}
