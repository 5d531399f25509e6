/*
 * Handles the room's IM events for the chat and member list. A group text message has its
 * signature checked, is HTML-decoded and deserialized, and becomes a Message that is added on the
 * UI dispatcher. Join, quit and online-status events update RoomInfo.MemberDictionary through
 * MemberOperation, along with the bound NormalStudentList and OnlineStudentCount. The
 * IsUseTICUserInfo setting decides which member path is active. Member-list results build the list
 * with the teacher and assistants ahead of students. Ban events add hint messages and move members
 * between tabs, and clearing the chat hides ordinary messages behind a single History marker.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    //聊天列表，人员列表
    public partial class CommunicateViewModel : Screen
    {
        #region TIM IM事件处理实现
        //群组聊天
        public void OnTICRecvGroupTextMessage(string fromUserId, string msg, string msgSeq, string msgUniqueId)
        {
            // While the main view model's IsInit flag is true, incoming group messages are dropped
            // rather than queued.
            var vm = MainViewModel.GetInstance(null).IsInit;
            if (vm)
                return;
            #region 验签
            // The signature is checked against the raw message text before it is HTML-decoded,
            // using the room number followed by the sign salt as the key. Any message that fails
            // the check is discarded.
            var key = RoomInfo.RoomNo + RoomInfo.SignSalt;
            var checkMessageSign = MessageChecker.CheckMessageSign(msg, key);
            if (!checkMessageSign)
                return;
            #endregion
            var recvMsgInfo = JsonConverter.Deserialize<RecvGroupTextMessage>(HttpUtility.HtmlDecode(msg));
            if (recvMsgInfo == null)
                return;

            var identifier = fromUserId;
            // Only messages of type 1 are blocked by the group-wide ban. Other types still get
            // through while IsGroupBanSpeech is on.
            if (recvMsgInfo.type == 1)
            {
                if (IsGroupBanSpeech)
                    return;
            }

            Message msgInfo = new Message();
            var levelString = "";
            // isMVP takes precedence over level. With a threshold of 5, level 3 gives "(3连)",
            // level 7 gives "(超神)", and level 0 or 1 gives no prefix. With no ext object there is
            // no prefix at all.
            if (recvMsgInfo.ext != null)
            {
                var isMvp = recvMsgInfo.ext.isMVP;
                var level = recvMsgInfo.ext.level;
                if (isMvp == 1)
                {
                    levelString = "(MVP)";
                }
                else if (level >= 2 && level < AppStatus.ExcellentAnswerLevel)
                {
                    levelString = "(" + level.ToString() + "连)";
                }
                else if (level >= AppStatus.ExcellentAnswerLevel)
                {
                    levelString = "(超神)";
                }
            }
            // For example, with prefix "(3连)" and nickname "nick", Text becomes "(3连)nick：".
            msgInfo.Text = levelString + recvMsgInfo.nickName + "：";
            // Tag holds a teacher or assistant label, or falls back to the sender's raw user id
            // for everyone else.
            if (identifier == RoomInfo.TeacherId)
            {
                msgInfo.Tag = "老师";
            }
            else if (Const.AssistantList.Where(w => w.Key == identifier).Count() > 0)
            {
                msgInfo.Tag = "助教";
            }
            else
            {
                msgInfo.Tag = identifier;
            }
            msgInfo.UserId = identifier;
            msgInfo.SubText = recvMsgInfo.msg + " ";
            msgInfo.IsSync = false;
            msgInfo.ClassCode = "all";
            msgInfo.ClassName = "";
            // A null sequence or unique id is stored as an empty string, so later code never sees
            // null here.
            msgInfo.MsgSeq = msgSeq ?? "";
            msgInfo.MsgUniqueId = msgUniqueId ?? "";
            // UserName and IsTagUser are set only for senders already in the member dictionary.
            // Unknown senders keep the Message defaults.
            if (RoomInfo.MemberDictionary.ContainsKey(msgInfo.UserId))
            {
                var member = RoomInfo.MemberDictionary[msgInfo.UserId];
                msgInfo.UserName = member.Name;
                if (member.IsMarked)
                {
                    msgInfo.IsTagUser = true;
                }
            }

            // The add and the scroll notification are queued together on the dispatcher, so the
            // list changes before the scroll update. This path passes false to
            // MessegeSourceUpdated, while the hint paths below pass true.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                AddMessage(msgInfo);
                //触发滚动条更新
                MessegeSourceUpdated.Invoke(false);
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// 成员加入
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICMemberJoin(List<KeyValue> retList)
        {
            // This runs only when IsUseTICUserInfo is on. The "userIds" entry holds a JSON array
            // of ids, and the details for those ids are requested through IMManager instead of
            // being built here.
            if (ConfigHelper.GetAppConfig("IsUseTICUserInfo").ToBool())
            {
                LogHelper.Info($"成员列表：成员加入 {JsonConverter.Serialize(retList)}");
                var userIds = JsonConverter.Deserialize<List<string>>(retList.FindValue("userIds"));
                if (userIds == null)
                    return;
                IMManager.GetGroupUserList(userIds);
            }
        }
        /// <summary>
        /// 成员退出
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICMemberQuit(List<KeyValue> retList)
        {
            if (ConfigHelper.GetAppConfig("IsUseTICUserInfo").ToBool())
            {
                var userIds = JsonConverter.Deserialize<List<string>>(retList.FindValue("userIds"));
                if (userIds == null)
                    return;
                foreach (var userId in userIds)
                {
                    // Ids not found in the dictionary are skipped. The member is marked offline at
                    // once, while the list removal and count refresh are queued on the dispatcher.
                    // The name is captured first so the log line can use it.
                    var member = RoomInfo.MemberDictionary.GetMember(userId);
                    if (member != null)
                    {
                        var userName = member.Name;
                        MemberOperation.OfflineMember(userId);
                        DispatcherManager.BeginInvoke(new Action(() =>
                        {
                            NormalStudentList.Remove(member);
                            OnlineStudentCount = RoomInfo.OnlineCount;
                            LogHelper.Info(string.Format("成员列表：[{0}]退出了教室", userName));
                        }), DispatcherPriority.Normal);
                    }
                }
            }
        }
        //成员上下线通知
        public void OnMemberOnlineStatusChange(OnlineMember onlineMember, string type)
        {
            if (onlineMember == null)
                return;

            // This path runs only when IsUseTICUserInfo is off, the opposite of the join and quit
            // handlers, so only one path maintains the list. Events for another room are ignored
            // by comparing roomId with RoomNo parsed as an integer.
            if (!ConfigHelper.GetAppConfig("IsUseTICUserInfo").ToBool())
            {
                if (onlineMember.roomId != RoomInfo.RoomNo.ToInt32())
                    return;
                // The member is packed into the KeyValue shape that AddMember reads, with
                // bindUserIds, containsTag and plat serialized as JSON in Data.
                KeyValue userInfo = new KeyValue
                {
                    Key = onlineMember.userId,
                    Value = onlineMember.userName,
                    Data = JsonConverter.Serialize(new
                    {
                        bindUserIds = onlineMember.bindUserIds,
                        containsTag = onlineMember.containsTag,
                        plat = onlineMember.plat
                    })
                };
                Member member = null;
                switch (type)
                {
                    //成员进入
                    case "in":
                        // A user who is not yet known is added through AddMember with true. A
                        // known user is marked online, and their platform and display name are
                        // refreshed.
                        member = RoomInfo.MemberDictionary.GetMember(onlineMember.userId);
                        //不存在，加入列表
                        if (member == null)
                        {
                            AddMember(userInfo, true);
                        }
                        else//已加入，上线
                        {
                            MemberOperation.OnlineMember(onlineMember.userId);
                            // The platform is read back by deserializing Data again and is stored
                            // lowercased. The name is rebuilt with the same role prefix that
                            // OnGetOnlineMemberInfo uses.
                            var plat = JsonConverter.Deserialize<Dictionary<string, dynamic>>(userInfo.Data);
                            if (plat["plat"] != null)
                            {
                                member.Plat = Convert.ToString(plat["plat"]).ToLower();
                                switch (member.Role)
                                {
                                    case MemberRoles.Teacher:
                                        member.Name = "[老师]" + onlineMember.userName;
                                        break;

                                    case MemberRoles.Assistant:
                                        member.Name = "[助教]" + onlineMember.userName;
                                        break;

                                    case MemberRoles.Student:
                                        member.Name = onlineMember.userName;
                                        break;
                                }
                            }
                        }

                        // The count is copied from RoomInfo.OnlineCount and raised explicitly
                        // after each event.
                        OnlineStudentCount = RoomInfo.OnlineCount;
                        NotifyOfPropertyChange(() => this.OnlineStudentCount);
                        break;
                    //成员离开
                    case "out":
                        // OfflineMember returns the member, or null if the id is unknown. A known
                        // member leaves the online tab, and any active connection is reset to
                        // NoConnect while keeping its ConnectType.
                        member = MemberOperation.OfflineMember(onlineMember.userId);
                        if (member != null)
                        {
                            RemoveMemberFromTab(member, MemberStatus.OnlineTab);//更新成员列表UI
                            //如果存在则先取消连接
                            if (member.ConnectStatus != ConnectStatus.NoConnect)
                                ConnectInfo.SetConnectStatus(member, ConnectStatus.NoConnect, member.ConnectType);
                        }
                        OnlineStudentCount = RoomInfo.OnlineCount;
                        NotifyOfPropertyChange(() => this.OnlineStudentCount);
                        break;
                    default:
                        break;
                }
            }
        }

        //群成员列表查询
        public void OnGetMemberInfo(List<KeyValue> retList)
        {
            //暂时不处理（最早处理在这），留存给之后有需求直接对接第三方用
        }
        //群成员列表查询详细资料
        public void OnGetOnlineMemberInfo(List<MemberData> onlineMemberList, bool isInit = true)
        {
            LogHelper.Info($"初始化：获取成员列表成功 {JsonConverter.Serialize(onlineMemberList)}");
            // An empty result is logged as an error and leaves NormalStudentList and the count
            // untouched.
            if (onlineMemberList.Count == 0)
            {
                LogHelper.Error($"成员列表为空");
                return;
            }
            // Teachers are inserted at index 0, assistants at min(1, count), and students are
            // appended. For arrivals in the order student A, assistant B, teacher C, the list goes
            // [A], then [A,B], then [C,A,B].
            var sectionStudents = new List<Member>();//有未加入列表时暂时存储
            foreach (var user in onlineMemberList)
            {
                var student = new KeyValue
                {
                    Key = user.userId,
                    Value = user.userName,
                    Data = JsonConverter.Serialize(new
                    {
                        containsTag = user.containsTag,
                        plat = user.plat
                    })
                };
                // A member who is already in the dictionary is only flagged online and is not
                // collected again, so repeated results add no duplicate rows.
                if (!RoomInfo.MemberDictionary.ContainsKey(student.Key))
                {
                    var member = AddMember(student, false);
                    if (member == null)
                        continue;
                    switch (member.Role)
                    {
                        case MemberRoles.Teacher:
                            // The prefix check keeps a name from receiving the role label twice.
                            if (!member.Name.StartsWith("[老师]"))
                                member.Name = "[老师]" + member.Name;
                            sectionStudents.Insert(0, member);
                            break;

                        case MemberRoles.Assistant:
                            if (!member.Name.StartsWith("[助教]"))
                                member.Name = "[助教]" + member.Name;
                            sectionStudents.Insert(Math.Min(1, sectionStudents.Count), member);
                            break;

                        case MemberRoles.Student:
                            sectionStudents.Add(member);
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    RoomInfo.MemberDictionary[student.Key].IsOnline = true;
                }
            }
            //判断如果是初始化，则所拉取的成员列表为新表，转换后赋值
            if (isInit)
            {
                OnlineStudentCount = RoomInfo.OnlineCount;
                NormalStudentList = new ObservableCollection<Member>(sectionStudents);
            }
            else
            {
                var newNormalStudentList = NormalStudentList.ToList();
                newNormalStudentList.AddRange(sectionStudents);
                NormalStudentList = new ObservableCollection<Member>(newNormalStudentList);
            }
            // The list shows one page of the room's members, with rows to the pages before and after.
            DispatcherManager.BeginInvoke(() => MemberOperation.RefreshCurrentPage(NormalStudentList));
            NotifyOfPropertyChange(() => this.OnlineStudentCount);
            LogHelper.Info($"初始化：成员列表初始化完成");
        }
        public void OnStudentBanSpeech(string userId, string userName,bool status)
        {
            // An unknown user gets a temporary Member whose role comes from the assistant list
            // first and then the teacher id. This Member is not added to the dictionary.
            var member = RoomInfo.MemberDictionary.GetMember(userId);
            if (member == null)
            {
                member = new Member
                {
                    ID = userId,
                    Name = userName
                };
                if (Const.AssistantList.ContainsKey(member.ID))
                {
                    //助教
                    member.Role = MemberRoles.Assistant;
                }
                else if (RoomInfo.TeacherId == member.ID)
                {
                    //老师
                    member.Role = MemberRoles.Teacher;
                }
                else
                {
                    //学生
                    member.Role = MemberRoles.Student;
                }
            }
            // Only students produce a hint message and a change of ban state. Teachers and
            // assistants are ignored.
            if (member.Role != MemberRoles.Student)
                return;

            var str = string.Empty;
            if (status)
            {
                str = member.Name + "已被禁言";
            }
            else
            {
                str = member.Name + "已被解除禁言";
            }
            //插入提示消息
            AddMessage(new Message { SubText = str, MsgType = MsgType.HintMsg, UserId = RoomInfo.TeacherId });
            // MemberShupupStatus follows IsShutup, keyed by id. TryAdd and TryRemove let repeated
            // ban or unban events pass without error, and the tab changes only for members present
            // in the dictionary.
            member.IsShutup = status;
            if (member.IsShutup)
            {
                RoomInfo.MemberShupupStatus.TryAdd(member.ID, member.Name);
                //如果是在线状态,增加禁言成员列表视图
                if (RoomInfo.MemberDictionary.ContainsKey(member.ID))
                {
                    AddMemberToTab(member, MemberStatus.ShutupTab);
                }
            }
            else
            {
                RoomInfo.MemberShupupStatus.TryRemove(member.ID, out var removedName);
                //取消禁言
                if (RoomInfo.MemberDictionary.ContainsKey(member.ID))
                {
                    RemoveMemberFromTab(member, MemberStatus.ShutupTab);
                }
            }
            //触发消息刷新
            MessegeSourceUpdated.Invoke(true);
        }

        public void OnGroupShutup(bool isShutup)
        {
            // This is the flag that OnTICRecvGroupTextMessage checks to drop type 1 messages.
            IsGroupBanSpeech = isShutup;
            var banSpeechMsg = string.Empty;
            if (IsGroupBanSpeech)
            {
                banSpeechMsg = "全员禁言已开启";
            }
            else
            {
                banSpeechMsg = "全员禁言已关闭";
            }
            // The hint and the scroll are queued at the same priority in this order, so the scroll
            // to the end runs after the hint has been added. A null scrollViewer skips the scroll.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                AddMessage(new Message() { SubText = banSpeechMsg, MsgType = MsgType.HintMsg, UserId = RoomInfo.TeacherId });
            }), System.Windows.Threading.DispatcherPriority.Normal);
            MessegeSourceUpdated.Invoke(true);
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                //自动滚动到底部
               var item = CommunicateView.GetInstance().scrollViewer;
               if (item != null)
               {
                   item.ScrollToEnd();
               }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion
        //清空聊天记录
        public void OnClearMsg()
        {
            // Messages are hidden rather than removed. History entries stay visible, and one
            // History marker owned by the current user is added only if none exists, so repeated
            // clears keep a single marker.
            foreach (Message message in msgList)
            {
                if (message.MsgType != MsgType.History)
                {
                    message.Visibility = false;
                }
            }
            if (!msgList.Any(w=>w.MsgType == MsgType.History))
            {
                Message message = new Message
                {
                    Tag = "History",
                    MsgType = MsgType.History,
                    UserId = RoomInfo.UserId
                };
                AddMessage(message);
            }
        }
    }
}
