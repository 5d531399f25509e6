/*
 * Handles the teacher's right-click menu on the classroom communication screen. MenuClick reads
 * the clicked button's Tag and runs the matching action: pin, mute, withdraw, reply, clear,
 * audio/video connection or coin award. Each action targets either the selected member
 * (memberSelectItem) or the author of the selected chat message (msgSelectItem). Most actions send
 * an IM message through IMManager and update local state, and some also call HttpRequest. Any
 * exception is shown as an alert dialog, and the menu popup is closed after the try block. The
 * file also holds the countdown behind a timer handler that drops a pending mic wait, and the
 * confirm-then-toggle flow for group-wide mute.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Message = CaltaTo.Model.Message;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel : Screen
    {
        /// <summary>
        /// Runs only when e.OriginalSource is a Button. Any other source leaves b null, so reading
        /// b.Tag throws inside the try and the user sees the error dialog.
        /// </summary>
        public void MenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hides the member menu before the action runs, so it is hidden on every path,
                // including a tag that matches no case.
                MemberRightMenuDisplay = false;

                Button b = e.OriginalSource as Button;
                var RightMenuType = b.Tag.ToString();
                switch (RightMenuType)
                {
                    case "Top":
                        if (memberSelectItem != null)
                        {
                            LogHelper.Info("互动操作：置顶学生 " + memberSelectItem.Name);
                            SetMemberStatus(memberSelectItem, MemberStatus.Top);
                        }
                        break;

                    case "CancelTop":
                        if (memberSelectItem != null)
                        {
                            LogHelper.Info("互动操作：取消学生置顶 " + memberSelectItem.Name);
                            CancelMemberStatus(memberSelectItem, MemberStatus.Top);
                        }
                        break;

                    case "Shutup":
                        if (memberSelectItem != null)
                        {
                            // The teacher and any id in Const.AssistantList cannot be muted. The
                            // cancel case has no such check.
                            if (memberSelectItem.ID != RoomInfo.TeacherId && !Const.AssistantList.ContainsKey(memberSelectItem.ID))
                            {
                                // Muting is three steps in order: broadcast over IM, send the
                                // student info with the flag set to true, then update locally.
                                // MemberShutup takes no on/off flag in either the mute or the
                                // cancel case.
                                IMManager.SendShutupImMsg(memberSelectItem.ID, true);
                                IMManager.SendingShutupStudentInfo(memberSelectItem.ID, memberSelectItem.Name, true);
                                MemberShutup(memberSelectItem.ID, memberSelectItem.Name);
                            }
                        }
                        break;

                    case "CancelShutup":
                        if (memberSelectItem != null)
                        {
                            IMManager.SendShutupImMsg(memberSelectItem.ID, false);
                            IMManager.SendingShutupStudentInfo(memberSelectItem.ID, memberSelectItem.Name, false);
                            MemberShutup(memberSelectItem.ID, memberSelectItem.Name);
                        }
                        break;

                    case "MsgShutup":
                        // The "Msg" cases read msgSelectItem without a null check, so they need a
                        // chat message to be selected when the menu opens.
                        if (msgSelectItem.UserId != RoomInfo.TeacherId && !Const.AssistantList.ContainsKey(msgSelectItem.UserId))
                        {
                            IMManager.SendShutupImMsg(msgSelectItem.UserId, true);
                            IMManager.SendingShutupStudentInfo(msgSelectItem.UserId, msgSelectItem.UserName, true);
                            MemberShutup(msgSelectItem.UserId, msgSelectItem.UserName);
                        }
                        break;

                    case "MsgCancelShutup":
                        IMManager.SendShutupImMsg(msgSelectItem.UserId, false);
                        IMManager.SendingShutupStudentInfo(msgSelectItem.UserId, msgSelectItem.UserName, false);
                        MemberShutup(msgSelectItem.UserId, msgSelectItem.UserName);
                        break;

                    case "WithDrawMsg":
                        // The sequence is parsed before anything is sent or removed. A non-numeric
                        // MsgSeq throws here and leaves both lists and the server untouched.
                        int sequence = int.Parse(msgSelectItem.MsgSeq);
                        IMManager.SendWithDrawMsg(new List<string>() { msgSelectItem.MsgSeq }, new List<string>() { msgSelectItem.MsgUniqueId });
                        LogHelper.Info(string.Format("撤回 {0} 聊天内容：{1}", msgSelectItem.UserName, msgSelectItem.SubText));
                        // The message is removed from the chat dialog's list and from this view's
                        // list so both displays drop it. The server is then told the numeric
                        // sequence.
                        ChatDialogViewModel.GetInstance().msgList.Remove(msgSelectItem);
                        msgList.Remove(msgSelectItem);
                        HttpRequest.WithDrawMsg(sequence);
                        break;

                    case "GroupShutup":
                        GroupShutup();
                        break;

                    case "ReplyMsg":
                        if (msgSelectItem != null)
                        {
                            // Builds a quote prefix in the input box. For Text "Ann:" and SubText
                            // "hi" it yields "\"Ann:hi\n>> ". The cast works only when the
                            // selected item is a ControlModel.ListBoxItem.
                            chatMsg = $"\"{((ControlModel.ListBoxItem)msgSelectItem).Text}{msgSelectItem.SubText}\n>> ";
                            SetChatFocus(true);
                        }
                        break;

                    case "ClearMsg":
                        ClearMsg();
                        break;

                    case "RequestAudioConnect":
                    case "RequestVideoConnect":
                    case "CloseConnect":
                    case "AllowAudioConnect":
                    case "AllowVideoConnect":
                        // The target depends on which list opened the menu. From the message list,
                        // the author is looked up in RoomInfo.MemberDictionary and must be online;
                        // otherwise an alert is shown and the break leaves the switch. From the
                        // member list, memberSelectItem is passed with no online check.
                        if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMessageList))
                        {
                            Member member = MemberListExtend.GetMember(RoomInfo.MemberDictionary, msgSelectItem.UserId);
                            if (member == null || !member.IsOnline)
                            {
                                var main = MainViewModel.GetInstance();
                                main.ShowAlert("该学生已离线，请与其他学生连麦");
                                break;
                            }

                            // The tag string is passed on so ExecConnectOperation picks the
                            // operation; it equals RightMenuType.
                            ExecConnectOperation(b.Tag.ToString(), member);
                        }
                        else
                        {
                            ExecConnectOperation(b.Tag.ToString(), memberSelectItem);
                        }

                        break;

                    case "AddZXCoin":
                        // The award target comes from the selected message's author or from the
                        // selected member, chosen the same way as for connection actions.
                        string awardUserId = string.Empty;
                        string awardUserName = string.Empty;

                        if (RightMenuClickType.Equals(TeacherClientRightMenuClickType.SelectMessageList))
                        {
                            awardUserId = msgSelectItem.UserId;
                            awardUserName = msgSelectItem.UserName;
                            MemberListExtend.GetMember(RoomInfo.MemberDictionary, awardUserId);
                        }
                        else
                        {
                            awardUserId = memberSelectItem.ID;
                            awardUserName = memberSelectItem.Name;
                        }

                        // The callback gets a success flag and a dynamic result. result.code picks
                        // the branch, and msg, integral and teacherSendCnt are read as strings.
                        HttpRequest.AwardStudentZXCoin(delegate (bool isSucc, dynamic retData)
                        {
                            if (isSucc)
                            {
                                string code = retData["result"]["code"];
                                string text = retData["result"]["msg"];
                                string usedCnt = retData["result"]["integral"];
                                string surplus = retData["result"]["teacherSendCnt"];

                                switch (code)
                                {
                                    // Code "1" records the award, broadcasts it with the server's
                                    // text, adds a local alert and refreshes the message list on
                                    // the dispatcher.
                                    case "1":
                                        UserActionManager.AwardZXCoinAction(awardUserId);
                                        IMManager.SendAwardZXCoinMsg(awardUserName, awardUserId, text, usedCnt, surplus);
                                        AddMessage(new Message()
                                        {
                                            SubText = text,
                                            MsgType = MsgType.Alert,
                                            UserId = RoomInfo.TeacherId
                                        });
                                        DispatcherManager.BeginInvoke(new Action(() => { MessegeSourceUpdated(true); }), DispatcherPriority.Normal);
                                        break;

                                    // Code "2" does the same steps as "1", but it broadcasts a
                                    // locally built sentence instead of the server text. It also
                                    // shows a fixed reminder toast that closes itself after a
                                    // timeout.
                                    case "2":
                                        UserActionManager.AwardZXCoinAction(awardUserId);
                                        text = RoomInfo.UserName + "大手一挥，给" + awardUserName + "奖励了智学币！";
                                        IMManager.SendAwardZXCoinMsg(awardUserName, awardUserId, text, usedCnt, surplus);
                                        AddMessage(new Message()
                                        {
                                            SubText = text,
                                            MsgType = MsgType.Alert,
                                            UserId = RoomInfo.TeacherId
                                        });

                                        MainViewModel main = MainViewModel.GetInstance();
                                        main.ShowCloseableToast("本节课还可赠送智学币剩余数量：10", "赠送智学币剩余数量提醒");
                                        // The toast is closed by its title, so the title passed to
                                        // ShowCloseableToast and CloseCloseableToast must match
                                        // exactly. The UI work goes through the dispatcher.
                                        TimerHelper.SetTimeOut(3, delegate ()
                                        {
                                            DispatcherManager.BeginInvoke(new Action(() =>
                                            {
                                                main.CloseCloseableToast("赠送智学币剩余数量提醒");
                                                MessegeSourceUpdated(true);
                                            }), DispatcherPriority.Normal);
                                        });
                                        break;

                                    // Codes "3" to "10" only show and log the server's text; no
                                    // award is recorded or broadcast. Codes not listed do nothing.
                                    case "3":
                                    case "4":
                                    case "5":
                                    case "6":
                                    case "7":
                                    case "8":
                                    case "9":
                                    case "10":
                                        MainViewModel mainView = MainViewModel.GetInstance();
                                        mainView.ShowCloseableToast(text, "赠送智学币异常提醒");
                                        TimerHelper.SetTimeOut(3, delegate ()
                                        {
                                            DispatcherManager.BeginInvoke(new Action(() => { mainView.CloseCloseableToast("赠送智学币异常提醒"); }), DispatcherPriority.Normal);
                                        });
                                        LogHelper.Info("赠送智学币异常：" + text);
                                        break;
                                }

                            }
                            else
                            {
                                // When the request fails, a generic toast with the same
                                // self-closing pattern is shown and an error is logged.
                                MainViewModel mainView = MainViewModel.GetInstance();
                                mainView.ShowCloseableToast("赠送智学币请求失败，非法用户操作或参数不合法", "赠送智学币请求失败提醒");
                                TimerHelper.SetTimeOut(3, delegate ()
                                {
                                    DispatcherManager.BeginInvoke(new Action(() => { mainView.CloseCloseableToast("赠送智学币请求失败提醒"); }), DispatcherPriority.Normal);
                                });
                                LogHelper.Error("赠送智学币请求失败，非法用户操作或参数不合法");
                            }
                        }, awardUserId);

                        break;
                }
            }
            catch (Exception ex)
            {
                // The error dialog is queued on the dispatcher and shows the exception message
                // with a single close button.
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    MainViewModel model = MainViewModel.GetInstance();
                    MessageViewModel _vm = new MessageViewModel(new MessageBoxInfo()
                    {
                        MessageType = MessageType.Alert,
                        ShowText = $"执行操作发生错误:{ex.Message.ToString()}",
                        OkText = "关闭",
                    });

                    model.windowManager.ShowDialog(_vm);
                }), DispatcherPriority.Normal);
            }

            // Runs after the try/catch, so the view's RightMenu popup closes both after a
            // completed action and after a caught error.
            CommunicateView.GetInstance().RightMenu.IsOpen = false;
        }

        /// <summary>
        /// Countdown for WaitConnectMic. The property raises a change notification only when the
        /// value actually changes.
        /// </summary>
        private int waitMicTime;
        private int WaitMicTime
        {
            get { return waitMicTime; }
            set
            {
                if (waitMicTime != value)
                {
                    waitMicTime = value;
                    OnPropertyChanged("WaitMicTime");
                }
            }
        }

        /// <summary>
        /// Attached to the main timer's Elapsed event. The post-decrement compares the old value,
        /// so a count of 5 fires on the sixth tick (5,4,3,2,1, then 0 matches and becomes -1). If
        /// no student is waiting at that point, the count stays below zero and later ticks keep
        /// decrementing it without matching zero.
        /// </summary>
        private void WaitConnectMic(object sender, EventArgs e)
        {
            if (WaitMicTime-- == 0)
            {
                // Only the first waiting student in NormalStudentList is handled per match.
                Member waitMemberSelectItem = NormalStudentList.Where(w => w.IsWaitMic).FirstOrDefault();

                if (waitMemberSelectItem != null)
                {
                    // Clears the wait flag, tells the student to close the mic, reverts the
                    // member's current status and re-broadcasts whether mic requests are allowed.
                    // It then detaches this handler and resets the count to 5 for the next wait.
                    waitMemberSelectItem.IsWaitMic = false;
                    IMManager.SendingCloseMicMsg(waitMemberSelectItem.ID);
                    CancelMemberStatus(waitMemberSelectItem, waitMemberSelectItem.Status);
                    IMManager.SendAllowRequestMicMsg(ConnectInfo.IsAllowConnect);
                    MainViewModel.GetInstance().timer.Elapsed -= WaitConnectMic;
                    WaitMicTime = 5;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before toggling group-wide mute. The dialog text and Temp hold the
        /// state at the time the dialog opened.
        /// </summary>
        public void GroupShutup()
        {
            MessageBoxInfo info = new MessageBoxInfo()
            {
                MessageType = MessageType.Confirm,
                ShowText = $"确定要{(IsGroupBanSpeech ? "关闭" : "开启")}全员禁言吗？",
                OkText = "确定",
                Temp = IsGroupBanSpeech.ToString()
            };
            MainViewModel model = MainViewModel.GetInstance();
            MessageViewModel _vm = new MessageViewModel(
            info, delegate ()
            {
                // If IsGroupBanSpeech changed while the dialog was open, the confirmation is stale
                // and nothing is done.
                if (IsGroupBanSpeech != info.Temp.ToBool())
                {
                    return;
                }
                Message addMsg = new Message();
                addMsg.MsgType = MsgType.System;
                addMsg.UserId = RoomInfo.UserId;
                if (!IsGroupBanSpeech)
                {
                    addMsg.SubText = "全员禁言已开启";

                    // The HTTP call runs on the thread pool without being awaited, at the same
                    // time as the IM send below. Its outcome is not checked.
                    Task.Run(() =>
                    {
                        HttpRequest.SetUserShutup("GroupShutup", RoomInfo.TeacherId, "");
                        addMsg.SubText = "全员禁言已开启";
                        LogHelper.Info("IM消息：全员禁言已开启");
                    });
                }
                else
                {
                    addMsg.SubText = "全员禁言已关闭";

                    Task.Run(() =>
                    {
                        HttpRequest.SetUserShutup("CancelGroupShutup", RoomInfo.TeacherId, "");
                        addMsg.SubText = "全员禁言已关闭";
                        LogHelper.Info("IM消息：全员禁言已关闭");
                    });
                }

                // Sends the new state, the opposite of the current one. IsGroupBanSpeech flips
                // only in the IM callback on the dispatcher, together with adding the system
                // message, so it keeps the old value until that callback runs.
                IMManager.SendGroupShutupImMsg(!IsGroupBanSpeech, delegate ()
                {
                    DispatcherManager.BeginInvoke(new Action(() => { AddMessage(addMsg); IsGroupBanSpeech = !IsGroupBanSpeech; MessegeSourceUpdated(true); }), DispatcherPriority.Normal);
                });
            }, null);

            // Shows the confirmation modally. The delegate above runs only when the user confirms.
            model.windowManager.ShowDialog(_vm);
        }
    }
}
