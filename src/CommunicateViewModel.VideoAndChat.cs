/*
 * Handles per-user video availability callbacks, chat list commands and the right-click menus of
 * the member and message lists for this partial view model. A video event updates a Member, either
 * found in RoomInfo.MemberDictionary or fetched by nickname. The member is checked against the
 * ConnectInfo Allow, Invites and Connecting lists, and its tile in MultiConnectView is switched on
 * or off. Chat commands hide, reveal or delete entries in two parallel collections: this class's
 * msgList and the ChatDialogViewModel singleton's msgList. A History-type placeholder message
 * marks the boundary between hidden and shown history. Each change runs partly on a Task.Run loop
 * and partly in callbacks queued through DispatcherManager.BeginInvoke.
 */
using ControlModel;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel : Screen
    {
        /// <summary>
        /// retList carries key/value pairs read by key: "userId", and "available" converted with
        /// ToBool. Any exception inside is caught and logged, so a malformed callback does not
        /// reach the caller.
        /// </summary>
        public void OnUserVideoAvailable(List<KeyValue> retList)
        {
            try
            {
                var userId = retList.FindValue("userId");
                var available = retList.FindValue("available").ToBool();

                string userName = string.Empty;
                // An event for the teacher's own user id returns here without changing any state.
                if (retList.FindValue("userId") == RoomInfo.TeacherId)
                {
                    return;
                }

                // member stays null for an unknown user; the nickname lookup below may assign it
                // later from its callback.
                var member = (Member)null;

                if (RoomInfo.MemberDictionary.ContainsKey(userId))
                {
                    member = RoomInfo.MemberDictionary[userId];
                }

                if (member != null)
                {
                    userName = member.Name;
                    member.ConnectType = ConnectType.Multi;
                }
                else
                {
                    // An unknown user is looked up by nickname asynchronously. When the reply
                    // contains the id, AddMember registers the user and the new entry is marked
                    // Multi.
                    if(userId != RoomInfo.TeacherId)
                    {
                        HttpRequest.getUserNickNamesAsync(new List<string>() { userId }, (userInfos) =>
                        {
                            foreach (var item2 in userInfos)
                            {
                                if (item2.Key == userId)
                                {
                                    AddMember(item2, true);
                                    member = RoomInfo.MemberDictionary[userId];
                                    member.ConnectType = ConnectType.Multi;
                                    userName = item2.Value;
                                }
                            }
                        });
                    }
                }

                System.Console.WriteLine("视频 " + userId + " " + available.ToString() + " " + member?.ConnectStatus.ToString() + " " + member?.ConnectType.ToString());
                if (available)
                {
                    LogHelper.Info("主路视频触发 开" + JsonConverter.Serialize(retList));

                    // The task polls every millisecond until MainViewModel's IsInit turns false,
                    // then queues the rest on the dispatcher. member is a captured local, so the
                    // queued code sees the value set by the nickname callback if that callback has
                    // already run.
                    Task.Run(() =>
                    {
                        while (MainViewModel.GetInstance().IsInit)
                        {
                            System.Threading.Thread.Sleep(1);
                        }
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            // A user in none of Allow, Invites or Connecting gets status None, and
                            // a multi-connect broadcast is sent. Example: a student publishes
                            // video without being invited or allowed, so the status becomes None
                            // and the return below skips VideoOn.
                            if (!ConnectInfo.Allow.Any(w => w.UserId == userId))
                            {
                                if (!ConnectInfo.Invites.Any(w => w.UserId == userId))
                                {
                                    if (!ConnectInfo.Connecting.Any(w => w.UserId == userId))
                                    {
                                        ConnectInfo.SetConnectStatus(member, ConnectStatus.None);
                                        IMManager.SendMultiConnectBroadcastMsg();
                                    }
                                }
                            }

                            // VideoOn runs only for a known member whose status is still not None
                            // after the check above.
                            if (member == null)
                            {
                                return;
                            }

                            if (member.ConnectStatus == ConnectStatus.None)
                            {
                                return;
                            }

                            MultiConnectView.GetInstance().VideoOn(userId);
                        }), 
                        System.Windows.Threading.DispatcherPriority.Normal);
                    });
                }
                else
                {
                    // When video turns off, a RequestMic tag is kept, any other tag becomes None,
                    // and voice quality drops to zero. VideoOff is called with the id even when
                    // member is null.
                    if (member != null && member.Tag != MemberTagType.RequestMic)
                    {
                        member.Tag = MemberTagType.None;
                    }
                    if (member != null)
                    {
                        member.VoiceQuality = 0;
                    }
                    MultiConnectView.GetInstance().VideoOff(userId);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Error("视频回调异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// Both messages are sent only while ConnectInfo.IsAllowConnect is true, first for the
        /// Single and then for the Multi connect type. When it is false, nothing is sent.
        /// </summary>
        public void ResumeConnectStatus()
        {
            if (ConnectInfo.IsAllowConnect)
            {
                IMManager.SendSwitchConnectionMsg(true, ConnectType.Single);
            }

            if (ConnectInfo.IsAllowConnect)
            {
                IMManager.SendSwitchConnectionMsg(true, ConnectType.Multi);
            }
        }

        /// <summary>
        /// IsExpanMsgList is set to true before the ChatDialogViewModel singleton is shown through
        /// MainViewModel's window manager.
        /// </summary>
        public void ActiveChatDialog()
        {
            IsExpanMsgList = true;
            MainViewModel.GetInstance().windowManager.ShowWindow(ChatDialogViewModel.GetInstance());
        }


        /// <summary>
        /// Clearing the screen sends a clear message and hides local messages rather than deleting
        /// them; ShowHistoryData reverses the hiding. Only the first History placeholder in each
        /// list is removed before a new one is added.
        /// </summary>
        public void ClearMsg()
        {
            LogHelper.Info("IM消息：清屏");
            IMManager.SendingClearMsg();
            msgList.Remove(msgList.FirstOrDefault(w => w.MsgType == MsgType.History));
            ChatDialogViewModel.GetInstance().msgList.Remove(ChatDialogViewModel.GetInstance().msgList.FirstOrDefault(w => w.MsgType == MsgType.History));
            // Visibility flags are turned off on a background task, and only in this class's
            // msgList. The new History placeholder is then added through AddMessage on the
            // dispatcher, after the loop finishes.
            Task.Run(() =>
            {
                foreach (var item in msgList)
                {
                    item.Visibility = false;
                }

                DispatcherManager.BeginInvoke((Action)(() =>
                {
                    Message msgFirst = new Message();
                    msgFirst.Tag = "History";
                    msgFirst.MsgType = MsgType.History;
                    msgFirst.UserId = RoomInfo.UserId;
                    AddMessage(msgFirst);
                }), 
                System.Windows.Threading.DispatcherPriority.Normal);

            });
        }

        /// <summary>
        /// Removes the History placeholder from each list and makes every message in both lists
        /// visible again. It then asks this view model and ChatDialogView to refresh their message
        /// sources.
        /// </summary>
        public void ShowHistoryData()
        {
            ObservableCollection<Message> messageDiaologList = ChatDialogViewModel.GetInstance().msgList;
            msgList.Remove(msgList.Where(w => w.MsgType == MsgType.History).FirstOrDefault());
            messageDiaologList.Remove(messageDiaologList.FirstOrDefault(w => w.MsgType == MsgType.History));

            Task.Run(() =>
            {
                foreach (var item in msgList)
                {
                    item.Visibility = true;
                }

                foreach (var item in messageDiaologList)
                {
                    item.Visibility = true;
                }

                DispatcherManager.BeginInvoke((Action)(() =>
                {
                    MessegeSourceUpdated(true);
                    ChatDialogView.GetInstance().MessegeSourceUpdated(true);
                }), 
                System.Windows.Threading.DispatcherPriority.Normal);

            });
        }

        /// <summary>
        /// Resets every member whose status is neither None nor ApplyingAudio (a raised hand). Raised
        /// hands are handled by ClearApplyConnectStatus.
        /// </summary>
        public void RefreshConnectStatus()
        {
            // ConnectStatus is set to None on the task thread right away. CancelMemberStatus and
            // the tag, voice quality and network display resets are queued to the dispatcher for
            // each member.
            Task.Run(() =>
            {
                foreach (var member in RoomInfo.MemberDictionary)
                {
                    if ((member.Value.ConnectStatus != ConnectStatus.None) && (member.Value.ConnectStatus != ConnectStatus.ApplyingAudio))
                    {
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            CancelMemberStatus(member.Value, member.Value.Status);
                            member.Value.Tag = "None";
                            member.Value.VoiceQuality = 0;
                            member.Value.IsNetworkQualityDisplay = false; 
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                        member.Value.ConnectStatus = ConnectStatus.None;
                    }
                }
            });
            // These four lists are cleared on the calling thread as soon as the task is started,
            // without waiting for the member loop.
            ConnectInfo.Invites.Clear();
            ConnectInfo.Allow.Clear();
            ConnectInfo.Connecting.Clear();
            ConnectInfo.Disconnects.Clear();
        }

        /// <summary>
        /// Resets only members whose status is ApplyingAudio (a raised hand).
        /// </summary>
        public void ClearApplyConnectStatus()
        {
            // Uses the same split as RefreshConnectStatus: the status becomes None on the task
            // thread and the rest of the reset is queued to the dispatcher. The ConnectInfo lists
            // are left untouched here.
            Task.Run(() =>
            {
                foreach (var member in RoomInfo.MemberDictionary)
                {
                    if (member.Value.ConnectStatus == ConnectStatus.ApplyingAudio)
                    {
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            CancelMemberStatus(member.Value, member.Value.Status);
                            member.Value.Tag = "None";
                            member.Value.VoiceQuality = 0;
                            member.Value.IsNetworkQualityDisplay = false;
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                        member.Value.ConnectStatus = ConnectStatus.None;
                    }
                }
            });
        }

        public void ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            // rightMenu is replaced on every opening, so a sender that is not a Popup leaves an
            // empty menu.
            rightMenu = new ObservableCollection<MenuItem>();

            if (sender.GetType().Name != nameof(Popup))
            {
                return;
            }
            // The Popup's Tag must be a List<string>. Index 0 names the source list ("0" for the
            // member list, "1" for the message list), and index 1 names the element clicked
            // ("Grid" or "ListItem").
            var FromID = (sender as Popup).Tag as List<string>;
            switch (FromID[0])
            {
                case "0":
                    RightMenuClickType = TeacherClientRightMenuClickType.SelectMemberList;
                    // No member menu is shown for a click on empty grid space or on the teacher
                    // entry.
                    if (FromID[1] == "Grid" || memberSelectItem.Role == MemberRoles.Teacher)
                    {
                        MemberRightMenuDisplay = false;
                        return;
                    }
                    MemberRightMenuDisplay = true;

                    // Pin and unpin are offered only to students and only with the CanSetUPAndDown
                    // permission; IsSetTop decides which one appears.
                    if (PermissionExtend.HasPermission(Const.PermissionList, PermissionType.CanSetUPAndDown) && memberSelectItem.Role == MemberRoles.Student)
                    {
                        if (memberSelectItem.IsSetTop)
                        {
                            rightMenu.Add(new MenuItem { Header = "取消置顶", Tag = "CancelTop" });
                        }
                        else
                        {
                            rightMenu.Add(new MenuItem { Header = "置顶", Tag = "Top" });
                        }
                    }

                    AddConnectRightMenu(memberSelectItem);


                    // The coin reward item needs CanSendZXCoin equal to 1, a non-null ID and the
                    // Student role. Its header shows SingleZXCoinCount.
                    if (RoomInfo.CydeZo.CanSendZXCoin == 1 && memberSelectItem.ID!= null && memberSelectItem.Role == MemberRoles.Student)
                    {
                        rightMenu.Add(new MenuItem { Header = "智学币 +" + RoomInfo.CydeZo.SingleZXCoinCount, Tag = "AddZXCoin" });
                    }

                    if (PermissionExtend.HasPermission(Const.PermissionList, PermissionType.CanForbidSpeak) && memberSelectItem.Role == MemberRoles.Student)
                    {
                        if (memberSelectItem.IsShutup)
                        {
                            rightMenu.Add(new MenuItem { Header = "解除禁言", Tag = "CancelShutup" });
                        }
                        else
                        {
                            rightMenu.Add(new MenuItem { Header = "禁言", Tag = "Shutup" });
                        }
                    }
                    break;
                case "1":
                    RightMenuClickType = TeacherClientRightMenuClickType.SelectMessageList;
                    CommunicateView.GetInstance().isMsgScrolling = false;
                    MemberRightMenuDisplay = true;

                    switch (FromID[1])
                    {
                        // A click on empty message-list space shows the menu with no items.
                        case "Grid":
                            break;
                        case "ListItem":
                            // System messages get no menu at all.
                            if (msgSelectItem.MsgType == MsgType.System)
                            {
                                MemberRightMenuDisplay = false;
                                return;
                            }

                            rightMenu.Add(new MenuItem { Header = "回复", Tag = "ReplyMsg" });

                            var member = MemberListExtend.GetMember(RoomInfo.MemberDictionary, msgSelectItem.UserId);
                            // A sender missing from MemberDictionary gets a temporary Member that
                            // is not added to the dictionary. Its role comes from AssistantList
                            // first, then the teacher id, and defaults to Student.
                            if (member == null)
                            {
                                member = new Member { ID = msgSelectItem.UserId, Name = msgSelectItem.UserName };
                                if (Const.AssistantList.ContainsKey(member.ID))
                                {
                                    member.Role = MemberRoles.Assistant;
                                }
                                else if (RoomInfo.TeacherId == member.ID)
                                {
                                    member.Role = MemberRoles.Teacher;
                                }
                                else
                                {
                                    member.Role = MemberRoles.Student;
                                }
                            }

                            if (member.Role == MemberRoles.Student)
                            {
                                rightMenu.Add(new MenuItem { Header = "撤回", Tag = "WithDrawMsg" });
                                AddConnectRightMenu(member);

                                // For a muted student the method returns after adding
                                // MsgCancelShutup, so the coin item below is not added. Example: a
                                // muted student's message yields ReplyMsg, WithDrawMsg, the
                                // connect items and MsgCancelShutup only.
                                if (RoomInfo.MemberShupupStatus.ContainsKey(msgSelectItem.UserId))
                                {
                                    rightMenu.Add(new MenuItem { Header = "解除禁言", Tag = "MsgCancelShutup" });
                                    return;
                                }
                                else
                                {
                                    rightMenu.Add(new MenuItem { Header = "禁言", Tag = "MsgShutup" });
                                }

                            }
                            // The coin item is added for messages not sent by the current user or
                            // by an assistant, when coin sending is enabled. A teacher's message
                            // also passes this check.
                            if (msgSelectItem.UserId != RoomInfo.UserId && RoomInfo.CydeZo.CanSendZXCoin == 1 && !Const.AssistantList.ContainsKey(msgSelectItem.UserId))
                            {
                                rightMenu.Add(new MenuItem { Header = "智学币 +" + RoomInfo.CydeZo.SingleZXCoinCount, Tag = "AddZXCoin" });
                            }

                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }


        }


        public void ActiveDelMsg()
        {
            // Everything runs only inside the confirm callback: server delete, both lists cleared,
            // then one notice added. The notice's MsgType is ClearMsg while its Tag is "History",
            // so the History-type removals in ClearMsg and ShowHistoryData do not match it.
            MainViewModel.GetInstance().ShowConfirm("是否确定彻底删除聊天信息？", () => {
                HttpRequest.DeleteMsg();
                msgList.Clear();
                ChatDialogViewModel.GetInstance().msgList.Clear();

                Message msgFirst = new Message();
                msgFirst.Tag = "History";
                msgFirst.MsgType = MsgType.ClearMsg;
                msgFirst.UserId = RoomInfo.UserId;
                msgFirst.SubText = "系统提示：系统监测到存在敏感词，已对直播间消息进行清空";
                AddMessage(msgFirst);
            });

        }

        public void ContextMenuClosing(object sender, RoutedEventArgs e)
        {
            
        }

    }
}
