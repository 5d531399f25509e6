using System.Windows;
using System.Windows.Controls;

using CaltaTo.Model;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ClassStatusHintView.xaml 的交互逻辑
    /// </summary>
    public partial class ClassStatusHintView : UserControl
    {
        #region Init
        public ClassStatusHintView()
        {
            InitializeComponent();
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes by name: editing this literal changes which bubble the button closes.
            BubbleViewModel.CloseBubble("课程提醒");
        }
    }
}
