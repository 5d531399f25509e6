using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CoursewareListView
    /// </summary>
    public partial class CoursewareListView : UserControl
    {
        /// <summary>
        /// The constructor fills _instance, so GetInstance returns a view built from markup.
        /// </summary>
        private static CoursewareListView _instance = null;
        private static object _Lock = new object();

        public static CoursewareListView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new CoursewareListView();
                }
            }
            return _instance;
        }

        public CoursewareListView()
        {
            InitializeComponent();
            _instance = this;
        }

        private void CoursewareList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void CoursewareList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Updates the selection before asking for the preview.
        /// </summary>
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CoursewareListViewModel viewModel = DataContext as CoursewareListViewModel;
            viewModel.SetCoursewareSelection();
            viewModel.PreviewCourseware();
        }

        /// <summary>
        /// This and the other item handlers assume DataContext is a CoursewareListViewModel.
        /// </summary>
        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as CoursewareListViewModel).SetCoursewareSelection();
        }

        private void ListBoxItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as CoursewareListViewModel).SetCoursewareSelection();
            // The item is selected first; then the menu is closed and reopened at the current
            // mouse point.
            RightMenu.IsOpen = false;
            RightMenu.IsOpen = true;
        }
    }
}
