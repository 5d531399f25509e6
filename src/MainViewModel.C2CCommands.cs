/*
 * Handles incoming custom messages. The JSON in the "msg" entry is parsed, and the sender is
 * looked up first among joined members and then in the pending temp list. Messages for a different
 * room are discarded. The command string in actionData.ext then selects a case, and each case
 * hands off to a singleton view model (communication, exam, pending list or connect dialog) or
 * shows a toast on the dispatcher. Any failure is logged together with the whole input list.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using ControlModel;

namespace CaltaTo.Pages
{
    public partial class MainViewModel : Conductor<IScreen>
    {
        /// <summary>
        /// 自定义消息回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICRecvCustomMessage(List<KeyValue> retList)
        {
            // Messages that arrive while IsInit is true are dropped, not queued for later.
            if (IsInit) return;
            // Any exception here is caught and logged below, including one thrown when a case
            // reads a key the dynamic payload lacks.
            try
            {
                // 发送者id
                string userId = retList.FindValue("identifier");

                // Dynamic access lets each case read nested actionData fields by key; a null parse
                // result ends handling.
                dynamic msgDic = JsonConverter.ToDictionary(retList.FindValue("msg"));
                if (msgDic == null) return;

                // 发送者在已加入名单找不到，去申请列表找
                var member = RoomInfo.MemberDictionary.GetMember(retList.FindValue("identifier"));
                // The fallback covers senders not yet in MemberDictionary, and member can still be
                // null afterwards, so some cases check it before use.
                if (member == null)
                {
                    member = RoomInfo.MemberTempList.Where(w => w.ID == retList.FindValue("identifier")).FirstOrDefault();
                }

                // This room check runs only when the raw msg text contains "roomId", so payloads
                // without it are handled for any room; for example, roomId "A" against RoomNo "B"
                // returns here.
                if (retList.FindValue("msg").Contains("roomId") && msgDic["actionData"]["roomId"] != RoomInfo.RoomNo) return;

                // An ext value that matches no case falls through the switch and is ignored.
                string extVal = msgDic["actionData"]["ext"] as string;
                switch (extVal)
                {
                    case "CMD$V1$INVITE_MIC":
                        {
                            // Only a rejected invite produces UI; when isReject is false this case
                            // does nothing.
                            if (msgDic["actionData"]["isReject"])
                            {
                                // 被拒绝连麦
                                DispatcherManager.BeginInvoke(new Action(() =>
                                {
                                    // This runs on the dispatcher at Send priority because it
                                    // touches windows; it closes MessageWindow first, then shows
                                    // the toast naming the sender.
                                    CloseWindow("MessageWindow");

                                    var msgBoxInfo = new MessageBoxInfo()
                                    {
                                        MessageType = MessageType.Toast,
                                        ShowText = $"[{member?.Name}]拒绝了连麦",
                                    };
                                    _ = windowManager.ShowDialog(new MessageViewModel(msgBoxInfo));
                                }), DispatcherPriority.Send);
                            }
                        }
                        break;
                    case "CMD$V1$APPLY_FOR_MULTI_CONNECT":
                        {
                            // 添加学生
                            if (member == null)
                            {
                                HttpRequest.getUserNickNames(new List<string> { userId }, (List<KeyValue> userInfos) =>
                                {
                                    foreach (var userInfo in userInfos)
                                    {
                                        // Only the returned entry matching the sender is added;
                                        // the next line's indexer depends on AddMember having
                                        // placed that ID in MemberDictionary.
                                        if (userInfo.Key == userId)
                                        {
                                            CommunicateViewModel.GetInstance().AddMember(userInfo, true);
                                            member = RoomInfo.MemberDictionary[userId];
                                            member.Tag = MemberTagType.RequestMic;
                                            member.SetConnectStatus(ConnectStatus.Ready, ConnectType.None);
                                        }
                                    }
                                });
                            }
                            CommunicateViewModel.GetInstance().StudentApplyConnect(member, msgDic);
                        }
                        break;
                    case "CMD$V1$REJECT_MULTI_CONNECT_INVITE":
                        {
                            CommunicateViewModel.GetInstance().StudentRejectConnect(member);
                        }
                        break;
                    case "CMD$V1$CONNECTION_EXCEPTION":
                        {
                            // 连麦异常
                            if (member == null) break;

                            // The raw msg text is logged so the failure reason sent by the student
                            // is kept.
                            LogHelper.Info($"学生 {member?.ID}-{member?.Name} 打开/关闭麦克失败 原因：{retList.FindValue("msg")}");

                            // 关闭麦克
                            member.SetConnectStatus(ConnectStatus.None, member.ConnectType);

                            string exceptionType = msgDic["actionData"]["exceptionType"] as string;
                            // Connect and Disconnect each map to their own toast; any other
                            // exception type is only logged, and the member's status is reset
                            // either way.
                            switch (exceptionType)
                            {
                                case "Connect":
                                    ShowToast($"学生{member?.Name}未授权摄像头或麦克风权限，请换个学生试试");
                                    break;
                                case "Disconnect":
                                    ShowToast($"学生{member?.Name}关闭麦克或摄像头失败，请重新连麦");
                                    break;
                                default:
                                    Utils.Logger.LogHelper.Error("学生连麦异常 异常类型：" + msgDic["actionData"]["exceptionType"]);
                                    break;
                            }

                            // 中断连麦时长
                            ConnectInfoDialogViewModel.GetInstance().RemainTime = 14;
                        }
                        break;
                    case "CMD$V1$CANCEL_FOR_MIC":
                        // 取消连麦
                        CommunicateViewModel.GetInstance().CancelMemberStatus(member, member.Status);
                        break;
                    case "CMD$V1$CHANGE_C2C_BAN_SPEECH":
                        {
                            // Convert.ToBoolean accepts either a bool or a string value from the
                            // payload; this case takes no further action in this method.
                            if (!Convert.ToBoolean(msgDic["actionData"]["isC2CBan"])) return;
                        }
                        break;
                    case "CMD$V1$USER_OFFLINE":
                        {
                            // The user to mark offline comes from the payload, not from the sender
                            // identifier.
                            string offlineUserId = (string)msgDic["actionData"]["userId"];
                            CommunicateViewModel.GetInstance().StudentOffline(offlineUserId);
                        }
                        break;
                    #region 习题讲评
                    case "CMD$V1$TEACHER_JOIN_QUESTION":
                        ExamViewModel.GetInstance().OnStudentJoinQuestion();
                        break;
                    case "CMD$V1$STUDENT_SEND_ANSWERS":
                        // 学生提交表单数据
                        ExamViewModel.GetInstance().OnGetStudentAnswer(msgDic);
                        break;
                    #endregion
                    case "CMD$V1$USER_STATE_CHANGE":
                        {
                            // 在线名单变化回调
                            string userInfo = (string)msgDic["actionData"]["userInfo"];
                            // userInfo is a JSON string nested inside the payload, so it is
                            // deserialized a second time into OnlineMember; the change type is
                            // passed through unparsed.
                            var onlineMember = JsonConverter.Deserialize<OnlineMember>(userInfo);
                            CommunicateViewModel.GetInstance().OnMemberOnlineStatusChange(onlineMember, msgDic["actionData"]["type"]);
                        }
                        break;
                    case "CMD$V1$OFFLINE_MSG_PROCESSED":
                        // 断线重连成功后收到的消息已经处理
                        PendingListViewModel.GetInstance().SyncOfflineStudentList(msgDic["actionData"]["studentInfo"]["userId"]);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The full input list is serialized in front of the exception text, so the failing
                // message can be reproduced from the log.
                LogHelper.Error($"{JsonConverter.Serialize(retList)}{ex.ToString()}");
            }
        }
    }
}
