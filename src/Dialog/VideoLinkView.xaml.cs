/*
 * Keeps one shared VideoLinkView window, which GetInstance creates on first use and returns on
 * every later call.
 */
using CaltaTo.Utils;

using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages.Dialog
{
    /// <summary>
    /// VideoLinkView.xaml 的交互逻辑
    /// </summary>
    public partial class VideoLinkView : Window
    {
        private static VideoLinkView _instance = null;
        private static readonly object _Lock = new object();
        public static VideoLinkView GetInstance()
        {
            //双重锁定，解决线程安全问题
            if (_instance == null)
            {
                lock (_Lock)
                {
                    // Rechecked under the lock so that two threads that both passed the outer
                    // check don't each create a window.
                    if (_instance == null)
                    {
                        _instance = new VideoLinkView();
                    }
                }
            }
            return _instance;
        }
        public VideoLinkView()
        {
            // Any direct construction also replaces the shared instance.
            _instance = this;
            InitializeComponent();
        }
    }
}
