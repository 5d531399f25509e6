/*
 * Pop-up view whose only logic forwards a double-click on the expand button to the shared
 * CalloverPopViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CaltaTo.BLL;
using CaltaTo.Model;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CalloverPopView.xaml 的交互逻辑
    /// </summary>
    public partial class CalloverPopView : UserControl
    {

        public CalloverPopView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts on the shared view-model instance instead of going through DataContext.
        /// </summary>
        private void ExpandCallOverInfoButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CalloverPopViewModel.GetInstance().ExpandCallOverInfo();
        }
    }
}
