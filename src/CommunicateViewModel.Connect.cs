/*
 * Handles the teacher side of multi-person mic linking for a classroom member. It builds
 * right-menu items from a member's connect status and carries out the chosen item. It also reacts
 * to a student's hand-raise and reject messages and to the audio-available callback. The menu Tag
 * strings are the same operation strings that ExecConnectOperation compares. Every transition goes
 * through ConnectInfo.SetConnectStatus, whose boolean result decides whether to broadcast the
 * change over IM and update MultiConnectView, or to show a toast holding the member's type, status
 * and ID. ExecConnectOperation stamps ConnectEndTime on close, which starts the 5-second cool-down
 * that later invites and allows check.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel : Screen
    {
        /// <summary>
        /// 增加连麦操作 右键菜单
        /// </summary>
        /// <param name="member">操作成员</param>
        public void AddConnectRightMenu(Member member)
        {
            // Without the TeacherMultiConnect permission no connect items are added, and only the
            // serialized permission list is logged.
            if (PermissionExtend.HasPermission(Const.PermissionList, PermissionType.TeacherMultiConnect))
            {
                LogHelper.Info("右键菜单连麦 member.ConnectStatus = " + member.ConnectStatus);
                // Items are only appended to rightMenu and it is never cleared here. Any status
                // not listed below adds nothing.
                switch (member.ConnectStatus)
                {
                    case ConnectStatus.None:
                    case ConnectStatus.CanConnect:
                    case ConnectStatus.Applying:
                    case ConnectStatus.Disallowed:
                        // Invite items are offered only to online members. An offline teacher
                        // hides the whole member menu, and an offline student simply gets no
                        // connect items.
                        if (member.IsOnline)
                        {
                            rightMenu.Add(new ControlModel.MenuItem { Header = "语音连麦", Tag = "RequestAudioConnect" });
                            rightMenu.Add(new ControlModel.MenuItem { Header = "视频连麦", Tag = "RequestVideoConnect" });
                        }
                        else if (member.Role == MemberRoles.Teacher)
                        {
                            MemberRightMenuDisplay = false; 
                        }
                        break;
                    // ApplyingAudio is the status StudentApplyConnect sets when a student raises a
                    // hand, so here the teacher sees accept items instead of invite items. The
                    // check is the same online check as above.
                    case ConnectStatus.ApplyingAudio:
                        if (member.IsOnline)
                        {
                            rightMenu.Add(new ControlModel.MenuItem { Header = "允许语音连麦", Tag = "AllowAudioConnect" });
                            rightMenu.Add(new ControlModel.MenuItem { Header = "允许视频连麦", Tag = "AllowVideoConnect" });
                        }
                        break;
                    // Allowed and live audio connections can only be ended.
                    case ConnectStatus.Allow:
                    case ConnectStatus.AudioConnecting:
                        rightMenu.Add(new ControlModel.MenuItem { Header = "结束连麦", Tag = "CloseConnect" });
                        break;
                }
            }
            else
            {
                LogHelper.Info("右键菜单无连麦" + Const.PermissionList.Serialize());
            }
        }
        /// <summary>
        /// Backing field for the throttle. Its default DateTime.MinValue lets the first click pass.
        /// </summary>
        private DateTime execRightMenuClickTime;
        DateTime ExecRightMenuClickTime//右键菜单操作 时间点
        {
            get
            {
                return execRightMenuClickTime;
            }
            set
            {
                // Change notification is raised only when the stored time really differs.
                if(DateTime.Equals(execRightMenuClickTime,value))
                    return;
                execRightMenuClickTime = value;
                OnPropertyChanged(nameof(ExecRightMenuClickTime));
            }
        }

        /// <summary>
        /// Teacher 执行单个连麦操作
        /// </summary>
        /// <param name="operation">连麦操作</param>
        /// <param name="member">单个成员数据</param>
        public void ExecConnectOperation(string operation, Member member)
        {
            if (member == null) { return; }

            // Students on the "share" or "h5" platforms cannot be invited. This check runs before
            // the throttle, so a refused attempt does not start the 3-second window.
            if (operation == "RequestAudioConnect" || operation == "RequestVideoConnect")
            {
                if (member.Plat == "share" || member.Plat == "h5")
                {
                    MainViewModel.GetInstance().ShowAlert("学员不在app中听课，请换个人连麦");
                    return;
                }
            }

            // Throttle across all operations. With a last click at 10:00:00, a click at 10:00:02
            // gives 2 ≤ 3 and is refused without moving the timestamp, while one at 10:00:04
            // passes.
            if ((DateTime.Now - ExecRightMenuClickTime).TotalSeconds <= 3)
            {
                MainViewModel.GetInstance().ShowToast("操作太频繁，请稍后再试");
                return;
            }
            // The timestamp is set before the quiz, capacity and cool-down checks. An operation
            // refused by any of those checks still blocks the next one for 3 seconds.
            ExecRightMenuClickTime = DateTime.Now;

            // Any connect operation is refused while a QUIZ whiteboard tab holds a question whose
            // publish status is InProgress and whose ExamCategory is 1.
            if (WhiteBoardListViewModel.GetInstance().tabList.Find(WhiteboardType.QUIZ).Any(w => w.BaseInfo!=null && w.BaseInfo.ToClassQuestion().PublishStatus == ExamPublishStatus.InProgress && w.BaseInfo.ToClassQuestion().ExamCategory == 1))
            {
                MainViewModel.GetInstance().ShowAlert("当前版本不支持同时连麦与口语评测");
                return;
            }

            if (operation == "RequestAudioConnect" || operation == "RequestVideoConnect")
            {
                // Capacity check. With MaxLinkMicCount 4 and four entries in ConnectList, 4 >= 4
                // refuses the invite.
                if (MultiConnectView.GetInstance().ConnectList.Count >= ConnectInfo.MaxLinkMicCount)
                {
                    MainViewModel.GetInstance().ShowToast($"已达到同时连麦最大上限“{ConnectInfo.MaxLinkMicCount}人”，不可加入其他学生");
                    return;
                }
                if (operation.Equals("RequestAudioConnect"))
                {
                    // The second argument is 0 when the menu was opened from the member list and 1
                    // otherwise. The same pattern repeats for every user action below.
                    if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMemberList))
                        UserActionManager.RightMenuInviteAudioConnectAction(member.ID, 0);
                    else
                        UserActionManager.RightMenuInviteAudioConnectAction(member.ID, 1);
                }
                else
                {
                    if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMemberList))
                        UserActionManager.RightMenuInviteVideoConnectAction(member.ID, 0);
                    else
                        UserActionManager.RightMenuInviteVideoConnectAction(member.ID, 1);
                }
                // The user action is already recorded at this point. The 5-second cool-down after
                // CloseConnect stamped ConnectEndTime only blocks the status change: ended 3
                // seconds ago means 3 < 5, so the invite is refused.
                if (member.ConnectEndTime != null)
                {
                    if ((DateTime.Now - Convert.ToDateTime(member.ConnectEndTime)).TotalSeconds < 5)
                    {
                        MainViewModel.GetInstance().ShowToast($"刚结束与该同学连麦，稍等一会或切换个同学试试吧");
                        return;
                    }
                }
                LogHelper.Info("IM操作：教师对单个学生发送连麦 " + operation + member.Name);
                // ConnectType is set on the member before SetConnectStatus, which receives it as
                // the requested type.
                member.ConnectType = operation == "RequestAudioConnect" ? ConnectType.Audio : ConnectType.Video;
                // The member moves to Applying. If the transition is accepted, it is broadcast
                // over IM, and the multi-connect window opens on this member with the Applying
                // state.
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.Applying, member.ConnectType))
                {
                    IMManager.SendMultiConnectBroadcastMsg();
                    ShowMultiConnectWindow(() => { MultiConnectView.GetInstance().SetConnectView(member.ID); MultiConnectView.GetInstance().UpdateConnecInfo(member.ID, ConnectStatus.Applying); });
                    // The invite dialog counts the student's 15 s to answer.
                    var dialog = ConnectInfoDialogViewModel.GetInstance().SetConnectUserInfo(member).SetConnectInfoType(ConnectInfoType.INVITE);
                    // A dialog that is already open is only refilled with this member, not shown a
                    // second time.
                    if (!dialog.IsActive) MainViewModel.GetInstance().windowManager.ShowWindow(dialog);
                }else
                {
                    // A refused transition shows the requested type and current status, so the
                    // blocked state can be read off the toast.
                    MainViewModel.GetInstance().ShowConnectToast($"不可邀请连麦：{member.ConnectType.ToString()} {member.ConnectStatus.ToString()} {member.ID} 4111");
                }
                Console.WriteLine("邀请 " + member.ID+" "+member.Name + " " + member.ConnectStatus.ToString() + " " + member.ConnectType.ToString());
            }
            else if (operation == "AllowAudioConnect" || operation == "AllowVideoConnect")
            {
                // Accepting a raised hand applies the same cool-down and capacity rules as
                // inviting, in the reverse order.
                if (member.ConnectEndTime != null)
                {
                    if ((DateTime.Now - Convert.ToDateTime(member.ConnectEndTime)).TotalSeconds < 5)
                    {
                        MainViewModel.GetInstance().ShowToast($"刚结束与该同学连麦，稍等一会或切换个同学试试吧");
                        return;
                    }
                }
                if (MultiConnectView.GetInstance().ConnectList.Count>=ConnectInfo.MaxLinkMicCount)
                {
                    MainViewModel.GetInstance().ShowToast($"已达到同时连麦最大上限“{ConnectInfo.MaxLinkMicCount}人”，不可加入其他学生");
                    return;
                }

                if (operation.Equals("AllowAudioConnect"))
                {
                    if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMemberList))
                        UserActionManager.RightMenuAllowAudioConnectAction(member.ID, 0);
                    else
                        UserActionManager.RightMenuAllowAudioConnectAction(member.ID, 1);
                }
                else
                {
                    if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMemberList))
                        UserActionManager.RightMenuAllowVideoConnectAction(member.ID, 0);
                    else
                        UserActionManager.RightMenuAllowVideoConnectAction(member.ID, 1);
                }
                LogHelper.Info("IM操作：教师允许学生的连麦请求 " + operation + member.Name);
                member.ConnectType = operation == "AllowAudioConnect" ? ConnectType.Audio : ConnectType.Video;
                // Allow is set directly, with no Applying step, since the student asked first.
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.Allow, member.ConnectType))
                {
                    IMManager.SendMultiConnectBroadcastMsg();
                    ShowMultiConnectWindow(() => { MultiConnectView.GetInstance().SetConnectView(member.ID); MultiConnectView.GetInstance().UpdateConnecInfo(member.ID, ConnectStatus.Allow); });
                }else
                {
                    MainViewModel.GetInstance().ShowConnectToast($"不可允许连麦：{member.ConnectType.ToString()} {member.ConnectStatus.ToString()} {member.ID} 4295");
                }
            }
            else if (operation == "CloseConnect")
            {
                LogHelper.Info("IM操作：教师关闭连麦 " + operation + member.Name);
                // Closing takes two transitions: first Disallowed with no type, which is
                // broadcast; then back to CanConnect. Only the second one hides the network
                // indicator, closes the reminder toast and marks the view Down.
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.Disallowed, ConnectType.None))
                {
                    IMManager.SendMultiConnectBroadcastMsg();
                }else
                {
                    MainViewModel.GetInstance().ShowConnectToast($"不可断开连麦：{member.ConnectType.ToString()} {member.ConnectStatus.ToString()} {member.ID} 4111");
                }
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.CanConnect, ConnectType.Video))
                {
                    member.IsNetworkQualityDisplay = false;
                    MainViewModel.GetInstance().CloseCloseableToast("连麦提醒");
                    MultiConnectView.GetInstance().UpdateConnecInfo(member.ID, ConnectStatus.Down);
                }
                
                // The user action and the ConnectEndTime stamp run whether or not either
                // transition was accepted.
                if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMemberList))
                    UserActionManager.RightMenuStopMicConnectAction(member.ID, 0);
                else
                    UserActionManager.RightMenuStopMicConnectAction(member.ID, 1);

                // Read by the request and allow branches for their 5-second cool-down.
                member.ConnectEndTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Student 申请连麦
        /// </summary>
        /// <param name="member">操作成员</param>
        /// <param name="msgData">消息内容</param>
        public void StudentApplyConnect(Member member, dynamic msgData)
        {
            if (msgData == null || member == null)
                return;
            // The isCancel value from the message decides the branch. When true, an already
            // allowed member is left untouched; otherwise the member returns to CanConnect and
            // loses the Raise status.
            if (msgData["actionData"]["isCancel"])
            {
                LogHelper.Info("学生举手 " + member.Name);
                if (member.ConnectStatus==ConnectStatus.Allow)
                {
                    return;
                }
                    
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.CanConnect, ConnectType.None))
                {
                    CancelMemberStatus(member, MemberStatus.Raise);
                }
            }
            else
            {
                LogHelper.Info("学生取消举手 " + member.Name);
                // When isCancel is false, the member moves to ApplyingAudio and gets the Raise
                // status, which drives the accept items in AddConnectRightMenu.
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.ApplyingAudio, ConnectType.None))
                {
                    SetMemberStatus(member, MemberStatus.Raise);
                }else
                {
                    MainViewModel.GetInstance().ShowConnectToast($"不可设置为申请连麦：{member.ConnectType.ToString()} {member.ConnectStatus.ToString()} {member.ID}");
                }
            }
        }

        /// <summary>
        /// Student 拒绝连麦
        /// </summary>
        /// <param name="member">操作成员</param>
        public void StudentRejectConnect(Member member)
        {
            LogHelper.Info("学生拒绝 " + member.Name);
            // The Reject marker is sent to the view, and the dialog switches to REJECT only when
            // it is showing this same member.
            if (ConnectInfo.SetConnectStatus(member, ConnectStatus.CanConnect, ConnectType.None))
            {
                MultiConnectView.GetInstance().UpdateConnecInfo(member.ID, ConnectStatus.Reject);
                if (ConnectInfoDialogViewModel.GetInstance().UserId == member.ID) ConnectInfoDialogViewModel.GetInstance().SetConnectInfoType(ConnectInfoType.REJECT);
                LogHelper.Info("IM消息：接收到学生拒绝连麦");
            }
        }

        /// <summary>
        /// 连麦回调-收到主路开启 ：音频
        /// </summary>
        public void OnUserAudioAvailable(List<KeyValue> retList)
        {
            // retList carries the callback's key/value pairs. available is converted with ToBool
            // before use.
            var userId = retList.FindValue("userId");
            var available = retList.FindValue("available").ToBool();
            Member member = null;
            if (RoomInfo.MemberDictionary.ContainsKey(userId))
            {
                member = RoomInfo.MemberDictionary[userId];
            }
            // A user missing from MemberDictionary who is not the teacher is rebuilt from the
            // nickname lookup through AddMember.
            if(member==null&& userId != RoomInfo.TeacherId)
            {
                // The nickname lookup waits, so the member is assigned before it is used below;
                // a user the lookup does not find is left alone.
                HttpRequest.getUserNickNames(new List<string> { userId }, (userInfos) =>
                {
                    foreach (var userInfo in userInfos)
                    {
                        if (userInfo.Key == userId)
                        {
                            member = AddMember(userInfo, true);
                        }

                        // This log line runs for every returned entry, not only the matching one.
                        LogHelper.Info("音频 成员为空 恢复成员信息成功" + userId + " " + available + " " + member.ConnectStatus + " " + member.ConnectType);
                    }
                });
                if (member == null) return;
                // A member restored this way is always treated as an audio connection.
                member.ConnectType = ConnectType.Audio;
            }
            if (available)
            {
                LogHelper.Info("主路音频触发 开"+retList.Serialize());
                // Arriving in CanConnect is only logged as a warning; the transition is still
                // attempted.
                if (member.ConnectStatus== ConnectStatus.CanConnect)
                {
                    LogHelper.Warn($"异常连麦状态 {member.Serialize()}");
                }
                // On an accepted AudioConnecting transition, the member gets Speak status, the
                // dialog is switched on the dispatcher, the teacher's mic is opened if it is
                // closed, and the view shows audio on.
                if (ConnectInfo.SetConnectStatus(member, ConnectStatus.AudioConnecting, member.ConnectType))
                {
                    SetMemberStatus(member, MemberStatus.Speak);
                    LogHelper.Info("连麦成功 " + retList.Serialize());
                    // The invited student answered: the invite dialog closes.
                    if (ConnectInfoDialogViewModel.GetInstance().UserId == member.ID) DispatcherManager.BeginInvoke(() => ConnectInfoDialogViewModel.GetInstance().SetConnectInfoType(ConnectInfoType.CONNECTING));
                    if (!MediaControlViewModel.GetInstance().IsOpenMic)
                        MediaControlViewModel.GetInstance().OpenMic();
                    ShowMultiConnectWindow(() => { MultiConnectView.GetInstance().UpdateConnecInfo(member.ID, ConnectStatus.AudioConnecting); MultiConnectView.GetInstance().AudioOn(member.ID); });
                }
                else if (ConnectInfo.Disconnects.Any(w => w.UserId == member.ID))
                {
                    MainViewModel.GetInstance().ShowConnectToast($"不可连接 已由老师断开连麦：{member.ConnectType.ToString()} {member.ConnectStatus.ToString()} {member.ID}");
                    TimerHelper.SetTimeOut(2, () => { ConnectInfo.SetConnectStatus(member, ConnectStatus.CanConnect, ConnectType.None); IMManager.SendMultiConnectBroadcastMsg(); });
                }
                else
                {
                    MainViewModel.GetInstance().ShowConnectToast($"音频回调异常 ：{member.ConnectType.ToString()} {member.ConnectStatus.ToString()} {member.ID}");
                    TimerHelper.SetTimeOut(2, () => { ConnectInfo.SetConnectStatus(member, ConnectStatus.CanConnect, ConnectType.None); IMManager.SendMultiConnectBroadcastMsg(); });
                }
            }
            else
            {
                // Audio off only updates the view and closes the reminder toast; the member's
                // connect status is not changed here.
                LogHelper.Info("主路音频触发 关"+retList.Serialize());
                MultiConnectView.GetInstance().AudioOff(member.ID);
                MainViewModel.GetInstance().CloseCloseableToast("连麦提醒");
            }
        }
    }
}
