/*
 * Code-behind for the chat window: one shared instance, sized by the main view's scale value, with
 * minimize, maximize/restore, drag and close controls. MessegeSourceUpdated decides on the UI
 * thread whether new messages scroll the list to the end or instead show a new-message label and
 * raise a count in ChatDialogViewModel. Mouse enter and leave on the list switch auto-scrolling
 * off and on. When the window unloads, it sets IsExpanMsgList false on CommunicateViewModel and
 * scrolls CommunicateView's own message list to the end.
 */
using CaltaTo.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Matrix = System.Windows.Media.Matrix;
using MessageBox = System.Windows.MessageBox;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ChatDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class ChatDialogView : Window
    {
        private static ChatDialogView _instance = null;
        private static object _Lock = new object();
        public Decorator decorator { get; set; }
        public ScrollViewer scrollViewer { get; set; }
        /// <summary>
        /// The constructor stores itself in _instance, so the latest window built with new is what
        /// this returns.
        /// </summary>
        public static ChatDialogView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ChatDialogView();
                }
            }
            return _instance;
        }
        /// <summary>
        /// True while auto-scrolling is allowed. It turns false while the mouse is over the message
        /// list, and true again on leave or when the new-message button is clicked.
        /// </summary>
        public bool isMsgScrolling = true;
        public ChatDialogView()
        {
            _instance = this;
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            double scaleValue = MainView.GetInstance().ScaleValue;
            // The base size of 299 by 447 is multiplied by the scale value, so 1.25 gives 373.75
            // by 558.75. The same values also become the minimum size.
            this.MinHeight = 447 * scaleValue;
            this.MinWidth = 299 * scaleValue;
            this.Height = 447 * scaleValue;
            this.Width = 299 * scaleValue;
        }
        private void HideWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        public void SetChatFocus(bool isFocus)
        {
            if (isFocus)
            {
                ChatBox.Focus();
                ChatBox.ScrollToEnd();
                // Putting the caret after the last character lets typing continue at the end of
                // the existing text; both branches give the box focus.
                ChatBox.SelectionStart = ChatBox.Text.Length;
            }
            else
            {
                ChatBox.Focus();
            }
        }
        private void MessegeList_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }
        private void ListBoxItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChatDialogViewModel.GetInstance().rightMenu.Clear();
            // After the view model's rightMenu collection is cleared, the menu's Tag carries "1"
            // and "ListItem". Closing and then opening the menu forces it to open again at the new
            // click.
            RightMenu.Tag = new List<string> { "1", "ListItem" };

            RightMenu.IsOpen = false;
            RightMenu.IsOpen = true;
        }
        private void btnNewMsg_Click(object sender, RoutedEventArgs e)
        {
            isMsgScrolling = true;
            MessegeSourceUpdated(true);
        }
        public void MessegeSourceUpdated(bool isToEnd = false)
        {
            // Invoke runs synchronously on the UI thread, so callers on other threads wait until
            // the scroll decision is made.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // A window that is not visible is skipped, so neither the label nor the counter
                // changes.
                if (this.Visibility != System.Windows.Visibility.Visible)
                {
                    return;
                }
                try
                {
                    if (decorator == null)
                    {
                        // The list's first visual child is taken as a Decorator whose Child is the
                        // ScrollViewer, and both are cached after the first call. A different
                        // template makes a cast throw, which the catch below logs.
                        decorator = (Decorator)VisualTreeHelper.GetChild(MessegeList, 0);
                    }
                    if (scrollViewer == null)
                    {
                        scrollViewer = (ScrollViewer)decorator.Child;
                    }
                    // Being within 1 unit of the bottom counts as being at the end: an offset of
                    // 499.4 with a scrollable height of 500 scrolls, but only if isMsgScrolling is
                    // true. isToEnd forces the scroll in every case.
                    if ((Math.Abs(scrollViewer.VerticalOffset - scrollViewer.ScrollableHeight) <= 1 && isMsgScrolling) || isToEnd)
                    {
                        scrollViewer.ScrollToEnd();
                        lblNewMsg.Visibility = System.Windows.Visibility.Collapsed;
                        ChatDialogViewModel.GetInstance().newMsgCount = 0;
                    }
                    else
                    {
                        lblNewMsg.Visibility = System.Windows.Visibility.Visible;
                        // Each update arriving while the user is scrolled up or hovering adds one
                        // to the count, and any scroll to the end resets it to 0.
                        ChatDialogViewModel.GetInstance().newMsgCount++;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("消息滚动异常" + ex.ToString());
                }
            }));
        }
        private void ChatDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Message items get half the list's current width, recomputed on every resize.
            ChatDialogViewModel.GetInstance().MessageItemWidth = (MessegeList.ActualWidth) / 2;
        }
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                // The Tag records the state for the button's look: "Max" after restoring,
                // "Recover" after maximizing.
                btnMax.Tag = "Max";
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                btnMax.Tag = "Recover";
            }
        }
        private void RightMenu_Closed(object sender, EventArgs e)
        {
        }
        public bool IsChatBoxMouseOver { get; set; }
        private void MessegeList_MouseEnter(object sender, MouseEventArgs e)
        {
            IsChatBoxMouseOver = true;
            isMsgScrolling = false;
        }
        private void MessegeList_MouseLeave(object sender, MouseEventArgs e)
        {
            IsChatBoxMouseOver = false;
            isMsgScrolling = true;
        }

        private void ChatDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // On first load the list is forced to the end and the new-message count is cleared.
            MessegeSourceUpdated(true);
        }

        private void ChatDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            CommunicateViewModel.GetInstance().IsExpanMsgList = false;
            CommunicateView.GetInstance().MessegeSourceUpdated(true);
        }
    }
}
