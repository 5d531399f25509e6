/*
 * Builds and sends the classroom's IM traffic. Chat text goes straight to
 * SdkManager.SendGroupText, while every command method picks an ext constant and a field
 * dictionary and hands them to SendGroup (the whole group) or SendC2C (one user). Both of those
 * call BuildCommand, which wraps the fields under actionData together with ext and RoomInfo.RoomNo
 * and serializes the result. Values from RoomInfo, ConnectInfo and Const.AssistantList are read
 * when a message is sent, not cached. A failed send is only logged, except where SendGroup is
 * given an onSent callback, which runs only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The classroom's IM: chat, and the custom commands the teacher sends to the group or to one
    /// user. A command is JSON {"actionData": {"ext": "CMD$V1$...", "roomId": room number, ...}},
    /// the shape in which MainViewModel.OnTICRecvGroupCustomMessage (group) and
    /// OnTICRecvCustomMessage (one-to-one) read incoming ones.
    /// </summary>
    public static class IMManager
    {
        /// <summary>
        /// Each constant is the ext value written into actionData. QuestionnaireSurvey, LightMSC
        /// and Vote each serve both the start and the end of an activity, and the isStart field
        /// tells the two apart.
        /// </summary>
        private const string BanSpeechStudentInfo = "CMD$V1$BAN_SPEECH_STUDENT_INFO";
        private const string BanSpeechGroup = "CMD$V1$BAN_SPEECH_GROUP";
        private const string C2CBanSpeech = "CMD$V1$CHANGE_C2C_BAN_SPEECH";
        private const string MessageClear = "CMD$V1$MESSAGECLEAR";
        private const string Withdraw = "CMD$V1$WITHDRAW";
        private const string ClassExit = "CMD$V1$CLASSEXIT";
        private const string ConnectBroadcast = "CMD$V1$CONNECT_BROADCAST";
        private const string QuestionnaireSurvey = "CMD$V1$QUESTIONNAIRE_SURVEY";
        private const string OfflineMsgProcessed = "CMD$V1$OFFLINE_MSG_PROCESSED";
        private const string SwitchConnection = "CMD$V1$SWITCH_CONNECTION";
        private const string MultiConnectAllowance = "CMD$V1$MULTI_CONNECT_ALLOWANCE";
        private const string AllowRequestMic = "CMD$V1$ALLOW_REQUEST_MIC";
        private const string CloseMic = "CMD$V1$CLOSE_MIC";
        private const string CloseAllConnect = "CMD$V1$CLOSE_ALL_CONNECT";
        private const string TeacherLeaveRoom = "CMD$V1$TEACHER_LEAVE_ROOM";
        private const string AwardZXCoin = "CMD$V1$AWARD_ZXCOIN";
        private const string RedPacket = "CMD$V1$RED_PACKET";
        private const string PublishQuestion = "CMD$V1$PUBLISH_QUESTION";
        private const string OverQuestion = "CMD$V1$OVER_QUESTION";
        private const string ShowRank = "CMD$V1$SHOW_RANK";
        private const string MultiExam = "CMD$V1$MULTI_EXAM";
        private const string StandardCoursewareExam = "CMD$V1$STANDARD_COURSEWARE_EXAM";
        private const string TestPaper = "CMD$V1$TEST_PAPER";
        private const string CallOver = "CMD$V1$CALLOVER";
        private const string CallOverTimeOut = "CMD$V1$CALLOVER_TIMEOUT";
        private const string LightMSC = "CMD$V1$LIGHT_MSC";
        private const string SmallClassPK = "CMD$V1$SMALL_CLASS_PK";
        private const string Vote = "CMD$V1$VOTE";
        private const string AiStudyStart = "CMD$V1$AI_STUDY_START";

        #region 聊天
        /// <summary>Sends a chat line to the group; the callback gets the result, and the sender echoes it.</summary>
        public static void SendGroupTextMsg(string msg, Action<int, string, string> callback)
        {
            // The SDK reports code 0 on success. Any other code is logged, but the caller's
            // callback runs in both cases, so the caller must check the code itself.
            SdkManager.SendGroupText(msg, (code, desc, content) =>
            {
                if (code != 0)
                {
                    LogHelper.Error(string.Format("IM消息：发送群消息失败 {0} {1}", code, desc));
                }
                callback?.Invoke(code, desc, content);
            });
        }

        /// <summary>Tells the group to take back the messages with these sequence numbers.</summary>
        public static void SendWithDrawMsg(List<string> msgSeqs, List<string> msgUniqueIds)
        {
            // Both lists are sent as given, with no check that they have the same length or line
            // up.
            SendGroup(Withdraw, new Dictionary<string, object> { { "msgSeq", msgSeqs }, { "msgUniqueId", msgUniqueIds } });
        }

        public static void SendingClearMsg()
        {
            SendGroup(MessageClear);
        }

        /// <summary>Asks for the group's members (all, or the given ids); they arrive as OnGetMemberInfo.</summary>
        public static void GetGroupUserList(List<string> userIds = null)
        {
            SdkManager.QueryGroupMembers(userIds);
        }

        /// <summary>Sets the teacher's nickname in the group.</summary>
        public static void ModifyMemberInfo(string nickName)
        {
            // SetSelfNickName returns its code synchronously. A nonzero code is only logged, and
            // the caller is not told.
            int code = SdkManager.SetSelfNickName(nickName);
            if (code != 0)
            {
                LogHelper.Error("IM消息：修改群昵称失败 " + code);
            }
        }
        #endregion

        #region 禁言
        /// <summary>Tells one student that they are muted or no longer muted.</summary>
        public static void SendShutupImMsg(string userId, bool isShutup)
        {
            // The one-to-one command reaches only this student. SendingShutupStudentInfo is the
            // separate call that tells the group.
            SendC2C(userId, C2CBanSpeech, new Dictionary<string, object> { { "isC2CBan", isShutup } });
        }

        /// <summary>Tells the group that a student was muted (status true) or unmuted.</summary>
        public static void SendingShutupStudentInfo(string userId, string userName, bool status)
        {
            SendGroup(BanSpeechStudentInfo, new Dictionary<string, object> { { "userId", userId }, { "userName", userName }, { "status", status } });
        }

        /// <summary>Mutes or unmutes everyone; onSent runs once the group has the command.</summary>
        public static void SendGroupShutupImMsg(bool isGroupBan, Action onSent)
        {
            // onSent is skipped when the SDK reports a failure. A caller that waits on it to go on
            // will then never continue.
            SendGroup(BanSpeechGroup, new Dictionary<string, object> { { "isGroupBan", isGroupBan } }, onSent);
        }
        #endregion

        #region 连麦
        /// <summary>Broadcasts who is invited, allowed or connecting, and cut off, in the multi-connect.</summary>
        public static void SendMultiConnectBroadcastMsg()
        {
            // The type is the enum name, so the broadcast carries "Multi".
            SendConnectBroadcast(ConnectType.Multi.ToString());
        }

        /// <summary>The same broadcast for a single link of the given type ("Video" for video links).</summary>
        public static void SendConnectionBroadcastMsg(ConnectType type)
        {
            // Only Video and RemoteVideo map to "Video". Every other ConnectType, Multi included,
            // is broadcast as "Audio".
            bool video = type == ConnectType.Video || type == ConnectType.RemoteVideo;
            SendConnectBroadcast(video ? "Video" : "Audio");
        }

        /// <summary>Opens or closes mic links of the given kind (Single or Multi) to students.</summary>
        public static void SendSwitchConnectionMsg(bool isOpen, ConnectType type)
        {
            // The type travels as the enum member's name from ToString, so renaming a ConnectType
            // member changes what is sent.
            SendGroup(SwitchConnection, new Dictionary<string, object> { { "isOpen", isOpen }, { "type", type.ToString() } });
        }

        public static void SendSwitchMultiConnectAllowanceMsg(bool isAllow)
        {
            SendGroup(MultiConnectAllowance, new Dictionary<string, object> { { "isAllow", isAllow } });
        }

        public static void SendAllowRequestMicMsg(bool isAllow)
        {
            SendGroup(AllowRequestMic, new Dictionary<string, object> { { "isAllow", isAllow } });
        }

        /// <summary>Tells one student to close their mic.</summary>
        public static void SendingCloseMicMsg(string userId)
        {
            // The user id is both the receiver and a field inside the command.
            SendC2C(userId, CloseMic, new Dictionary<string, object> { { "userId", userId } });
        }

        public static void SendCloseAllConnectMsg()
        {
            SendGroup(CloseAllConnect);
        }
        #endregion

        #region 课堂
        /// <summary>Class is dismissed: students leave the classroom.</summary>
        public static void SendClassExit()
        {
            SendGroup(ClassExit);
        }

        /// <summary>The teacher leaves the classroom.</summary>
        public static void SendingLeaveRoomMsg()
        {
            // RoomInfo.UserId is read when the message is sent, so it must already hold the
            // logged-in id.
            SendGroup(TeacherLeaveRoom, new Dictionary<string, object> { { "userId", RoomInfo.UserId } });
        }
        #endregion

        #region 奖励
        public static void SendAwardZXCoinMsg(string userName, string userId, string text, string usedCnt, string surplus)
        {
            // The parameters are renamed on the wire: usedCnt is sent as "integral" and surplus as
            // "teacherSendCnt", both as strings.
            SendGroup(AwardZXCoin, new Dictionary<string, object>
            {
                { "userName", userName }, { "userId", userId }, { "text", text }, { "integral", usedCnt }, { "teacherSendCnt", surplus }
            });
        }

        /// <summary>A red packet for the whole class (sendType 1) or the small classes in classCodes (comma-separated).</summary>
        public static void SendRedPacketMsg(string flowId, int sendType, string classCodes, string msg, string tips, int teacherSendCnt)
        {
            // sendType and classCodes are passed through unchecked. Keeping them consistent with
            // each other is up to the caller.
            SendGroup(RedPacket, new Dictionary<string, object>
            {
                { "flowId", flowId }, { "sendType", sendType }, { "classCodes", classCodes }, { "msg", msg }, { "tips", tips }, { "teacherSendCnt", teacherSendCnt }
            });
        }
        #endregion

        #region 答题
        public static void SendingStudentQuestion(int totalTime, string paperId, string topicId, int category)
        {
            SendGroup(PublishQuestion, new Dictionary<string, object>
            {
                { "totalTime", totalTime }, { "paperId", paperId }, { "topicId", topicId }, { "category", category }
            });
        }

        /// <summary>Answering ends: overType 5 when the teacher ended it, 0 when time ran out.</summary>
        public static void SendingOverQuestion(string paperId, string topicId, int overType)
        {
            SendGroup(OverQuestion, new Dictionary<string, object> { { "paperId", paperId }, { "topicId", topicId }, { "overType", overType } });
        }

        public static void SendingStudentShowRankMsg(string paperId, string topicId)
        {
            SendGroup(ShowRank, new Dictionary<string, object> { { "paperId", paperId }, { "topicId", topicId } });
        }

        /// <summary>Start (time = total seconds) or end (time = 5 manual, 0 timed out) of a multi-question quiz.</summary>
        public static void SendMultiExamCmd(bool isStart, string serialNumber, string examType, int time)
        {
            // SendExam adds isStart, serialNumber and either totalTime or overType to this
            // dictionary.
            SendExam(MultiExam, isStart, serialNumber, time, new Dictionary<string, object> { { "examType", examType } });
        }

        /// <summary>Start or end of a standard-courseware quiz page; time as in SendMultiExamCmd.</summary>
        public static void SendStandardCoursewareExamCmd(bool isStart, string serialNumber, string pageType, int time)
        {
            SendExam(StandardCoursewareExam, isStart, serialNumber, time, new Dictionary<string, object> { { "pageType", pageType } });
        }

        public static void SendTestPaperCmd(bool isStart, string serialNumber)
        {
            SendGroup(TestPaper, new Dictionary<string, object> { { "isStart", isStart }, { "serialNumber", serialNumber } });
        }

        /// <summary>
        /// Start and end of a survey share one ext and differ only in isStart.
        /// </summary>
        public static void SendAnsersheetSurveyStartMsg(long questionId)
        {
            SendGroup(QuestionnaireSurvey, new Dictionary<string, object> { { "isStart", true }, { "questionId", questionId } });
        }

        public static void SendAnsersheetSurveyEndMsg(long questionId)
        {
            SendGroup(QuestionnaireSurvey, new Dictionary<string, object> { { "isStart", false }, { "questionId", questionId } });
        }
        #endregion

        #region 点名 口语
        public static void SendingCallOverMsg()
        {
            // The roll call and its timeout both carry RoomInfo.UserSignId read at send time. That
            // id must therefore still name the running roll call when the timeout is sent.
            SendGroup(CallOver, new Dictionary<string, object> { { "userSignId", RoomInfo.UserSignId } });
        }

        public static void SendingCallOverTimeOut()
        {
            SendGroup(CallOverTimeOut, new Dictionary<string, object> { { "userSignId", RoomInfo.UserSignId } });
        }

        public static void PublishLightMSCMsg(string serialNumber)
        {
            SendGroup(LightMSC, new Dictionary<string, object> { { "isStart", true }, { "serialNumber", serialNumber } });
        }

        public static void FinishLightMSCMsg(string serialNumber)
        {
            SendGroup(LightMSC, new Dictionary<string, object> { { "isStart", false }, { "serialNumber", serialNumber } });
        }
        #endregion

        #region 其他活动
        public static void SendSmallClassPKCmd(bool isStart, string pkId)
        {
            SendGroup(SmallClassPK, new Dictionary<string, object> { { "isStart", isStart }, { "pkId", pkId } });
        }

        public static void SendStartVoteMsg(bool isStart, string type, string options, string voteId)
        {
            // isStart comes from the caller rather than being fixed to true, so this message can
            // also be sent with false.
            SendGroup(Vote, new Dictionary<string, object> { { "isStart", isStart }, { "type", type }, { "options", options }, { "voteId", voteId } });
        }

        public static void SendEndVoteMsg(bool isStart, string voteId)
        {
            // The end message carries only the voteId, without the type and options that the start
            // message had.
            SendGroup(Vote, new Dictionary<string, object> { { "isStart", isStart }, { "voteId", voteId } });
        }

        public static void SendAiStudyStartCmd()
        {
            SendGroup(AiStudyStart);
        }

        /// <summary>Tells the teacher and assistants (not this user) that a student's offline messages are handled.</summary>
        public static void SendOfflineMsgProcessedCmd(string userId)
        {
            // The receivers are the teacher plus every key of Const.AssistantList.
            var staff = new List<string> { RoomInfo.TeacherId };
            staff.AddRange(Const.AssistantList.Keys);
            // Empty ids and this user's own id are dropped, and Distinct removes repeats. For
            // example, with TeacherId "t1", assistants {"a1", "t1"} and UserId "a1", only "t1"
            // gets a message, and only once.
            foreach (var receiver in staff.Where(s => !string.IsNullOrEmpty(s) && s != RoomInfo.UserId).Distinct())
            {
                // One C2C command is sent per receiver. The student's id sits nested under
                // studentInfo rather than at the top level of actionData.
                SendC2C(receiver, OfflineMsgProcessed, new Dictionary<string, object>
                {
                    { "studentInfo", new Dictionary<string, object> { { "userId", userId } } }
                });
            }
        }
        #endregion

        private static void SendConnectBroadcast(string type)
        {
            // Each list is turned into [{userId}] objects when the call is made. allowConnecting
            // joins ConnectInfo.Allow and ConnectInfo.Connecting, so a user in both appears twice.
            SendGroup(ConnectBroadcast, new Dictionary<string, object>
            {
                { "type", type },
                { "invite", ConnectInfo.Invites.Select(i => new { userId = i.UserId }).ToList() },
                { "allowConnecting", ConnectInfo.Allow.Concat(ConnectInfo.Connecting).Select(i => new { userId = i.UserId }).ToList() },
                { "disconnect", ConnectInfo.Disconnects.Select(i => new { userId = i.UserId }).ToList() },
            });
        }

        private static void SendExam(string ext, bool isStart, string serialNumber, int time, Dictionary<string, object> fields)
        {
            // These keys are written into the caller's own dictionary and replace any entries of
            // the same name.
            fields["isStart"] = isStart;
            fields["serialNumber"] = serialNumber;
            // time is stored under totalTime when starting and under overType when ending. For
            // example, isStart false with time 5 yields overType 5, while isStart true with time
            // 60 yields totalTime 60.
            fields[isStart ? "totalTime" : "overType"] = time;
            SendGroup(ext, fields);
        }

        /// <summary>The command's JSON: actionData holds ext, the room number and the fields.</summary>
        private static string BuildCommand(string ext, Dictionary<string, object> fields)
        {
            // ext and roomId go in first, and the fields are copied after them. A field named ext
            // or roomId would therefore replace them.
            var actionData = new Dictionary<string, object> { { "ext", ext }, { "roomId", RoomInfo.RoomNo } };
            if (fields != null)
            {
                foreach (var field in fields)
                {
                    actionData[field.Key] = field.Value;
                }
            }
            // The whole payload is nested under the single key actionData.
            return JsonConverter.Serialize(new Dictionary<string, object> { { "actionData", actionData } });
        }

        private static void SendGroup(string ext, Dictionary<string, object> fields = null, Action onSent = null)
        {
            SdkManager.SendGroupCustom(BuildCommand(ext, fields), (code, desc) =>
            {
                if (code != 0)
                {
                    // The error is logged with its ext, and the return keeps onSent from running.
                    LogHelper.Error(string.Format("IM消息：发送群组命令{0}失败 {1} {2}", ext, code, desc));
                    return;
                }
                onSent?.Invoke();
            });
        }

        private static void SendC2C(string userId, string ext, Dictionary<string, object> fields)
        {
            // A one-to-one command gives the caller no result at all. A failure shows only in the
            // log, with the receiver's id.
            SdkManager.SendC2CCustom(userId, BuildCommand(ext, fields), (code, desc) =>
            {
                if (code != 0)
                {
                    LogHelper.Error(string.Format("IM消息：发送单聊命令{0}给{1}失败 {2} {3}", ext, userId, code, desc));
                }
            });
        }
    }
}
