/*
 * Shows the standard courseware list and scrolls it on request: the constructor hands
 * ScrollToIndex to StandardCoursewareManager, which then calls it with an item index, and the
 * scroll is queued on the dispatcher to bring that item into view.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// StandardCoursewareListView.xaml 的交互逻辑
    /// </summary>
    public partial class StandardCoursewareListView : UserControl
    {
        private static StandardCoursewareListView _instance = null;
        private static object _Lock = new object();

        public static StandardCoursewareListView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new StandardCoursewareListView();
                }
            }
            return _instance;
        }
        public StandardCoursewareListView()
        {
            _instance = this;
            InitializeComponent();
            // Each construction replaces the manager's callback, so scrolling follows the most
            // recently built instance.
            StandardCoursewareManager.ScrollToIndex = ScrollToIndex;
        }

        /// <summary>
        /// Items whose top lies between 40 and ActualHeight-100 from the viewport top are left
        /// alone; above that the item is scrolled to the top, below it to ActualHeight-180 from the
        /// top, e.g. height 600, offset 200 and an item at 550 in view gives pointInScroll.Y 750
        /// and a new offset of 750-600+180=330.
        /// </summary>
        public void ScrollToIndex(int index)
        {
            DispatcherManager.BeginInvoke(() =>
            {
                double offset = PageScroll.VerticalOffset;
                Point scrollTopPoint = new Point(0, offset);
                //将ListBox内容的滚动坐标转换为相对ListBox的坐标
                Point pointInScroll = ((Visual)PageControl.ItemContainerGenerator.ContainerFromIndex(index)).TransformToVisual(PageScroll).Transform(scrollTopPoint);
                //获得要移动的坐标
                double toVerticalOffset = pointInScroll.Y - offset;
                // 判断距离（头部需要留白40，底部需要留白100）
                if (toVerticalOffset < 40)
                {
                    // 上滚
                    PageScroll.ScrollToVerticalOffset(pointInScroll.Y);
                }
                else if (toVerticalOffset > PageScroll.ActualHeight - 100)
                {
                    // 下滚
                    PageScroll.ScrollToVerticalOffset(pointInScroll.Y - PageScroll.ActualHeight + 180);
                }
            }, DispatcherPriority.Normal);
        }
    }
}
