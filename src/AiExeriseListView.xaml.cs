/*
 * Keeps one shared exercise list view whose constructor hands its ScrollToIndex to
 * AiExerciseManager, so the manager can ask the view to bring an item into sight. The scroll
 * itself runs later on the dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using CaltaTo.BLL;
using CaltaTo.Model;

namespace CaltaTo.Pages
{
    /// <summary>
    /// AiExeriseListView.xaml 的交互逻辑
    /// </summary>
    public partial class AiExeriseListView : UserControl
    {
        private static AiExeriseListView _instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Returns the shared view and creates one when none is stored. Any construction, here or
        /// elsewhere, replaces both the stored instance and the manager's callback.
        /// </summary>
        public static AiExeriseListView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new AiExeriseListView();
                }
            }
            return _instance;
        }

        #region Init
        public AiExeriseListView()
        {
            _instance = this;
            InitializeComponent();
            AiExerciseManager.ScrollToIndex = ScrollToIndex;
        }

        public void ScrollToIndex(int index)
        {
            DispatcherManager.BeginInvoke(() =>
            {
                var verticalOffset = PageScroll.VerticalOffset;
                var origion = new Point(0, verticalOffset);
                var itemContainer = PageControl.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
                var transform = itemContainer.TransformToVisual(PageScroll);
                var position = transform.Transform(origion);
                // position.Y is the item's top in content terms, so distance is its top inside the
                // viewport. Example: ActualHeight 600, offset 1000, item at 550 gives 1550; 550 is
                // past 500, so the view scrolls to 1130 and the item sits at 420. Items under 40
                // snap to the top, and the rest stay put.
                var distance = position.Y - verticalOffset;
                if (distance < 40)
                {
                    PageScroll.ScrollToVerticalOffset(position.Y);
                }
                else if (distance > PageScroll.ActualHeight - 100)
                {
                    PageScroll.ScrollToVerticalOffset(position.Y - PageScroll.ActualHeight + 180);
                }
            }, DispatcherPriority.Normal);
        }

        #endregion
    }
}
