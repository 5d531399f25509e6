/*
 * Code-behind for a dialog window; the constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CalloverPopupDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class CalloverPopupDialogView : Window
    {
        public CalloverPopupDialogView()
        {
            InitializeComponent();
        }
    }
}
