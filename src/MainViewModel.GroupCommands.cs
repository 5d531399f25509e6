/*
 * Routes custom group IM messages from the TIC SDK to the classroom view models. The handler reads
 * the "msg" entry as a dynamic dictionary and drops repeats by bizMsgId using the shared
 * ConnectUserList.BizMsgIdList. It then switches on actionData.ext to update chat, mic,
 * lock-screen or class-start state, or to end the session. Leaving the class runs as a callback
 * chain: quit classroom, log out, uninitialise TIC, then ExecExit. Any exception during parsing or
 * dispatch is logged and swallowed.
 */
using ControlModel;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Microsoft.Win32;
using Sentry;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CaltaTo.Pages
{
    public partial class MainViewModel : Conductor<IScreen>
    {

        /// <summary>
        /// 接收到群组自定义消息
        /// </summary>
        public void OnTICRecvGroupCustomMessage(List<KeyValue> retList)
        {
            // While IsInit is true, every incoming group message is dropped before it is logged or
            // parsed.
            if (IsInit) return;

            LogHelper.Info($"IM消息：接收到群组自定义消息 {JsonConverter.Serialize(retList)}");
            string userId = string.Empty;

            try
            {
                dynamic message = retList.FindValue("msg").ToDictionary();
                if (DynamicUtil.IsPropertyExist(message, "bizMsgId"))
                {
                    // A null bizMsgId becomes 0. Only positive ids are checked for duplicates, so
                    // messages with an id of 0 or below are always dispatched.
                    long bizMsgId = message["bizMsgId"] ?? 0;
                    if (bizMsgId > 0)
                    {
                        // The id set is shared through ConnectUserList. When id 42 arrives twice,
                        // the first copy is recorded by TryAdd and dispatched; the second returns
                        // here and does nothing.
                        if (ConnectUserList.BizMsgIdList.ContainsKey(bizMsgId))
                        {
                            return;
                        }
                        ConnectUserList.BizMsgIdList.TryAdd(bizMsgId, bizMsgId);
                    }
                }

                // The ext string selects the handler. Values with no case fall through to default,
                // which only logs a warning.
                switch (Convert.ToString(message["actionData"]["ext"]))
                {
                    // Survey commands are accepted but deliberately do nothing.
                    case "CMD$V1$QUESTIONNAIRE_SURVEY"://问卷
                        break;

                    case "CMD$V1$BAN_SPEECH_STUDENT_INFO"://禁言                        
                        // The userId, userName and status fields are read from actionData and
                        // passed unchanged to OnStudentBanSpeech.
                        userId = message["actionData"]["userId"];
                        string userName = message["actionData"]["userName"];
                        bool status = message["actionData"]["status"];
                        CommunicateViewModel.GetInstance().OnStudentBanSpeech(userId, userName, status);
                        break;

                    case "CMD$V1$CONNECT_MIC_STUDENT_INFO": //连麦
                        CommunicateViewModel.GetInstance().OnSyncConnectInfo(message);
                        break;
                    case "CMD$V1$BAN_SPEECH_GROUP":
                        // The isGroupBan value is handed over as-is, without conversion.
                        CommunicateViewModel.GetInstance().OnGroupShutup(message["actionData"]["isGroupBan"]);
                        break;
                    case "CMD$V1$MESSAGECLEAR"://清空消息
                        CommunicateViewModel.GetInstance().OnClearMsg();
                        break;
                    case "CMD$V1$CLASSEXIT":
                        // Each step starts only inside the previous step's callback, so the order
                        // is fixed. ExecExit(false) runs whether uninit succeeds or fails. If
                        // logout fails, uninit is skipped and ExecExit(false) runs directly.
                        // Exceptions thrown while starting the chain are swallowed here and never
                        // reach the outer log.
                        try
                        {
                            SdkManager.QuitClassroom(() =>
                            {
                                SdkManager.Logout((ticModule, errCode, errMsg) =>
                                {
                                    if (errCode == 0)
                                    {
                                        LogHelper.Info("登出成功");
                                        TICWrapper.UninitTIC((b, d, e) =>
                                        {
                                            if (d == 0)
                                            {
                                                LogHelper.Info("反初始化成功");
                                            }
                                            else
                                            {
                                                LogHelper.Error($"反初始化失败 {d} {e}");
                                            }
                                            ExecExit(false);
                                        });
                                    }
                                    else
                                    {
                                        LogHelper.Error($"登出失败 {errCode} {errMsg}");
                                        ExecExit(false);
                                    }
                                });
                            });
                        }
                        catch
                        {
                        }
                        break;
                    case "CMD$V1$SCREENLOCK_ON"://锁屏开
                        // The flag and the label text are both set before UpdateLockScreenUI is
                        // called.
                        RoomInfo.IsLockScreen = true;
                        InteractionViewModel.GetInstance().LockScreen = "开启锁屏";
                        InteractionViewModel.GetInstance().UpdateLockScreenUI();
                        break;
                    case "CMD$V1$SCREENLOCK_OFF"://锁屏关
                        RoomInfo.IsLockScreen = false;
                        InteractionViewModel.GetInstance().LockScreen = "关闭锁屏";
                        InteractionViewModel.GetInstance().UpdateLockScreenUI();
                        break;
                    case "CMD$V1$CONNECT_BROADCAST":
                        CommunicateViewModel.GetInstance().OnRecvConnectBroadcast(message);
                        break;
                    case "CMD$V1$CLASSON"://上课
                        // On class start, the record status is set to PLAY, the start hint's Tag
                        // is cleared and the hint is closed, and the status hint is hidden.
                        WhiteBoardViewModel.GetInstance().RecordStatus = RecordStatus.PLAY;
                        WhiteBoardView.GetInstance().StartClassHint.Tag = "";
                        WhiteBoardView.GetInstance().StartClassHint.IsOpen = false;
                        ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
                        break;
                    case "CMD$V1$CLEANMSG":

                        // The whole message list is emptied, then a single system notice tagged
                        // "History" is added under the current RoomInfo.UserId.
                        CommunicateViewModel.GetInstance().msgList.Clear();
                        CommunicateViewModel.GetInstance().msgList.AddMsg(new Message()
                        {
                            Tag = "History",
                            MsgType = MsgType.TXT,
                            UserId = RoomInfo.UserId,
                            SubText = "系统提示：系统监测到存在敏感词，已对直播间消息进行清空",
                        });
                        break;
                    case "CMD$V1$WITHDRAW"://撤回
                        // actionData.msgSeq is enumerated. For each sequence number, the first
                        // message whose MsgSeq matches is passed to Remove.
                        foreach (var msgSeq in message["actionData"]["msgSeq"])
                        {
                            CommunicateViewModel.GetInstance().msgList.Remove(
                                CommunicateViewModel.GetInstance().msgList.Where(w => w.MsgSeq == msgSeq).FirstOrDefault());
                        }
                        break;
                    default:
                        LogHelper.Warn("OnTICRecvGroupCustomMessage 没有匹配到协议号：" + message["actionData"]["ext"]);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is written to the log, and
                // the message is discarded.
                LogHelper.Error($"OnTICRecvGroupCustomMessage Exception = {ex.ToString()}");
            }
        }
    }
}
