/*
 * A user control that shows an exam popup and keeps its most recently constructed instance for
 * GetInstance. Other code can open or close the popup through SetPopup, and the exam button
 * reopens it.
 */
using CaltaTo.BLL;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ExamView.xaml 的交互逻辑
    /// </summary>
    public partial class ExamView : UserControl
    {
        private static ExamView _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// 获取ExamView单例
        /// </summary>
        /// <returns></returns>
        public static ExamView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExamView();
                }
            }

            return _instance;
        }

        public ExamView()
        {
            InitializeComponent();
            // Each construction overwrites the shared instance, so GetInstance returns the latest
            // view, whether it came from XAML or from GetInstance.
            _instance = this;
        }


        public void SetPopup(bool isDesplay)
        {
            this.popExam.IsOpen = isDesplay;
        }

        private void Btn_Exam_Click(object sender, RoutedEventArgs e)
        {
            // Closing first forces the popup to close and open again, so a click shows it afresh
            // even when it is already open.
            this.popExam.IsOpen = false;
            this.popExam.IsOpen = true;
        }


        private void ExamList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void ExamList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        public void SetExamListHeight(double height)
        {
        }
    }
}
