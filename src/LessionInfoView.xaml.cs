/*
 * A user control whose code-behind only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// LessionInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class LessionInfoView : UserControl
    {
        public LessionInfoView()
        {
            InitializeComponent();
        }
    }
}
