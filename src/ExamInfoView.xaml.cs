/*
 * A user control for exam information that keeps a reference to its most recently constructed
 * instance and hands it out through GetInstance. When the control loads, it calls BindEvent, which
 * reads the DataContext as an ExamInfoViewModel.
 */
using CaltaTo.Model;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ExamInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ExamInfoView : UserControl
    {
        private static ExamInfoView _instance = null;
        private static object _Lock = new object();

        public ExamInfoView()
        {
            InitializeComponent();
            // Each construction overwrites the shared instance, so views created from XAML become
            // what GetInstance returns, and a later view replaces an earlier one.
            _instance = this;

        }

        /// <summary>
        /// 获取ExamInfoView单例
        /// </summary>
        /// <returns></returns>
        public static ExamInfoView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExamInfoView();
                }
            }

            return _instance;
        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindEvent();
        }

        private void BindEvent()
        {
            ExamInfoViewModel viewModel = this.DataContext as ExamInfoViewModel;

        }


        private void ViewListButton_Click(object sender, RoutedEventArgs e)
        {
        }


    }
}
