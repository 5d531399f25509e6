using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CaltaTo.Model;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CommunicateView
    /// </summary>
    public partial class CommunicateView : UserControl
    {
        /// <summary>
        /// The constructor assigns this field, so it holds the most recently built view, whether it
        /// came from markup or from GetInstance.
        /// </summary>
        public static CommunicateView instance = null;
        private static object _Lock = new object();

        public bool isInLookupNewMsgBtn;
        private Storyboard story;

        public Decorator decorator { get; set; }

        public ScrollViewer scrollViewer { get; set; }

        public bool isMsgScrolling = true;

        /// <summary>
        /// A new view is created only while instance is null; a view already built from markup is
        /// returned as is.
        /// </summary>
        public static CommunicateView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new CommunicateView();
                }
            }
            return instance;
        }

        public CommunicateView()
        {
            // instance is assigned before InitializeComponent, so it is already set while the
            // markup loads.
            instance = this;
            InitializeComponent();
            // The "waiting" storyboard turns refreshImage from 0 to 360 degrees every second,
            // repeating forever.
            story = Resources["waiting"] as Storyboard;
        }

        /// <summary>
        /// Hands this view's callbacks to the view model. Nothing is wired when DataContext is not
        /// a CommunicateViewModel.
        /// </summary>
        private void BindingEvent()
        {
            CommunicateViewModel viewModel = DataContext as CommunicateViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.MessegeSourceUpdated = new Action<bool>(MessegeSourceUpdated);
            viewModel.ShowSmallClassListPop = new Action(ShowSmallClassListPop);
            viewModel.SetChatFocus = new Action<bool>(SetChatFocus);
            viewModel.SetMemberSearchFocus = new Action(SetMemberSearchFocus);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is CommunicateViewModel)
            {
                BindingEvent();
            }
        }

        public void ShowSmallClassListPop()
        {
            // Closing first makes the popup open afresh even when it is already showing.
            SmallClassListPop.IsOpen = false;
            SmallClassListPop.IsOpen = true;
        }

        private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lists inside the tabs bubble their own SelectionChanged up to here: only the
            // tab control's change is a tab switch.
            if (e.OriginalSource != sender) return;
            // Index 1 is the Chat tab; the chat box is visible only there.
            if ((sender as TabControl).SelectedIndex == 1)
            {
                CommunicateViewModel.GetInstance().ChatBoxVisible = true;
            }
            else
            {
                CommunicateViewModel.GetInstance().ChatBoxVisible = false;
            }
            MessegeList.SelectedIndex = MessegeList.Items.Count;
            ChatBox.Focus();
            // Focus is requested again at Background priority, so keyboard focus lands on ChatBox
            // after the tab switch has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Keyboard.Focus(ChatBox);
            }));
        }

        /// <summary>
        /// Re-raises the wheel as a MouseWheel event on MemberList, so wheeling over SearchList
        /// scrolls MemberList.
        /// </summary>
        public void UserListPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            MouseWheelEventArgs wheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            wheelArgs.RoutedEvent = UIElement.MouseWheelEvent;
            wheelArgs.Source = sender;
            MemberList.RaiseEvent(wheelArgs);
        }

        public void MessegeSourceUpdated(bool isToEnd = false)
        {
            // Invoke is synchronous, so callers on any thread wait until the update has run on the
            // list's dispatcher.
            MessegeList.Dispatcher.Invoke(new Action(() =>
            {
                if (CommunicateViewModel.GetInstance().IsExpanMsgList)
                {
                    ChatDialogView.GetInstance().MessegeSourceUpdated(isToEnd);
                }
                // With one item or none, nothing is scrolled and no new message is counted.
                if (MessegeList.Items.Count > 1)
                {
                    try
                    {
                        // Assumes the ListBox template's first child is a Decorator wrapping the
                        // ScrollViewer. Both are cached after the first lookup. A failed cast is
                        // swallowed by the catch, and that update is dropped.
                        if (decorator == null)
                        {
                            decorator = (Decorator)VisualTreeHelper.GetChild(MessegeList, 0);
                        }
                        if (scrollViewer == null)
                        {
                            scrollViewer = (ScrollViewer)decorator.Child;
                        }
                        // Follows the end only when the view is within 1 unit of the bottom and
                        // auto-follow is on, or when forced. For example, offset 499.5 against 500
                        // counts as at the end. Otherwise the message is counted as unread.
                        if ((Math.Abs(scrollViewer.VerticalOffset - scrollViewer.ScrollableHeight) <= 1d && isMsgScrolling) || isToEnd)
                        {
                            scrollViewer.ScrollToEnd();
                            CommunicateViewModel.GetInstance().newMsgCount = 0;
                        }
                        else
                        {
                            CommunicateViewModel.GetInstance().newMsgCount += 1;
                        }
                    }
                    catch
                    {
                    }
                }
            }));
        }

        public void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ListBoxItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // memberSelectItem keeps its earlier value when the clicked item is not a Member, such
            // as a chat message.
            CommunicateViewModel.GetInstance().rightMenu.Clear();
            Member member = (sender as ListBoxItem).DataContext as Member;
            if (member != null)
            {
                CommunicateViewModel.GetInstance().memberSelectItem = member;
            }
            // The Tag records which tab opened the menu: "0" for members and "1" for chat. The
            // separator shows only for chat.
            if (CommunicateArea.SelectedIndex == 0)
            {
                RightMenu.Tag = new List<string> { "0", "ListItem" };
                MsgRightMenuSeprator.Visibility = Visibility.Collapsed;
            }
            else
            {
                RightMenu.Tag = new List<string> { "1", "ListItem" };
                MsgRightMenuSeprator.Visibility = Visibility.Visible;
            }
            // Members only: no menu for the teacher or assistants, nor for other roles.
            if (member != null)
            {
                MemberRoles role = (((ListBoxItem)sender).DataContext as Member).Role;
                if (role == MemberRoles.Teacher || role == MemberRoles.Assistant)
                {
                    RightMenu.IsOpen = false;
                    return;
                }
                if (role != MemberRoles.Student)
                {
                    return;
                }
            }
            // Closing first makes the menu reopen at the current mouse point.
            RightMenu.IsOpen = false;
            RightMenu.IsOpen = true;
        }

        /// <summary>
        /// Returns the items panel's offset and viewport height, truncated to int. Both are 0 when
        /// the first item has no generated container.
        /// </summary>
        public void GetVisibleMsgCount(out int firstNum, out int visibleCount)
        {
            ListBoxItem firstItem = MessegeList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
            if (firstItem != null)
            {
                VirtualizingStackPanel panel = VisualTreeHelper.GetParent(firstItem) as VirtualizingStackPanel;
                firstNum = (int)panel.VerticalOffset;
                visibleCount = (int)panel.ViewportHeight;
                return;
            }
            firstNum = 0;
            visibleCount = 0;
        }

        private void btnNewMsg_Click(object sender, RoutedEventArgs e)
        {
            // Forces a jump to the end, which also resets the unread count.
            isMsgScrolling = true;
            MessegeSourceUpdated(true);
        }

        public void SetChatFocus(bool isFocus)
        {
            if (isFocus)
            {
                ChatBox.Focus();
                ChatBox.ScrollToEnd();
                ChatBox.SelectionStart = ChatBox.Text.Length;
                return;
            }
            ChatBox.Focus();
        }

        public void SetMemberSearchFocus()
        {
            txtMemberSearch.Focus();
        }

        private void RightMenu_Closed(object sender, EventArgs e)
        {
            isMsgScrolling = true;
        }

        private void MessegeList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling to the bottom by hand reads the unread messages, as following the end does.
            if (e.ExtentHeight - e.ViewportHeight - e.VerticalOffset <= 1d)
            {
                CommunicateViewModel.GetInstance().newMsgCount = 0;
            }
        }

        private void MessegeList_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            MessegeSourceUpdated(false);
        }

        public void ScrollMemberList(bool isTop)
        {
            // Same Decorator and ScrollViewer template assumption, but a cast failure here is not
            // caught.
            ScrollViewer memberScrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(MemberList, 0)).Child;
            if (isTop)
            {
                memberScrollViewer.ScrollToTop();
                return;
            }
            memberScrollViewer.ScrollToEnd();
        }

        private void SwitchMemberPage(object sender, MouseButtonEventArgs e)
        {
            Member member = (sender as ListBoxItem).DataContext as Member;
            Decorator border = (Decorator)VisualTreeHelper.GetChild(MemberList, 0);
            ScrollViewer memberScrollViewer = (ScrollViewer)border.Child;
            // After the next page loads, the list goes to the top; after the previous page, it
            // goes to the end. This happens only if the callback passes true. Other item types do
            // nothing.
            switch (member.ListItemType)
            {
                case ListItemType.NextPage:
                    CommunicateViewModel.GetInstance().ShowNextMemberPage(new Action<bool>(isScroll =>
                    {
                        DispatcherManager.BeginInvoke(new Action(() =>
                        {
                            if (isScroll)
                            {
                                memberScrollViewer.ScrollToTop();
                            }
                        }), DispatcherPriority.Normal);
                    }));
                    break;
                case ListItemType.PrevPage:
                    CommunicateViewModel.GetInstance().ShowPrevMemberPage(new Action<bool>(isScroll =>
                    {
                        DispatcherManager.BeginInvoke(new Action(() =>
                        {
                            if (isScroll)
                            {
                                memberScrollViewer.ScrollToEnd();
                            }
                        }), DispatcherPriority.Normal);
                    }));
                    break;
            }
        }

        private void MessegeList_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sorting is paused while the pointer is anywhere over the tab area.
            CommunicateViewModel.GetInstance().IsAllowSorting = false;
        }

        private void MessegeList_MouseLeave(object sender, MouseEventArgs e)
        {
            CommunicateViewModel.GetInstance().IsAllowSorting = true;
        }

        private void ListBox_MessageList_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the pointer is over the messages, new ones are counted instead of scrolled to.
            isMsgScrolling = false;
        }

        private void ListBox_MessageList_MouseLeave(object sender, MouseEventArgs e)
        {
            isMsgScrolling = true;
        }

        private void NesMsgBorder_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void NesMsgBorder_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void MemberList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CommunicateViewModel.GetInstance().MemberRightMenuDisplay)
            {
                CommunicateViewModel.GetInstance().MemberRightMenuDisplay = false;
            }
        }

        public void BeginRefresh()
        {
            // Passing true makes the storyboard controllable, which StopRefresh relies on.
            story.Begin(refreshImage, true);
        }

        public void StopRefresh()
        {
            // The member list's answer arrives on a worker thread; the storyboard is the view's.
            Dispatcher.BeginInvoke(new Action(() => story.Stop(refreshImage)));
        }
    }
}
