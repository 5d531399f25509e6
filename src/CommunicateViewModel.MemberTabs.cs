/*
 * Keeps the member lists of the class room view (normal, top, request-connect, connecting and
 * shut-up) in step with each member's status in the room data. SetMemberStatus and
 * CancelMemberStatus change the model inside a mutex, then hand the list change to AddMemberToTab
 * or RemoveMemberFromTab, which queue it on the UI dispatcher. AddMember builds a Member from a
 * key/value pair and its JSON data, picks its role and places it in the normal list as teacher,
 * assistant, then students. RemoveMember drops the member from the normal list and clears its
 * connect-info entries. InitUserList creates the collections the other methods fill.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel : Stylet.Screen
    {
        /// <summary>
        /// Handles a connect-status sync message. The userId and status come from actionData, a
        /// user not found in the room is ignored, and the status field alone decides between
        /// entering and leaving Connecting.
        /// </summary>
        public void OnSyncConnectInfo(dynamic msgData)
        {
            string userId = msgData["actionData"]["userId"];
            var member = MemberListExtend.GetMember(RoomInfo.MemberDictionary, userId);
            if (member == null) return;
            if (msgData["actionData"]["status"])
            {
                SetMemberStatus(member, MemberStatus.Connecting);
            }
            else
            {
                CancelMemberStatus(member, MemberStatus.Connecting);
            }
        }

        public void SwitchSmallClass(object sender, EventArgs e)
        {
            // The clicked button's Tag carries the class code of the small class to switch to.
            string classCode = (sender as Button).Tag.ToString();
            var smallClass = ClassInfo.SmallClassList.Where(w => w.ClassCode == classCode).FirstOrDefault();
            // The discuss tab title shows the chosen class name in parentheses, for example
            // "讨论(ClassName)".
            DiscussTabTitle = string.Format("讨论({0})", smallClass.ClassName);
            ActiveSmallClass = smallClass;
        }

        /// <summary>
        /// Each call replaces all six collections with new empty ones, so members held in the
        /// previous lists are no longer listed.
        /// </summary>
        public void InitUserList()
        {
            NormalStudentList = new ObservableCollection<Member>();
            memberSearchList = new ObservableCollection<Member>();
            SetTopStudentList = new ObservableCollection<Member>();
            RequestConnectStudentList = new ObservableCollection<Member>();
            ConnectingStudentList = new ObservableCollection<Member>();
            ShutupStudentList = new ObservableCollection<Member>();
        }
        /// <summary>
        /// 设置成员状态
        /// </summary>
        /// <param name="member"></param>
        /// <param name="status"></param>
        public void SetMemberStatus(Member member, MemberStatus status)
        {
            // SetMemberStatus, CancelMemberStatus and AddMember build the mutex key from the same
            // expression, so these three run one at a time against each other.
            Guid id = default(Guid);
            MutexLock.MutexExec(MutexLock.GetFilePathMutexKey(id.ToString()), () =>
            {
                // The model status changes inside the lock, but the list change is only queued
                // here and takes effect later on the UI thread.
                MemberOperation.SetStatus(member, status);
                AddMemberToTab(member, status);
            });
        }
        /// <summary>
        /// 将成员添加状态到选项卡
        /// </summary>
        /// <param name="member"></param>
        /// <param name="status"></param>
        public void AddMemberToTab(Member member, MemberStatus status)
        {
            // The lists are bound to the view, so every change is queued through the dispatcher at
            // Normal priority rather than made on the calling thread.
            DispatcherManager.BeginInvoke(() =>
            {
                switch (status)
                {
                    case MemberStatus.Top:
                        SetTopStudentList.AddItem(member);
                        break;
                    case MemberStatus.Connecting:
                    // Connecting and Speak share the connecting list; the member is moved there
                    // out of the request list in the same step.
                    case MemberStatus.Speak:
                        ConnectingStudentList.AddItem(member);
                        RequestConnectStudentList.Remove(member);
                        break;
                    case MemberStatus.RequestConnect:
                    case MemberStatus.Raise:
                        // Marked members are added with position 0 so they show ahead of other
                        // requesters, who are added with the default AddItem.
                        if (member.IsMarked)
                        {
                            RequestConnectStudentList.AddItem(member, 0);
                        }
                        else
                        {
                            RequestConnectStudentList.AddItem(member);
                        }
                        break;
                    case MemberStatus.Shutup:
                    case MemberStatus.ShutupTab:
                    case MemberStatus.TemporaryBanSpeech:
                        ShutupStudentList.AddItem(member);
                        break;
                    // Any other status, such as Normal, only logs an error and leaves every list
                    // unchanged.
                    default:
                        Utils.Logger.LogHelper.Error("SetMemberStatus 未知状态：" + status.ToString());
                        break;
                }
            }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// 取消成员状态
        /// </summary>
        /// <param name="member"></param>
        /// <param name="status"></param>
        public void CancelMemberStatus(Member member, MemberStatus status)
        {
            Guid id = default(Guid);
            MutexLock.MutexExec(MutexLock.GetFilePathMutexKey(id.ToString()), () =>
            {
                // memberInfo starts as a new blank Member, so when the ID is not in the dictionary
                // CancelStatus runs on that blank object rather than being skipped; the null check
                // only matters for a null entry stored in the dictionary.
                Member memberInfo = new Member();
                if (RoomInfo.MemberDictionary.ContainsKey(member.ID))
                {
                    memberInfo = RoomInfo.MemberDictionary[member.ID];
                }
                if (memberInfo != null)
                {
                    MemberOperation.CancelStatus(memberInfo, status);
                }
                // The list removal uses the member passed in, not the dictionary entry looked up
                // above.
                RemoveMemberFromTab(member, status);
            });
        }
        /// <summary>
        /// 将成员从列表移除
        /// </summary>
        /// <param name="member"></param>
        /// <param name="status"></param>
        public void RemoveMemberFromTab(Member member, MemberStatus status)
        {
            DispatcherManager.BeginInvoke(() =>
            {
                switch (status)
                {
                    case MemberStatus.Top:
                        SetTopStudentList.Remove(member);
                        break;
                    case MemberStatus.Connecting:
                    case MemberStatus.Speak:
                    // Connect also clears the connecting list here, though AddMemberToTab has no
                    // Connect case.
                    case MemberStatus.Connect:
                        ConnectingStudentList.Remove(member);
                        break;
                    case MemberStatus.RequestConnect:
                    case MemberStatus.Raise:
                        RequestConnectStudentList.Remove(member);
                        break;
                    case MemberStatus.Shutup:
                    case MemberStatus.ShutupTab:
                        ShutupStudentList.Remove(member);
                        break;
                    // An offline member stays listed; the list is redrawn to show it.
                    case MemberStatus.OnlineTab:
                        NormalStudentList.Refresh();
                        break;
                    default:
                        Utils.Logger.LogHelper.Error("CancelMemberStatus 未知状态：" + status.ToString());
                        break;
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// 添加成员
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public Member AddMember(KeyValue user, bool isVisible = true)
        {
            // result stays null when the user has no data, when the ID is already in the room or
            // when UpdateMember does not succeed, and that null is what the caller receives.
            Member result = null;
            Guid id = default(Guid);
            MutexLock.MutexExec(MutexLock.GetFilePathMutexKey(id.ToString()), () =>
            {
                Utils.Logger.LogHelper.Info(string.Format("添加成员开始：{0}", JsonConverter.Serialize(user)));
                // Without Data the lambda returns at once, so no member is built and the
                // completion log below is not written.
                dynamic userData = user.Data != null ? JsonConverter.ToDictionary(user.Data) : null;
                if (userData == null)
                {
                    return;
                }
                var member = new Member()
                {
                    ID = user.Key,
                    Name = user.Value,
                    Tag = "None",
                    Plat = DynamicUtil.IsPropertyExist(userData, "plat") ? userData["plat"] : ""
                };
                member.Plat = member.Plat.ToLower();
                // The role is chosen in order: the room's teacher ID first, then the assistant
                // list, and everyone else is a student.
                if (user.Key == RoomInfo.TeacherId)
                {
                    member.Role = MemberRoles.Teacher;
                    member.MemberType = MemberType.Teacher;
                    // The prefix is added only once: "Name" becomes "[老师]Name", while "[老师]Name"
                    // is kept as it is.
                    if (user.Value.StartsWith("[老师]"))
                    {
                        member.Name = user.Value;
                    }
                    else
                    {
                        member.Name = "[老师]" + user.Value;
                    }
                    // Only the teacher's Tag is cleared; assistants and students keep "None".
                    member.Tag = "";
                }
                else if (Const.AssistantList.ContainsKey(user.Key))
                {
                    member.Role = MemberRoles.Assistant;
                    member.MemberType = MemberType.TeachAssistant;
                    if (user.Value.StartsWith("[助教]"))
                    {
                        member.Name = user.Value;
                    }
                    else
                    {
                        member.Name = "[助教]" + user.Value;
                    }
                }
                else
                {
                    // A containsTag value of 1 makes the student a marked member, which
                    // AddMemberToTab later places first in the request list.
                    if (userData["containsTag"] == 1) { member.IsMarked = true; member.MemberType = MemberType.Marked; member.Role = MemberRoles.Student; } 
                    else { member.MemberType = MemberType.Student; member.Role = MemberRoles.Student; }
                }

                // The shut-up flag comes from the room's shut-up map, so a member who rejoins
                // keeps it.
                if (RoomInfo.MemberShupupStatus.ContainsKey(member.ID))
                {
                    member.IsShutup = true;
                }
                // Only a new ID is recorded; a repeated join of an existing ID returns null and
                // leaves the lists unchanged.
                if (!RoomInfo.MemberDictionary.ContainsKey(member.ID))
                {
                    member.EnterClassTime = DateTime.Now;
                    member.Status = MemberStatus.Normal;
                    if (MemberOperation.UpdateMember(member))
                    {
                        result = member;
                    }

                    // With isVisible false the member is recorded in the room data but never put
                    // in the normal list.
                    if (isVisible)
                    {
                        DispatcherManager.BeginInvoke(() =>
                        {
                            // result is a captured variable set before this delegate is queued, so
                            // the check sees whether UpdateMember succeeded.
                            if (result != null)
                            {
                                switch (result.Role)
                                {
                                    // Teacher at position 0, assistant at position 1 directly
                                    // after (at 0 while the list is empty), students appended:
                                    // for example [teacher, assistant, student A, student B].
                                    case MemberRoles.Teacher:
                                        NormalStudentList.Insert(0, member);
                                        break;
                                    case MemberRoles.Assistant:
                                        NormalStudentList.Insert(Math.Min(1, NormalStudentList.Count), member);
                                        break;
                                    case MemberRoles.Student:
                                        NormalStudentList.Add(member);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }, DispatcherPriority.Normal);
                    }
                }
                Utils.Logger.LogHelper.Info(string.Format("添加成员完成：{0}", JsonConverter.Serialize(user)));
            });
            return result;
        }

        /// <summary>
        /// 移除成员
        /// </summary>
        /// <param name="user"></param>
        public void RemoveMember(KeyValue user)
        {
            // A key not found in the dictionary is only logged as leaving the room.
            if (RoomInfo.MemberDictionary.ContainsKey(user.Key))
            {
                var member = RoomInfo.MemberDictionary[user.Key];
                if (member != null)
                {
                    //部分手机成对发送接收教室退出消息，导致成员移除两次。导致异常
                    DispatcherManager.BeginInvoke(() =>
                    {
                        // Taking the member out of the normal list is queued on the UI thread,
                        // while the connect-info clean-up below runs at once.
                        MemberOperation.RemoveMember(member, NormalStudentList);
                    }, DispatcherPriority.Normal);
                    // Drops every invite, allow, disconnect and connecting entry whose UserId
                    // matches this user.
                    ConnectInfo.Invites.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Allow.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Disconnects.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Connecting.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Invites.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Disconnects.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Allow.RemoveAll(i => i.UserId == user.Key);
                    ConnectInfo.Connecting.RemoveAll(i => i.UserId == user.Key);
                }
            }
            // The exit is logged whether or not the user was found.
            Utils.Logger.LogHelper.Info(string.Format("成员列表：[{0}]退出了教室", user.Value));
        }

        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="onSwitchPage"></param>
        public void ShowPrevMemberPage(Action<bool> onSwitchPage)
        {
            // Paging works on the normal list through MemberOperation, which passes a bool back to
            // onSwitchPage.
            MemberOperation.ShowPrevPage(NormalStudentList, onSwitchPage);
        }

        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="onSwitchPage"></param>
        public void ShowNextMemberPage(Action<bool> onSwitchPage)
        {
            // Same as the previous page, moving forward over the normal list.
            MemberOperation.ShowNextPage(NormalStudentList, onSwitchPage);
        }
    }
}
