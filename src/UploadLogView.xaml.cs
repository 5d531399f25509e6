/*
 * Plain log upload window that only loads its XAML-defined components.
 */
using CaltaTo.Model;
using System.Windows;

namespace CaltaTo.Pages
{
    /// <summary>
    /// UploadLogView.xaml 的交互逻辑
    /// </summary>
    public partial class UploadLogView : Window
    {

        public UploadLogView()
        {
            InitializeComponent();

        }

    }

}
