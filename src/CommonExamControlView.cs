/*
 * Exam control view that only loads its XAML, so any behaviour lives in the markup or its
 * bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CommonExamControlView.xaml 的交互逻辑
    /// </summary>
    public partial class CommonExamControlView : UserControl
    {
        #region Init
        public CommonExamControlView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
