/*
 * Drives a classroom communication panel with a discussion tab and a member tab. It holds the
 * bindable state for chat input, the message list, member lists grouped by status, member search,
 * small-class mode and counters. Most setters skip unchanged values and then raise change events
 * through both OnPropertyChanged and Stylet's NotifyOfPropertyChange. History and member data are
 * fetched on background threads or in HTTP callbacks, and every change to a bound collection is
 * marshalled back through DispatcherManager. Each message is added both here and to
 * ChatDialogViewModel's list. View actions such as popups and focus go through Action properties
 * that the view must assign before the methods that call them run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ControlModel;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;

using System.Collections.Concurrent;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel : Screen
    {


		#region 属性
		/// <summary>
		/// Callbacks into the view, set through the public properties below; methods here call them
		/// directly, so an unassigned one throws NullReferenceException when it is reached.
		/// </summary>
		Action _ShowSmallClassListPop;
		Action<bool> _MessegeSourceUpdated;
		Action<bool> _SetChatFocus;
		Action _SetMemberSearchFocus;

		public Action ShowSmallClassListPop {
			get {
				return _ShowSmallClassListPop;
			}

			set {
				// Delegate equality compares both target and method, so assigning the same handler
				// again raises no change notification.
				if (Object.Equals(value, _ShowSmallClassListPop))
				{
					return;
				}

				_ShowSmallClassListPop = value;
				OnPropertyChanged("ShowSmallClassListPop");
			}
		}

		public Action<bool> MessegeSourceUpdated {
			get {
				return _MessegeSourceUpdated;
			}

			set {
				if (Object.Equals(this.MessegeSourceUpdated, value))
				{
					return;
				}

				_MessegeSourceUpdated = value;
				OnPropertyChanged("MessegeSourceUpdated");
			}
		}

		public Action<bool> SetChatFocus {
			get {
				return _SetChatFocus;
			}

			set {
				if (Object.Equals(this.SetChatFocus, value))
				{
					return;
				}

				_SetChatFocus = value;
				OnPropertyChanged("SetChatFocus");
			}
		}

		public Action SetMemberSearchFocus {
			get {
				return _SetMemberSearchFocus;
			}

			set {
				if (Object.Equals(_SetMemberSearchFocus, value))
				{
					return;
				}

				_SetMemberSearchFocus = value;
				OnPropertyChanged("SetMemberSearchFocus");
			}
		}
		

		#endregion

		#region 变量
		public Action showConfirmAction;
		/// <summary>
		/// Set by InitMessageList to the id of the first history record it receives.
		/// </summary>
		long lastmsgId;
		/// <summary>
		/// Search generation counter: each keystroke bumps it, and queued results from an older
		/// generation are dropped when they reach the UI thread.
		/// </summary>
		int memberSearchVersion;
		DateTime lastRefreshMemberTime;
		int refreshMemberInterval = 5;
		bool ClickOnRefreshMember = true;

		bool _MemberRightMenuDisplay = true;
		public bool MemberRightMenuDisplay {
			get {
				return _MemberRightMenuDisplay;
			}

			set {
				if (_MemberRightMenuDisplay == value)
				{
					return;
				}

				_MemberRightMenuDisplay = value;
				OnPropertyChanged("MemberRightMenuDisplay");
				NotifyOfPropertyChange(() => MemberRightMenuDisplay);
			}
		}

		/// <summary>
		/// Has no backing field of its own; the value lives in RoomInfo.IsRoomShutup, so anything
		/// that changes RoomInfo directly is seen here on the next read.
		/// </summary>
		public bool IsGroupBanSpeech
        {
			get
            {
				return RoomInfo.IsRoomShutup;
			}
			set
            {
				if (IsGroupBanSpeech == value)
				{
					return;
				}
				RoomInfo.IsRoomShutup = value;
				NotifyOfPropertyChange(() => IsGroupBanSpeech);
				OnPropertyChanged("IsGroupBanSpeech");
				// The chat dialog binds a property of the same name, so it is notified too and its
				// ban state stays in step with this panel.
				ChatDialogViewModel.GetInstance().NotifyOfPropertyChange(nameof(IsGroupBanSpeech));
			}
        }

		#endregion

		#region 构造
		/// <summary>
		/// Lazily creates the shared instance. Because the constructor also assigns instance, an
		/// object built any other way becomes the one returned here.
		/// </summary>
		public static CommunicateViewModel GetInstance()
		{

			if (instance == null)
			{
				lock (_Lock)
				{
					instance = new CommunicateViewModel();
				}
			}

			return instance;
		}


		public CommunicateViewModel()
		{
			// Registers this object as the shared instance before the collections exist, so only
			// rightMenu and msgList are non-null at first; the member lists stay null until they
			// are assigned.
			instance = this;
			rightMenu = new ObservableCollection<MenuItem>();
			msgList = new ObservableCollection<Message>();
		}

		#endregion

		#region 搜索学生
		bool _IsSearchMember;
		//是否是搜索成员状态
		public bool IsSearchMember {
			get {
				return _IsSearchMember;
			}

			set {
				if (_IsSearchMember == value)
				{
					return;
				}

				_IsSearchMember = value;
				OnPropertyChanged("IsSearchMember");
				NotifyOfPropertyChange(()=>IsSearchMember);
			}
		}



		/// <summary>
		/// Stored on MemberListExtend rather than on this object, so the sorting switch is shared
		/// by everything that reads MemberListExtend.IsAllowSorting.
		/// </summary>
		public bool IsAllowSorting {
			get {
				return MemberListExtend.IsAllowSorting;
			}

            set {
				if (IsAllowSorting == value)
				{
					return;
				}

				MemberListExtend.IsAllowSorting = value;
				OnPropertyChanged("IsAllowSorting");
			}
		}

		string _DiscussTabTitle = "讨论";
		public string DiscussTabTitle {
			get {
				return _DiscussTabTitle;
			}

			set {
				if (string.Equals(_DiscussTabTitle, value))
				{
					return;
				}

				_DiscussTabTitle = value;
				OnPropertyChanged("DiscussTabTitle");
			}
		}

		#endregion

		#region 小班
		string _RightMenuClickType;
		public string RightMenuClickType{
			get {
				return _RightMenuClickType;
			}

			set {
				if (string.Equals(_RightMenuClickType, value, StringComparison.Ordinal))
				{
					return;
				}

				_RightMenuClickType = value;
				OnPropertyChanged("RightMenuClickType");
			}
		}


        #region 小班课

        bool _SmallClassMode = false;
        public bool SmallClassMode
        {
            get
            {
                return _SmallClassMode;
            }
            set
            {
                if (_SmallClassMode == value)
                { return; }
                _SmallClassMode = value;
                OnPropertyChanged("SmallClassMode");
            }
        }

        /// <summary>
        /// A plain List raises no collection events, so the view only refreshes when the whole list
        /// is replaced, not when items are added in place.
        /// </summary>
        List<SmallClass> _SmallClassList = new List<SmallClass>();
        public List<SmallClass> SmallClassList
        {
            get
            {
                return _SmallClassList;
            }
            set
            {
                if (object.Equals(SmallClassList, value))
                {
                    return;
                }
                _SmallClassList = value;
                OnPropertyChanged("SmallClassList");
            }
        }


        SmallClass _ActiveSmallClass = null;
        public SmallClass ActiveSmallClass
        {
            get
            {
                return _ActiveSmallClass;
            }
            set
            {
                if (Object.Equals(_ActiveSmallClass, value))
                {
                    return;
                }
                _ActiveSmallClass = value;
                OnPropertyChanged("ActiveSmallClass");
            }
        }
        //是否正在展示讨论区
        bool _IsExpanMsgList = false;
        public bool IsExpanMsgList
        {
            get
            {
                return _IsExpanMsgList;
            }
            set
            {
                if (_IsExpanMsgList == value)
                {
                    return;
                }
                _IsExpanMsgList = value;

                // ChatBoxVisible is computed from this flag, so its notification must be raised
                // here or the input box would keep a stale visibility.
                OnPropertyChanged("ChatBoxVisible");
                OnPropertyChanged("IsExpanMsgList");

            }
        }
        #endregion


        #endregion

        #region 聊天
        //聊天输入值
        string _chatMsg = "";
		public string chatMsg
		{
			get { return _chatMsg; }
			set
			{
				if (string.Equals(_chatMsg, value, StringComparison.Ordinal))
				{
                    return;
				}
				_chatMsg = value;
				// CanSendMsg is derived from chatMsg, so it is re-announced on every text change.
				OnPropertyChanged("CanSendMsg");
				OnPropertyChanged("chatMsg");
				NotifyOfPropertyChange(()=>chatMsg);
				

			}
		}


		/// <summary>
		/// The placeholder text doubles as the empty state: the focus handlers below swap it for ""
		/// and back.
		/// </summary>
		string _memberSearchInputStr ="搜索学生";
		//学生搜索输入
		public string memberSearchInputStr {
			get { return _memberSearchInputStr; }
			set
			{
				if (string.Equals(_memberSearchInputStr, value, StringComparison.Ordinal))
				{
                    return;
				}
				_memberSearchInputStr = value;
				OnPropertyChanged("memberSearchInputStr");
				NotifyOfPropertyChange(()=>memberSearchInputStr);

			}
		}

		#region 聊天群管理
		ObservableCollection<MenuItem> _rightMenu;
		public ObservableCollection<MenuItem> rightMenu {
			get { return _rightMenu; }
			private set
			{
				if (Object.Equals(_rightMenu, value))
				{
                    return;
				}
				_rightMenu = value;
				NotifyOfPropertyChange(() => rightMenu);
				OnPropertyChanged("rightMenu");

			}
		}


		ObservableCollection<Member> _normalStudentList;
		//正常状态下学生
		public ObservableCollection<Member> NormalStudentList {
			get {
				return _normalStudentList;
			}

			set {
				if (object.Equals(NormalStudentList, value))
				{
					return;
				}

				_normalStudentList = value;
				OnPropertyChanged("NormalStudentList");
			}
		}


		ObservableCollection<Member> _SetTopStudentList;
		//上台的学生
		public ObservableCollection<Member> SetTopStudentList {
			get {
				return _SetTopStudentList;
			}

			set {
				if (object.Equals(SetTopStudentList, value))
				{
					return;
				}

				_SetTopStudentList = value;
				OnPropertyChanged("SetTopStudentList");
			}
		}

        //请求上台学生
        ObservableCollection<Member> _RequestConnectStudentList;
        public ObservableCollection<Member> RequestConnectStudentList
        {
            get
            {
                return _RequestConnectStudentList;
            }

            set
            {
                if (object.Equals(RequestConnectStudentList, value))
                {
                    return;
                }

                _RequestConnectStudentList = value;
                OnPropertyChanged("RequestConnectStudentList");
            }
        }

        //连线学生列表
        ObservableCollection<Member> _ConnectingStudentList;
        public ObservableCollection<Member> ConnectingStudentList
        {
            get
            {
                return _ConnectingStudentList;
            }

            set
            {
                if (object.Equals(ConnectingStudentList, value))
                {
                    return;
                }

                _ConnectingStudentList = value;
                OnPropertyChanged("ConnectingStudentList");
            }
        }

		ObservableCollection<Member> _ShutupStudentList;
		//禁言中的学生
		public ObservableCollection<Member> ShutupStudentList {
			get {
				return _ShutupStudentList;
			}

			set {
				if (object.Equals(ShutupStudentList, value))
				{
					return;
				}

				_ShutupStudentList = value;
				OnPropertyChanged("ShutupStudentList");
			}
		}

		ObservableCollection<Member> _searchStudentList = new ObservableCollection<Member>();
		//搜索列表
		public ObservableCollection<Member> SearchStudentList {
			get {
				return _searchStudentList;
			}

			set {
				if (object.Equals(SearchStudentList, value))
				{
					return;
				}

				_searchStudentList = value;
				OnPropertyChanged("SearchStudentList");
			}
		}

		int _TabSelectIndex = 0;
		//TabControl得到选项卡 0 讨论  1成员
		public int TabSelectIndex{
			get {
				return _TabSelectIndex;
			}

			set {
				if (_TabSelectIndex == value)
				{
					return;
				}

				_TabSelectIndex = value;
				// ChatBoxVisible reads TabSelectIndex, so switching tabs must refresh it.
				OnPropertyChanged("ChatBoxVisible");
				OnPropertyChanged("TabSelectIndex");
			}
		}

		bool _chatBoxVisible;
		bool _ChatBoxVisible {
			get {
				return _chatBoxVisible;
			}

			set {
				if (_chatBoxVisible == value)
				{
					return;
				}

				_chatBoxVisible = value;
				OnPropertyChanged("ChatBoxVisible");
				OnPropertyChanged("_ChatBoxVisible");
			}
		}
		//输入框是否显示
		public bool ChatBoxVisible {

			// The input box is forced hidden while the discussion list is expanded or tab 0 is
			// selected; only otherwise does the stored flag decide. For example, with
			// TabSelectIndex 1, IsExpanMsgList false and the flag true, it returns true.
			get {
				if (IsExpanMsgList 
                    || TabSelectIndex == 0)
				{
					return false;
				}
				return _ChatBoxVisible;
			}

			set {
				// The comparison is against the computed value, not the stored flag. On tab 0,
				// setting false is ignored even if the flag is true, while setting true stores it
				// but stays invisible until the tab changes.
				if (ChatBoxVisible == value)
				{
					return;
				}

				_ChatBoxVisible = value;
				NotifyOfPropertyChange(() => ChatBoxVisible);
				OnPropertyChanged("ChatBoxVisible");
			}
		}

		ObservableCollection<Member> _memberSearchList;
		public ObservableCollection<Member> memberSearchList {
			get { return _memberSearchList; }
			set
			{
				if (Object.Equals(_memberSearchList, value))
				{
                    return;
				}
				_memberSearchList = value;
				NotifyOfPropertyChange(()=>memberSearchList);
				OnPropertyChanged("memberSearchList");

			}
		}


		ObservableCollection<Message> _msgList;
		public ObservableCollection<Message> msgList {
			get { return _msgList; }
			set
			{
				if (Object.Equals(_msgList, value))
				{
                    return;
				}
				_msgList = value;
				NotifyOfPropertyChange(()=>msgList);
				OnPropertyChanged("msgList");

			}
		}

		List<Message> _tempMsgList = new List<Message>();
		public List<Message> tempMsgList {
			get {
				return _tempMsgList;
			}

			set {
				if (Object.Equals(_tempMsgList, value))
				{
					return;
				}

				_tempMsgList = value;
				OnPropertyChanged("tempMsgList");
			}
		}

		Member _memberSelectItem;
		public Member memberSelectItem {
			get { return _memberSelectItem; }
			set
			{
				if (Object.Equals(_memberSelectItem, value))
				{
                    return;
				}
				_memberSelectItem = value;
				OnPropertyChanged("memberSelectItem");
				NotifyOfPropertyChange(()=>memberSelectItem);

			}
		}

		Message _msgSelectItem;
		public Message msgSelectItem {
			get { return _msgSelectItem; }
			set
			{
				if (Object.Equals(_msgSelectItem, value))
				{
                    return;
				}
				_msgSelectItem = value;
				OnPropertyChanged("msgSelectItem");
				NotifyOfPropertyChange(()=>msgSelectItem);

			}
		}

		#endregion

		#region 互动 答题器，抢答器

		int _onlineStudentCount;
		int _OnlineStudentCount {
			get {
				return _onlineStudentCount;
			}

			set {
				if (_onlineStudentCount == value)
				{
					return;
				}

				_onlineStudentCount = value;
				OnPropertyChanged("OnlineStudentCount");
				OnPropertyChanged("_OnlineStudentCount");
			}
		}
		public int OnlineStudentCount {
			get { return _OnlineStudentCount; }
			set {
				if (OnlineStudentCount == value)
				{
					return;
				}
				_OnlineStudentCount = value;
				// The count is also copied into the statistics of the current exam, but only when
				// an exam with a non-empty TopicId is open.
				ClassQuestion examination = ExamInfoDialogViewModel.GetInstance().examination;
				if (examination != null && !String.IsNullOrEmpty(examination.TopicId))
				{
					// Category 0 is cast to Examination and 1 to OralQuestion; any other category
					// leaves the statistics unchanged. The cast assumes the runtime type matches
					// the category.
					switch (examination.ExamCategory)
					{
						case 0:
							((Examination)examination).Static.MemberOnline = value;
							break;
						case 1:
							((OralQuestion)examination).Static.MemberOnline = value;
							break;
					}
				}


				NotifyOfPropertyChange(()=>OnlineStudentCount);
				OnPropertyChanged("OnlineStudentCount");

			}
		}



		int _newMessageCount;
		int _newMsgCount {
			get {
				return _newMessageCount;
			}

			set {
				if (_newMessageCount == value)
				{
					return;
				}

				_newMessageCount = value;
				OnPropertyChanged("newMsgCount");
				OnPropertyChanged("_newMsgCount");
			}
		}
		/// <summary>
		/// Public face of the private _newMsgCount, which also raises this name, so a change may be
		/// announced more than once.
		/// </summary>
		public int newMsgCount {
			get { return _newMsgCount; }
			set
			{
				if (newMsgCount == value)
				{
                    return;
				}
				_newMsgCount = value;
				NotifyOfPropertyChange(()=>newMsgCount);
				OnPropertyChanged("newMsgCount");

			}
		}
		#endregion


		#region 聊天群管理功能
		public void ExpandSmallClassList()
		{
			// Needs ShowSmallClassListPop to be assigned first; a null delegate makes Invoke
			// throw.
			ShowSmallClassListPop.Invoke();
		}

        public void SetSeachArea()
        {
            // Toggles search mode and always empties the input, whichever direction the toggle
            // goes.
            IsSearchMember = !IsSearchMember;

            memberSearchInputStr = "";
            if (IsSearchMember == false)
            {
                // Leaving search undoes the filtering done by ShowResultInList by making every
                // normal student visible again; NormalStudentList must be non-null by then.
                foreach (Member member in NormalStudentList)
                {
                    member.Visibility = true;
                }
            }

            // Called unconditionally, so the view must have supplied SetMemberSearchFocus before
            // this runs.
            SetMemberSearchFocus();
        }

        public void MemberSearchInput(object sender, System.Windows.Input.KeyEventArgs e)
        {
            SearchStudentList.Clear();
            // The version and the text are captured before the task starts, so the worker searches
            // for this keystroke's text even if the box changes meanwhile.
            int searchVersion = ++memberSearchVersion;
            string searchText = memberSearchInputStr;
            if (!string.IsNullOrWhiteSpace(memberSearchInputStr))
            {
                IsSearchMember = true;
                // The scan runs off the UI thread, but each match is posted back through
                // DispatcherManager because SearchStudentList is bound.
                Task.Run(() =>
                {
                    foreach (var member in RoomInfo.MemberDictionary)
                    {
                        // string.Contains is an ordinal, case-sensitive match; for example "li"
                        // matches "Eli" but not "Li Na".
                        if (member.Value.Name.Contains(searchText))
                        {
                            DispatcherManager.BeginInvoke((Action)(() =>
                            {
                                // Drops stale hits. Typing "A" then "Ab" makes the versions 1 and
                                // 2, so any pending adds from the "A" scan see memberSearchVersion
                                // == 2 and are discarded.
                                if (searchVersion == memberSearchVersion)
                                    SearchStudentList.Add(member.Value);
                            }));
                        }
                    }
                });
            }
            else
            {
                // Blank or whitespace input leaves search mode, and the list is already empty from
                // the Clear above.
                IsSearchMember = false;
                SearchStudentList.Clear();
            }
        }
        //输入框得到焦点
        public void MemberSearchInputGotFocus(object sender, EventArgs e)
        {
            // Clears the placeholder on focus so typing starts from an empty box; real input that
            // happens to equal the placeholder is cleared too.
            if (memberSearchInputStr == "搜索学生")
            {
                memberSearchInputStr = "";
            }
        }
        //输入框失去焦点
        public void MemberSearchInputLostFocus(object sender, EventArgs e)
        {
            if (memberSearchInputStr == "")
            {
                memberSearchInputStr = "搜索学生";
            }
        }

        //清除输入框和搜索区
        public void ClearMemberSearch()
        {
            memberSearchInputStr = "搜索学生";
            IsSearchMember = false;
            SearchStudentList.Clear();
        }

        //点击列表查找结果在列表中展示
        public void ShowResultInList(string userId)
        {
            // Hides every student whose ID differs and shows the matching one, writing its name
            // into the search box. If no ID matches, all are hidden and the box is unchanged.
            foreach (Member member in NormalStudentList)
            {
                if (member.ID != userId)
                {
                    member.Visibility = false;
                }
                else
                {
                    member.Visibility = true;
                    memberSearchInputStr = member.Name;
                }
            }
        }

        public void SetUserList()
        {
            // The configuration switch chooses the source of the member list: the IM group list,
            // or the HTTP online-user page followed by the hand-up and shut-up list.
            if (ConfigHelper.GetAppConfig("IsUseTICUserInfo").ToBool())
            {
                DispatcherManager.BeginInvoke(new Action(() => IMManager.GetGroupUserList()));
            }
            else
            {
                // Nothing is passed to the failure callback below, so a failed request leaves the
                // member lists as they were.
                HttpRequest.getOnlineUsersPage((memberData) =>
                {
                    OnGetOnlineMemberInfo(memberData);

                    // The shut-up request is made only after the online page has been processed,
                    // so banned users who are online are already in MemberDictionary when they are
                    // looked up.
                    HttpRequest.getHandUpShutUp((handupAndShutupList) =>
                    {
                        if (handupAndShutupList.shutUpUsers != null)
                            foreach (var item in handupAndShutupList.shutUpUsers)
                            {
                                // TryAdd keeps the first name recorded for an id; a repeated id
                                // leaves the existing entry in place.
                                RoomInfo.MemberShupupStatus.TryAdd(item.userId, item.userName);

                                Member member = RoomInfo.MemberDictionary.GetMember(item.userId);

                                // A banned user absent from the online list is still created as a
                                // member. OnlineCount is then decremented and the member marked
                                // offline, so they are listed in the banned tab while shown as
                                // offline.
                                if (member == null)
                                {
                                    KeyValue keyValue = new KeyValue()
                                    {
                                        Key = item.userId,
                                        Value = item.userName,
                                        Data = JsonConverter.Serialize(new { bindUserIds = item.zxUserInfo.bindUserIds, containsTag = item.containsTag, plat = item.plat })
                                    };
                                    member = AddMember(keyValue, true);
                                    RoomInfo.OnlineCount--;
                                    member.IsOnline = false;
                                }

                                // Every banned user, online or not, ends up in the temporary
                                // speech-ban tab.
                                AddMemberToTab(member, MemberStatus.TemporaryBanSpeech);
                            }
                    });
                }, () => //fail
                {
                }
                );
            }
        }

        public void InitMessageList()
        {
            // The HTTP fetch and the formatting run on a worker thread; only AddMessage and the
            // final callback touch the UI thread.
            Task.Run(() =>
            {
                var data = HttpRequest.GetChatMsg(-1, new List<string>());
                // With no data the method returns early and MessegeSourceUpdated is never called.
                if (data == null) return;
                // Only the first record's id is kept; the loop breaks straight away.
                foreach (var item in data)
                {
                    lastmsgId = Convert.ToInt64(item.id);
                    break;
                }
                foreach (var item in data)
                {
                    Message message = new Message();
                    message.UserId = item.account;
                    // For role "1" a prefix comes before the name. MVP is checked first and wins
                    // over any streak. With ExcellentAnswerLevel 5, level 3 gives "(3连) name：",
                    // level 5 or more gives "(超神) name：", and level 0 or 1 gives just "name：".
                    if (item.roleType == "1")
                    {
                        if (item.extension.isMVP == 1)
                        {
                            message.Text += "(MVP) ";
                        }
                        else if (item.extension.level >= 2 && item.extension.level < AppStatus.ExcellentAnswerLevel)
                        {
                            message.Text = "(" + item.extension.level.ToString() + "连) ";
                        }
                        else if (item.extension.level >= AppStatus.ExcellentAnswerLevel)
                        {
                            message.Text += "(超神) ";
                        }
                        message.Text = message.Text + item.accountName + "：";

                    }
                    else if (item.roleType == "3")
                    {
                        // Role "3" gets the fixed label "我：" instead of the sender's name, plus
                        // the 老师 tag; roles other than 1, 2 and 3 get no prefix.
                        message.Text = "我：";
                        message.Tag = "老师";
                    }
                    else if (item.roleType == "2")
                    {
                        // Role "2" is tagged 助教, and its text becomes "[助教]" followed by the name
                        // and a full-width colon.
                        message.Tag = "助教";
                        message.Text = "[助教]";
                        message.Text = message.Text + item.accountName + "：";
                    }

                    message.MsgSeq = item.msgSeq.ToString() ?? "";
                    message.SubText = item.content + " ";

                    message.UserName = item.accountName;

                    if (item.containsTag == 1)
                    {
                        message.IsTagUser = true;
                    }
                    // AddMessage blocks until the UI thread has added the item, so messages appear
                    // in server order and all are in place before the update callback below runs.
                    AddMessage(message);
                }
                DispatcherManager.BeginInvoke((Action)(() =>
                {
                    // Tells the view the message source changed; the view must have assigned this
                    // callback, or the dispatched call throws.
                    MessegeSourceUpdated(true);
                }));
            });
        }
        #endregion

        bool _CanSendMsg=false;
		public bool CanSendMsg
		{
			get {
				// Computed from chatMsg alone: "" or "   " gives false, and any visible character
				// gives true. The setter's field is not read here.
				return !string.IsNullOrWhiteSpace(chatMsg);
			}

			set {
				if (_CanSendMsg == value)
				{
					return;
				}

				_CanSendMsg = value;
				OnPropertyChanged("CanSendMsg");
			}
		}

		#region 聊天

		string _SendingMsg;
		public string SendingMsg {
			get {
				return _SendingMsg;
			}

			set {
				if (String.Equals(_SendingMsg, value, StringComparison.Ordinal))
				{
					return;
				}

				_SendingMsg = value;
				OnPropertyChanged("SendingMsg");
			}
		}

        public void AddMessage(Message message)
        {
			// Each message goes into both this list and the chat dialog's list, so both views show
			// the same history. Both lists are bound, so they change on the UI thread; a caller on
			// another thread (HTTP, IM or timer callback) waits until the message is in.
			DispatcherManager.Invoke(() =>
			{
				msgList.AddMsg(message);
				ChatDialogViewModel.GetInstance().msgList.AddMsg(message);
			});
        }

        //发送消息
        public void SendMsg()
		{
			// "all" for both code and name addresses the message to the whole room rather than to
			// a single small class.
			string smallClassCode = "all";
			string smallClassName = "all";

			CanSendMsg = false;

			if (!string.IsNullOrEmpty(chatMsg))
			{
                // StringHelper builds the wire payload from the nickname, text, room number and
                // sign salt; it is built only when there is input.
                SendingMsg = StringHelper.GetSendMsg(RoomInfo.NickName, chatMsg, 3, RoomInfo.RoomNo, smallClassCode, smallClassName, RoomInfo.SignSalt);
			}
           


			// Clears the input of whichever view is active: the chat dialog's box while the
			// discussion list is expanded, this panel's box otherwise.
			if (IsExpanMsgList)
			{
				ChatDialogViewModel.GetInstance().chatMsg = "";
			}
			else
			{
				chatMsg = "";
			}

			// The result goes to SendGroupTextMsg: echo on success, masked resend, reconnect.
			IMManager.SendGroupTextMsg(SendingMsg, (code, operatertype, content) =>
			{
				SendGroupTextMsg(code, operatertype, smallClassCode, smallClassName);
			});
		}
		#endregion
		//设置换行
		public void SetTextWrap()
		{
			// Adds a line break to the input and hands focus back to the chat box through the view
			// callback.
			chatMsg += "\n";
			SetChatFocus(true);
		}


		#endregion


	}
}
