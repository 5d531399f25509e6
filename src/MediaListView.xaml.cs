/*
 * A media file list control that keeps its latest constructed instance for GetInstance and reacts
 * to clicks on list items. Left and right clicks mark entries active through the
 * MediaListViewModel in DataContext, and the rule depends on whether PocketPlayerManager reports
 * playback. A double click asks the view model to play media. ScrollToEnd finds the list's inner
 * ScrollViewer through the visual tree and caches it in the decorator and scrollViewer properties.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CaltaTo.Pages
{
    /// <summary>
    /// MediaListView.xaml 的交互逻辑
    /// </summary>
    public partial class MediaListView : UserControl
    {


        private static MediaListView _instance = null;
        private static object _Lock = new object();
        public Decorator decorator { get; set; }
        public ScrollViewer scrollViewer { get; set; }

        public static MediaListView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MediaListView();
                }
            }

            return _instance;
        }

        public MediaListView()
        {
            // Set before InitializeComponent, so the shared instance already points here while the
            // XAML content is built.
            _instance = this;
            InitializeComponent();
        }



        private void MediaList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        private void MediaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// 媒体文件右键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closing before opening forces the context menu to reopen, even if it was already
            // open.
            RightMenu.IsOpen = false;
            RightMenu.IsOpen = true;
            var vm = DataContext as MediaListViewModel;

            // When nothing is playing, the list's Active method handles the selected item. During
            // playback, both the selected file and the playing file stay active.
            if (PocketPlayerManager.PlayStatus != CaltaTo.Model.MediaPlayerStatus.Playing)
            {
                vm.MediaList.Active(vm.MediaSelectItem);
            }
            else
            {
                foreach (var file in vm.MediaList)
                {
                    // Files are matched by Path. For example, selecting B while A plays leaves A
                    // and B active and clears every other entry.
                    if (file.Path == vm.MediaSelectItem.Path)
                    {
                        file.IsActive = true;
                    }
                    else if (file.Path == PocketPlayerManager.File.Path)
                    {
                        file.IsActive = true;
                    }
                    else
                    {
                        file.IsActive = false;
                    }
                }
            }
        }

        private void ListBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (this.DataContext as MediaListViewModel).PlayMedia();
        }

        public void ScrollToEnd()
        {
            if (decorator == null)
            {
                // The ListBox's first visual child is taken as a Decorator, and its Child as the
                // ScrollViewer. This needs the list's template to be applied, because GetChild has
                // no child to return before that.
                decorator = (Decorator)System.Windows.Media.VisualTreeHelper.GetChild(MediaList, 0);
            }
            if (scrollViewer == null)
            {
                scrollViewer = (ScrollViewer)decorator.Child;
            }
            scrollViewer.ScrollToEnd();
        }

        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as MediaListViewModel;

            if (PocketPlayerManager.PlayStatus != CaltaTo.Model.MediaPlayerStatus.Playing)
            {
                // This uses the same activation rule as the right-click handler but opens no menu.
                vm.MediaList.Active(vm.MediaSelectItem);
            }
            else
            {
                foreach (var file in vm.MediaList)
                {
                    if (file.Path == vm.MediaSelectItem.Path)
                    {
                        file.IsActive = true;
                    }
                    else if (file.Path == PocketPlayerManager.File.Path)
                    {
                        file.IsActive = true;
                    }
                    else
                    {
                        file.IsActive = false;
                    }
                }
            }
        }
    }


}
