/*
 * Handles member actions for the room's chat view model. It toggles a student's mute state through
 * an HTTP call and shows the result in chat messages, member tabs and the mute status map. It also
 * handles comma-separated offline notices and opens the multi-connect window or runs its action.
 * Finally it refreshes the member list from the server's online users and mute list, marks absent
 * members offline and recounts online students. Work that touches the UI goes through
 * DispatcherManager.BeginInvoke, and ClickOnRefreshMember gates refreshes so a new one starts only
 * after the previous one finishes or fails.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Sentry;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel : Screen
    {
        public static CommunicateViewModel instance;

        private static object _Lock = new object();

        /// <summary>
        /// Toggles mute for one user; the teacher and any assistant are skipped, so the request is
        /// never sent for them.
        /// </summary>
        public void MemberShutup(string userId, string userName)
        {
            //如果是老师助教禁言和解除禁言则不处理
            if (userId == RoomInfo.TeacherId || Const.AssistantList.ContainsKey(userId))
            {
                return;
            }

            // Current state comes from the member's IsShutup when the user is in MemberDictionary,
            // otherwise from whether MemberShupupStatus holds the id.
            var isShutup = false;
            var member = RoomInfo.MemberDictionary.GetMember(userId);
            if (null != member)
            {
                isShutup = member.IsShutup;
            }
            else
            {
                //临时学生确定是否是禁言，如果是则添加到禁言列表
                if (RoomInfo.MemberShupupStatus.ContainsKey(userId))
                    isShutup = true;
            }

            //有些学生在右侧在线学生列表看不到，但实际在房间
            //后台只接受TEACHER账号调用禁言接口
            Task.Run(() => HttpRequest.SetUserShutup(isShutup ? "CancelUserShutup" : "UserShutup", RoomInfo.TeacherId, userId, (id) =>
            {
                // Runs on the dispatcher only after the request succeeds; the captured isShutup
                // still holds the state from before the toggle here.
                DispatcherManager.BeginInvoke((System.Action)delegate
                {
                    var tip = string.Format("{0}同学被{1}", userName, isShutup ? "解除禁言" : "禁言");
                    AddMessage(new Message() { SubText = tip, MsgType = MsgType.IM_TYPE_TEXT, UserId = RoomInfo.UserId });
                    LogHelper.Info($"IM消息：{tip}");
                    if (null != member)
                    {
                        // Flipped on its own rather than copied from isShutup; both started from
                        // the same value when the member exists, so they stay in step.
                        member.IsShutup = !member.IsShutup;
                        if (member.IsShutup)
                        {
                            AddMemberToTab(member, MemberStatus.Shutup);
                        }
                        else
                        {
                            RemoveMemberFromTab(member, MemberStatus.Shutup);
                        }
                    }

                    // After this flip isShutup is the new state: a muted user (true) is sent
                    // CancelUserShutup, becomes false here and is removed from the map below.
                    isShutup = !isShutup;
                    if (isShutup)
                    {
                        RoomInfo.MemberShupupStatus.TryAdd(userId, userName);
                    }
                    else
                    {
                        RoomInfo.MemberShupupStatus.TryRemove(userId, out var _);
                    }
                    // Fired after the mute map has changed, passing true.
                    MessegeSourceUpdated.Invoke(true);
                });
            }));
        }

        public void ReConnect()
        {
            // Only shows an alert; the role text is chosen from Const.Role, with any role other
            // than TEACHER shown as assistant.
            MainViewModel.GetInstance().ShowAlert($"网络已断开，请检查网络并重启{(Const.Role == "TEACHER" ? "教师" : "助教")}端");
        }

        /// <summary>
        /// userIds is a comma-separated list; an empty or null string does nothing.
        /// </summary>
        public void StudentOffline(string userIds)
        {
            var offlineUserIds = userIds;
            var offlineUserNames = string.Empty;
            if (!string.IsNullOrEmpty(offlineUserIds))
            {
                DispatcherManager.BeginInvoke((System.Action)delegate
                {
                    // Empty entries are dropped, so "a,,b" handles a and b; ids not in
                    // MemberDictionary are skipped.
                    offlineUserIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(s =>
                    {
                        var member = RoomInfo.MemberDictionary.GetMember(s);
                        if (null != member)
                        {
                            offlineUserNames += member.Name + " ";
                            NormalStudentList.RemoveMember(member);
                            // Copies RoomInfo.OnlineCount into the bound property; the count
                            // itself is not changed here.
                            OnlineStudentCount = RoomInfo.OnlineCount;
                        }
                    });
                });
            }
        }

        public void ShowMultiConnectWindow(Action action)
        {
            DispatcherManager.BeginInvoke((System.Action)delegate
            {
                var multiConnectViewModel = MultiConnectViewModel.GetInstance();
                // If the window is closed, the action is stored and runs when it loads; if already
                // open, the action runs at once.
                if (!multiConnectViewModel.IsOpen)
                {
                    multiConnectViewModel.OnLoadAction = action;
                    MainViewModel.GetInstance().windowManager.ShowWindow(multiConnectViewModel);
                }
                else
                {
                    action.Invoke();
                }
            });
        }

        public void RefreshMemberList()
        {
            // Acts as a busy flag: a second click during a refresh returns here, and every exit
            // path below sets it back to true.
            if (!ClickOnRefreshMember)
                return;
            ClickOnRefreshMember = false;

            CommunicateView.GetInstance().BeginRefresh();

            HttpRequest.getOnlineUsersPage(onlineUsersPageInfo =>
            {
                // A null page is treated as failure: the spinner stops and the gate reopens.
                if (onlineUsersPageInfo == null)
                {
                    CommunicateView.GetInstance().StopRefresh();
                    ClickOnRefreshMember = true;
                }
                else
                {
                    var onlineMemberDict = onlineUsersPageInfo.ToDictionary(w => w.userId);

                    OnGetOnlineMemberInfo(onlineUsersPageInfo);
                    // Muted users come from a separate request; any not yet in MemberDictionary
                    // are added as members so they can appear in the muted tab.
                    HttpRequest.getHandUpShutUp(handupAndShutupList =>
                    {
                        var shutupUsers = handupAndShutupList.shutUpUsers;
                        if (shutupUsers == null)
                        {
                            return;
                        }
                        foreach (var user in shutupUsers)
                        {
                            RoomInfo.MemberShupupStatus.TryAdd(user.userId, user.userName);
                            var member = RoomInfo.MemberDictionary.GetMember(user.userId);
                            if (null == member)
                            {
                                var item = new KeyValue()
                                {
                                    Key = user.userId,
                                    Value = user.userName,
                                    Data = JsonConverter.Serialize(new
                                    {
                                        bindUserIds = user.zxUserInfo.bindUserIds,
                                        containsTag = user.containsTag,
                                        plat = user.plat
                                    })
                                };
                                member = AddMember(item, true);
                                // After AddMember, OnlineCount is decremented and the member is
                                // marked offline.
                                RoomInfo.OnlineCount--;
                                member.IsOnline = false;
                            }
                            AddMemberToTab(member, MemberStatus.Shutup);
                        }
                    });

                    // Members missing from the fetched online page are marked offline; nothing
                    // here sets IsOnline back to true.
                    foreach (var member in RoomInfo.MemberDictionary)
                    {
                        if (!onlineMemberDict.ContainsKey(member.Key))
                        {
                            member.Value.IsOnline = false;
                        }
                    }
                    // Counts online members excluding TRAMP and HOST roles, e.g. five online
                    // members with one HOST gives 4.
                    RoomInfo.OnlineCount = RoomInfo.MemberDictionary
                        .ToList()
                        .Where(w => w.Value.IsOnline && (w.Value.Role != MemberRoles.TRAMP && w.Value.Role != MemberRoles.HOST)).Count();

                    OnlineStudentCount = RoomInfo.OnlineCount;
                    DispatcherManager.BeginInvoke(() => MemberOperation.RefreshCurrentPage(NormalStudentList));

                    this.NotifyOfPropertyChange(() => OnlineStudentCount);

                    CommunicateView.GetInstance().StopRefresh();
                    ClickOnRefreshMember = true;
                }
            }, () => {
                CommunicateView.GetInstance().StopRefresh();
                ClickOnRefreshMember = true;
            });
        }
    }
}
