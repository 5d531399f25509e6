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
            // Clearing the flag closes the bubble by name, so a later hint can open it again.
            ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
        }
    }
}
