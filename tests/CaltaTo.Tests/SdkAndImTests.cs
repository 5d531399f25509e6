using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using ClassroomSdk;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>
    /// The classroom SDK path as the view models take it: SdkManager and IMManager over the
    /// ClassroomSdk stand-in, with the far side played through ClassroomRemote.
    /// </summary>
    [Collection("ClassroomSdk")]
    public class SdkAndImTests
    {
        /// <summary>
        /// A listener of MainViewModel.ListenerCallBack's shape: the flat JSON's "Action" names the
        /// public method taking List&lt;KeyValue&gt;. The two message handlers read commands by the
        /// rules of MainViewModel.3 (group) and MainViewModel.5 (one-to-one).
        /// </summary>
        private sealed class Handlers
        {
            public readonly List<string> Actions = new List<string>();
            public readonly List<dynamic> GroupCommands = new List<dynamic>();
            public readonly List<KeyValuePair<string, dynamic>> C2CCommands = new List<KeyValuePair<string, dynamic>>();
            public bool CameraClosedOnUnplug;

            public void ListenerCallBack(string retStr)
            {
                var retList = JsonConverter.Deserialize<Dictionary<string, string>>(retStr).ToKeyValueList();
                var method = GetType().GetMethod(retList.FindValue("Action"), new Type[] { typeof(List<KeyValue>) });
                Actions.Add(retList.FindValue("Action"));
                method?.Invoke(this, new object[] { retList });
            }

            public void OnTICForceOffline(List<KeyValue> retList)
            {
            }

            public void OnDevicePluginInOut(List<KeyValue> retList)
            {
                var type = (TRTCDeviceType)retList.FindValue("type").ToInt32();
                var state = (TRTCDeviceState)retList.FindValue("state").ToInt32();
                if (type == TRTCDeviceType.TRTCDeviceTypeCamera && state == TRTCDeviceState.TRTCDeviceStateRemove
                    && SdkManager.IsDeviceActive(retList.FindValue("deviceId")))
                {
                    CameraClosedOnUnplug = SdkManager.OpenCamera(false);
                }
            }

            public void OnTICRecvGroupCustomMessage(List<KeyValue> retList)
            {
                dynamic message = retList.FindValue("msg").ToDictionary();
                GroupCommands.Add(message);
            }

            public void OnTICRecvCustomMessage(List<KeyValue> retList)
            {
                dynamic msgDic = JsonConverter.ToDictionary(retList.FindValue("msg"));
                if (retList.FindValue("msg").Contains("roomId") && msgDic["actionData"]["roomId"] != RoomInfo.RoomNo) return;
                C2CCommands.Add(new KeyValuePair<string, dynamic>(retList.FindValue("identifier"), msgDic));
            }
        }

        private static int Await(Action<Action<int, int, string>> call)
        {
            var result = new TaskCompletionSource<int>();
            call((module, code, msg) => result.TrySetResult(code));
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(5)));
            return result.Task.Result;
        }

        /// <summary>Starts the SDK for a teacher and a fresh room number; logs in and joins when asked.</summary>
        private static Handlers Start(bool join)
        {
            var handlers = new Handlers();
            RoomInfo.SdkAppId = 1400000001;
            RoomInfo.UserId = "t1001";
            RoomInfo.UserSig = "sig-t1001";
            RoomInfo.TeacherId = "t1001";
            RoomInfo.RoomNo = new Random().Next(100000, 999999).ToString();
            Assert.Equal(0, Await(done => SdkManager.InitTicSdk(handlers.ListenerCallBack, done)));
            if (join)
            {
                Assert.Equal(0, Await(SdkManager.Login));
                Assert.Equal(0, Await(SdkManager.CreateClassroom));
                Assert.Equal(0, Await(SdkManager.JoinClassroom));
            }
            return handlers;
        }

        [Fact]
        public void LoginCreateAndJoinTheClassroom()
        {
            Start(false);

            Assert.Equal(0, Await(SdkManager.Login));
            Assert.Equal(0, Await(SdkManager.CreateClassroom));
            // A second create is one of the codes LoginViewModel takes as "exists, join it".
            Assert.Equal(10025, Await(SdkManager.CreateClassroom));
            Assert.Equal(0, Await(SdkManager.JoinClassroom));
            Assert.Equal(RoomInfo.RoomNo, Classroom.RoomId);
        }

        [Fact]
        public void JoinBeforeLoginFailsAndQuitStillCallsBack()
        {
            Start(false);
            Await(SdkManager.Logout);

            Assert.NotEqual(0, Await(SdkManager.CreateClassroom));
            Assert.NotEqual(0, Await(SdkManager.JoinClassroom));
            bool quitDone = false;
            SdkManager.QuitClassroom(() => quitDone = true);
            Assert.True(quitDone);
        }

        [Fact]
        public void GroupTextFromOthersComesThroughTheMessageCallback()
        {
            Start(true);
            var received = new List<string[]>();
            SdkManager.InitMessageCallback((fromUserId, msg, msgSeq, msgUniqueId) => received.Add(new[] { fromUserId, msg, msgSeq, msgUniqueId }));
            int sendCode = -1;

            IMManager.SendGroupTextMsg("{\"msg\":\"hello\"}", (code, operatertype, content) => sendCode = code);
            ClassroomRemote.SendGroupText("s3003", "{\"msg\":\"hi\"}");

            // The sender learns the result from the callback; only others' messages arrive.
            Assert.Equal(0, sendCode);
            Assert.Equal(new[] { "s3003" }, received.Select(r => r[0]));
            Assert.Equal("{\"msg\":\"hi\"}", received[0][1]);
            Assert.False(string.IsNullOrEmpty(received[0][2]) || string.IsNullOrEmpty(received[0][3]));
        }

        /// <summary>Sends one command and hands the group's copy back in as MainViewModel.3 receives it.</summary>
        private static dynamic SendGroupCommand(Handlers handlers, Action send)
        {
            int before = Classroom.SentMessages.Count;
            send();
            var sent = Classroom.SentMessages.Skip(before).Single();
            Assert.Null(sent.ToUserId);
            ClassroomRemote.SendGroupCustom("a2002", sent.Data);
            return handlers.GroupCommands.Last();
        }

        private static string Ext(dynamic message)
        {
            return Convert.ToString(message["actionData"]["ext"]);
        }

        [Fact]
        public void GroupCommandsReadBackAsMainViewModel3ReadsThem()
        {
            var handlers = Start(true);

            dynamic ban = SendGroupCommand(handlers, () => IMManager.SendingShutupStudentInfo("s3003", "Lily", true));
            Assert.Equal("CMD$V1$BAN_SPEECH_STUDENT_INFO", Ext(ban));
            string userId = ban["actionData"]["userId"];
            string userName = ban["actionData"]["userName"];
            bool status = ban["actionData"]["status"];
            Assert.Equal(new object[] { "s3003", "Lily", true }, new object[] { userId, userName, status });

            bool sent = false;
            dynamic groupBan = SendGroupCommand(handlers, () => IMManager.SendGroupShutupImMsg(true, () => sent = true));
            Assert.Equal("CMD$V1$BAN_SPEECH_GROUP", Ext(groupBan));
            Assert.True((bool)groupBan["actionData"]["isGroupBan"]);
            Assert.True(sent);

            dynamic withdraw = SendGroupCommand(handlers, () => IMManager.SendWithDrawMsg(new List<string> { "12" }, new List<string> { "9001" }));
            Assert.Equal("CMD$V1$WITHDRAW", Ext(withdraw));
            Assert.Equal(new List<object> { "12" }, (List<object>)withdraw["actionData"]["msgSeq"]);

            var lily = new Member { ID = "s3003", Name = "Lily" };
            ConnectInfo.SetConnectStatus(lily, ConnectStatus.Invite, ConnectType.Video);
            dynamic broadcast = SendGroupCommand(handlers, () => IMManager.SendConnectionBroadcastMsg(ConnectType.Video));
            ConnectInfo.SetConnectStatus(lily, ConnectStatus.None, ConnectType.None);
            Assert.Equal("CMD$V1$CONNECT_BROADCAST", Ext(broadcast));
            Assert.True(broadcast["actionData"]["type"] == "Video");
            var invited = new List<string>();
            foreach (dynamic inviteMember in broadcast["actionData"]["invite"])
            {
                invited.Add(inviteMember["userId"]);
            }
            Assert.Equal(new[] { "s3003" }, invited);
            Assert.Empty(broadcast["actionData"]["allowConnecting"]);
            Assert.Empty(broadcast["actionData"]["disconnect"]);

            Assert.Equal("CMD$V1$MESSAGECLEAR", Ext(SendGroupCommand(handlers, IMManager.SendingClearMsg)));
            Assert.Equal("CMD$V1$CLASSEXIT", Ext(SendGroupCommand(handlers, IMManager.SendClassExit)));
            Assert.Equal("CMD$V1$QUESTIONNAIRE_SURVEY", Ext(SendGroupCommand(handlers, () => IMManager.SendAnsersheetSurveyStartMsg(7))));

            // The rest are for students: MainViewModel.3 finds an ext it has no case for.
            var others = new List<Action>
            {
                IMManager.SendMultiConnectBroadcastMsg,
                () => IMManager.SendSwitchConnectionMsg(true, ConnectType.Multi),
                () => IMManager.SendSwitchMultiConnectAllowanceMsg(false),
                () => IMManager.SendAllowRequestMicMsg(true),
                IMManager.SendCloseAllConnectMsg,
                IMManager.SendingLeaveRoomMsg,
                () => IMManager.SendAwardZXCoinMsg("Lily", "s3003", "award", "1", "9"),
                () => IMManager.SendRedPacketMsg("f1", 1, "c1,c2", "msg", "tips", 3),
                () => IMManager.SendingStudentQuestion(60, "p1", "q1", 0),
                () => IMManager.SendingOverQuestion("p1", "q1", 5),
                () => IMManager.SendingStudentShowRankMsg("p1", "q1"),
                () => IMManager.SendMultiExamCmd(true, "n1", "exam", 120),
                () => IMManager.SendStandardCoursewareExamCmd(false, "n2", "entry_test", 0),
                () => IMManager.SendTestPaperCmd(true, "n3"),
                IMManager.SendingCallOverMsg,
                IMManager.SendingCallOverTimeOut,
                () => IMManager.PublishLightMSCMsg("n4"),
                () => IMManager.SendSmallClassPKCmd(true, "pk1"),
                () => IMManager.SendStartVoteMsg(true, "single", "A,B", "v1"),
                IMManager.SendAiStudyStartCmd,
            };
            var exts = others.Select(send => Ext(SendGroupCommand(handlers, send))).ToList();
            Assert.All(exts, ext => Assert.StartsWith("CMD$V1$", ext));
            Assert.All(handlers.GroupCommands, m => Assert.Equal(RoomInfo.RoomNo, (string)m["actionData"]["roomId"]));
        }

        [Fact]
        public void OneToOneCommandsReadBackAsMainViewModel5ReadsThem()
        {
            var handlers = Start(true);
            Const.AssistantList["a2002"] = "Assistant";
            int before = Classroom.SentMessages.Count;

            IMManager.SendShutupImMsg("s3003", true);
            IMManager.SendingCloseMicMsg("s3003");
            IMManager.SendOfflineMsgProcessedCmd("s3003");

            var sent = Classroom.SentMessages.Skip(before).ToList();
            Assert.Equal(new[] { "s3003", "s3003", "a2002" }, sent.Select(m => m.ToUserId));
            sent.ForEach(m => ClassroomRemote.SendC2C(RoomInfo.UserId, m.Data));
            Assert.Equal(3, handlers.C2CCommands.Count);
            Assert.All(handlers.C2CCommands, c => Assert.Equal("t1001", c.Key));
            var exts = handlers.C2CCommands.Select(c => c.Value["actionData"]["ext"] as string).ToList();
            Assert.Equal(new[] { "CMD$V1$CHANGE_C2C_BAN_SPEECH", "CMD$V1$CLOSE_MIC", "CMD$V1$OFFLINE_MSG_PROCESSED" }, exts);
            Assert.True(Convert.ToBoolean(handlers.C2CCommands[0].Value["actionData"]["isC2CBan"]));
            Assert.Equal("s3003", (string)handlers.C2CCommands[2].Value["actionData"]["studentInfo"]["userId"]);
        }

        [Fact]
        public void SdkEventsReachTheHandlerTheirActionNames()
        {
            var handlers = Start(true);
            Assert.True(SdkManager.OpenCamera(true));
            string camera = Classroom.GetCurrentDevice(DeviceType.Camera).Id;

            ClassroomRemote.UnplugDevice(camera);
            ClassroomRemote.KickOut();

            Assert.True(handlers.CameraClosedOnUnplug);
            Assert.False(SdkManager.IsDeviceActive(camera));
            Assert.Equal(new[] { "OnOpenCamera", "OnDevicePluginInOut", "OnCloseCamera", "OnTICForceOffline" }, handlers.Actions);
            Assert.NotEqual(0, Await(SdkManager.JoinClassroom));
            ClassroomRemote.PlugDevice(DeviceType.Camera, camera, "Integrated Camera");
        }
    }
}
