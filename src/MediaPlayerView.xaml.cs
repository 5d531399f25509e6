/*
 * A media player control that keeps its latest constructed instance for GetInstance. It handles
 * drag-and-drop on its grid by writing a line to the console when a drag enters and when something
 * is dropped.
 */
using CaltaTo.BLL;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// MediaPlayerView.xaml 的交互逻辑
    /// </summary>
    public partial class MediaPlayerView : UserControl
    {
        private static MediaPlayerView _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// 获取MediaPlayerView单例
        /// </summary>
        /// <returns></returns>
        public static MediaPlayerView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MediaPlayerView();
                }
            }

            return _instance;
        }

        public MediaPlayerView()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so this view replaces any earlier shared
            // instance, including views created from XAML.
            _instance = this;
        }

        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            Console.WriteLine("enter");
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            Console.WriteLine("hello");
        }
    }
}
