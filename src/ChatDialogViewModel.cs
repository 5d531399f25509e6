/*
 * Backs the chat dialog: it holds the message list, the input text, the right-click menu and the
 * unread count, and raises change notifications for each. The input text is mirrored into
 * CommunicateViewModel, and sending is left to that class. The right-click menu is rebuilt from
 * the Popup's Tag each time it opens, and MenuClick dispatches on the chosen item's Tag to
 * shut-up, reply or clear-screen actions. ClearMsg hides every message and adds a History
 * placeholder; ShowHistoryData removes that placeholder from this list and from
 * CommunicateViewModel's list, then makes their messages visible again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;

namespace CaltaTo.Pages
{
    ///  <summary>
    /// 聊天消息界面ViewModel
    ///  </summary>
    public class ChatDialogViewModel : Screen
    {
        #region 私有成员
        private double _messageItemWidth;

        /// <summary>
        /// Starts empty, so CanSendMsg is false until text is entered.
        /// </summary>
        private string _chatMsg = "";

        private ObservableCollection<Message> _msgList = new ObservableCollection<Message>();

        private ObservableCollection<ControlModel.MenuItem> _rightMenu = new ObservableCollection<ControlModel.MenuItem>();

        /// <summary>
        /// Reset to true when a menu opens and to false when an item is clicked.
        /// </summary>
        private bool _MemberRightMenuDisplay = true;

        /// <summary>
        /// Backing value for the unread count, shared by _newMsgCount and newMsgCount.
        /// </summary>
        private int newMsgCountValue;

        private static ChatDialogViewModel _instance = null;

        private bool _CanSendMsg;

        private Message _msgSelectItem;

        private static readonly object _Lock = new object();

        #endregion

        #region 公开属性

        #region 实例化
        /// <summary>
        /// Returns the shared instance, creating one under _Lock if none exists yet.
        /// </summary>
        public static ChatDialogViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ChatDialogViewModel();
                }
            }

            return _instance;
        }
        #endregion

        #region 构造函数
        public ChatDialogViewModel()
        {
            // Every construction replaces the shared instance, so GetInstance returns the most
            // recently built object.
            _instance = this;
        }
        #endregion

        #region 调整设置SendArea界面大小
        public double ScaleValue
        {
            // Read from MainView each time it is requested; this class raises no change
            // notification for it.
            get { return MainView.GetInstance().ScaleValue; }
        }
        #endregion

        #region 消息列表项宽
        public double MessageItemWidth
        {
            get => _messageItemWidth;
            set
            {
                if (_messageItemWidth == value) return;
                _messageItemWidth = value;
                OnPropertyChanged("MessageItemWidth");
            }
        }
        #endregion

        #region 消息发送区快捷键
        public void SetTextWrap()
        {
            // Goes through the chatMsg setter, so the new line is also mirrored to
            // CommunicateViewModel before focus returns to the input.
            chatMsg += "\n";
            ChatDialogView.GetInstance().SetChatFocus(true);
        }
        #endregion

        #region 未读消息条数
        /// <summary>
        /// Raises the change for both the private and the public name, so bindings on either one
        /// refresh.
        /// </summary>
        private int _newMsgCount
        {
            get { return newMsgCountValue; }
            set
            {
                if (newMsgCountValue == value) return;
                newMsgCountValue = value;
                OnPropertyChanged("newMsgCount");
                OnPropertyChanged("_newMsgCount");
            }
        }

        public int newMsgCount
        {
            get { return _newMsgCount; }
            set
            {
                // Compares through the getter; an equal value returns before any notification is
                // raised.
                if (newMsgCount == value) return;
                _newMsgCount = value;
                NotifyOfPropertyChange(() => newMsgCount);
                OnPropertyChanged("newMsgCount");
            }
        }
        #endregion

        #region 聊天消息
        public string chatMsg
        {
            get
            {
                return _chatMsg;
            }
            set
            {
                // Identical text returns early, so neither notifications nor the write to
                // CommunicateViewModel happen again.
                if (string.Equals(_chatMsg, value, StringComparison.Ordinal)) return;
                _chatMsg = value;
                // CanSendMsg is computed from chatMsg, so it is re-announced whenever the text
                // changes.
                OnPropertyChanged("CanSendMsg");
                OnPropertyChanged("chatMsg");
                // Keeps CommunicateViewModel's input equal to this one, since SendMsg delegates to
                // that class.
                CommunicateViewModel.GetInstance().chatMsg = value;
                NotifyOfPropertyChange(() => chatMsg);
            }
        }

        public bool CanSendMsg
        {
            get
            {
                // Empty or whitespace-only input cannot be sent; the stored _CanSendMsg does not
                // affect the result.
                return string.IsNullOrWhiteSpace(chatMsg) ? false : true;
            }
            set
            {
                if (_CanSendMsg == value) return;
                _CanSendMsg = value;
                OnPropertyChanged("CanSendMsg");
            }
        }

        public Message msgSelectItem
        {
            get { return _msgSelectItem; }
            set
            {
                if (Equals(_msgSelectItem, value)) return;
                _msgSelectItem = value;
                OnPropertyChanged("msgSelectItem");
                NotifyOfPropertyChange(() => msgSelectItem);
            }
        }
        #endregion

        #region 消息列表
        public ObservableCollection<Message> msgList
        {
            get
            {
                return _msgList;
            }
            set
            {
                // Reference comparison: assigning the same collection instance raises nothing.
                if (Equals(msgList, value)) return;
                _msgList = value;
                NotifyOfPropertyChange(() => msgList);
                OnPropertyChanged("msgList");
            }
        }
        #endregion

        #region 发送消息
        public void SendMsg()
        {
            CommunicateViewModel.GetInstance().SendMsg();
        }
        #endregion

        #region 右键菜单项
        public ObservableCollection<ControlModel.MenuItem> rightMenu
        {
            get { return _rightMenu; }
            private set
            {
                if (Equals(rightMenu, value)) return;
                _rightMenu = value;
                NotifyOfPropertyChange(() => rightMenu);
                OnPropertyChanged("rightMenu");
            }
        }
        /// <summary>
        /// 右键菜单展示标识
        /// </summary>
        public bool MemberRightMenuDisplay
        {
            get { return _MemberRightMenuDisplay; }
            set
            {
                if (_MemberRightMenuDisplay == value) return;
                _MemberRightMenuDisplay = value;
                OnPropertyChanged("MemberRightMenuDisplay");
                NotifyOfPropertyChange(() => MemberRightMenuDisplay);
            }
        }

        /// <summary>
        /// 全体禁言
        /// </summary>
        public bool IsGroupBanSpeech
        {
            // The state is the room's (CommunicateViewModel.IsGroupBanSpeech raises the change here).
            get => RoomInfo.IsRoomShutup;
        }

        /// <summary>
        /// 右键菜单运行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            // Rebuilt on every opening, so each early return below leaves the menu with only what
            // was added before it.
            rightMenu = new ObservableCollection<ControlModel.MenuItem>();
            if (sender.GetType().Name != "Popup") return;
            // The Tag is read as a list whose first entry "1" marks a message or nickname and
            // whose second entry names the area, here "ListItem".
            var item = (List<string>)((Popup)sender).Tag;
            switch (item[0])
            {
                case "1"://右键选择的是消息内容或者昵称时
                    ChatDialogView.GetInstance().isMsgScrolling = false;
                    MemberRightMenuDisplay = true;
                    switch (item[1])
                    {
                        case "ListItem"://聊天消息列表上下文菜单
                            // System messages get no menu at all.
                            if (msgSelectItem.MsgType == MsgType.System) return;
                            rightMenu.Add(new ControlModel.MenuItem() { Header = "回复", Tag = nameof(MsgHandlerType.ReplyMsg) });
                            //群成员
                            var member = RoomInfo.MemberDictionary.GetMember(msgSelectItem.UserId);
                            // Senders missing from RoomInfo.MemberDictionary, or with role
                            // MemberRoles.普通成员, get only the Reply item.
                            if (member == null || member.Role == MemberRoles.普通成员) return;
                            //禁言权限
                            if (PermissionExtend.HasPermission(Const.PermissionList, PermissionType.PrivateChatMessag))
                            {
                                // Only one of the two shut-up items is offered, chosen by the
                                // member's current IsShutup state.
                                if (member.IsShutup)
                                {
                                    rightMenu.Add(new ControlModel.MenuItem() { Header = "解除禁言", Tag = nameof(MsgHandlerType.MsgCancelShutup) });
                                }
                                else
                                {
                                    rightMenu.Add(new ControlModel.MenuItem() { Header = "禁言", Tag = nameof(MsgHandlerType.MsgShutup) });
                                }
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// 右键菜单点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MemberRightMenuDisplay = false;
                var menu = e.OriginalSource as Button;
                Member member = new Member();
                // The Tag strings are the nameof values assigned in ContextMenuOpening;
                // GroupShutup and ClearMsg are matched here too but are not added by that method.
                switch (menu.Tag.ToString())
                {
                    case nameof(MsgHandlerType.MsgShutup)://个人禁言
                        // Sends the shut-up IM message and the student notice, then updates the
                        // member locally through CommunicateViewModel.
                        IMManager.SendShutupImMsg(msgSelectItem.UserId, true);
                        IMManager.SendingShutupStudentInfo(msgSelectItem.UserId, msgSelectItem.UserName, true);
                        CommunicateViewModel.GetInstance().MemberShutup(msgSelectItem.UserId, msgSelectItem.UserName);
                        break;
                    case nameof(MsgHandlerType.MsgCancelShutup)://解除禁言
                        IMManager.SendShutupImMsg(msgSelectItem.UserId, false);
                        IMManager.SendingShutupStudentInfo(msgSelectItem.UserId, msgSelectItem.UserName, false);
                        CommunicateViewModel.GetInstance().MemberShutup(msgSelectItem.UserId, msgSelectItem.UserName);
                        break;
                    case nameof(MsgHandlerType.GroupShutup)://全体禁言
                        CommunicateViewModel.GetInstance().GroupShutup();
                        break;
                    case nameof(MsgHandlerType.ReplyMsg)://点击回复
                        if (msgSelectItem == null) break;
                        // Prefills the input with a quoted copy of the selected message. For
                        // example, Text "hi" and empty SubText give a double quote, then hi, a
                        // line break and ">> ".
                        chatMsg = $"\"{msgSelectItem.Text}{msgSelectItem.SubText}\n>> ";
                        ChatDialogView.GetInstance().SetChatFocus(true);
                        break;
                    case nameof(MsgHandlerType.ClearMsg)://点击清屏
                        ClearMsg();
                        break;
                }
            }
            catch (Exception er)
            {
                // Any exception is shown in an alert dialog queued on the dispatcher instead of
                // propagating.
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    MainViewModel.GetInstance().windowManager.ShowDialog(new MessageViewModel(new MessageBoxInfo
                    { MessageType = MessageType.Alert, ShowText = $"执行操作发生错误:{er.Message.ToString()}", OkText = "关闭" }));
                }));
            }
            // Runs after both the switch and the catch, so the menu popup closes whatever
            // happened.
            ChatDialogView.GetInstance().RightMenu.IsOpen = false;
        }
        /// <summary>
        /// 清屏
        /// </summary>
        public void ClearMsg()
        {
            LogHelper.Info("IM消息：清屏");
            //发送清屏IM消息
            IMManager.SendingClearMsg();
            //找到历史信息按钮，保留历史消息记录
            msgList.Remove(msgList.Where(w => w.MsgType == MsgType.History).FirstOrDefault());
            // Hides the messages in a background task, then adds a new History placeholder through
            // CommunicateViewModel.AddMessage on the dispatcher.
            Task.Run(() =>
            {
                //隐藏聊天区消息
                foreach (var m in msgList)
                {
                    m.Visibility = false;
                }
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    var com = CommunicateViewModel.GetInstance();
                    Message newMsg = new Message();
                    // The History type marks this entry as the placeholder that ShowHistoryData
                    // removes again.
                    newMsg.Tag = "History";
                    newMsg.MsgType = MsgType.History;
                    newMsg.UserId = RoomInfo.UserId;
                    com.AddMessage(newMsg);
                }), System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        public void ShowHistoryData()
        {
            var mainMessageList = CommunicateViewModel.GetInstance().msgList;
            //找到历史信息按钮，保留历史消息记录
            msgList.Remove(msgList.Where(w => w.MsgType == MsgType.History).FirstOrDefault());
            // The placeholder is removed from both lists, since ClearMsg added it through
            // CommunicateViewModel.
            mainMessageList.Remove(mainMessageList.Where(w => w.MsgType == MsgType.History).FirstOrDefault());

            Task.Run(() =>
            {
                //显示聊天区消息
                foreach (var m in msgList)
                {
                    m.Visibility = true;
                }

                foreach (var b in mainMessageList)
                {
                    b.Visibility = true;
                }

                // After visibility is restored, both this view and CommunicateViewModel are told
                // their message source changed.
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    ChatDialogView.GetInstance().MessegeSourceUpdated(true);
                    CommunicateViewModel.GetInstance().MessegeSourceUpdated(true);
                }), System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        #endregion

        #endregion
    }
}
