/*
 * Joins a room through the SDK wrapper and checks that messages and events reach a listener built
 * like the app's. Handlers parses each callback's JSON, records its Action, and calls the public
 * method of that name by reflection, which captures group and one-to-one custom commands. Outgoing
 * messages are read from Classroom.SentMessages and echoed back through ClassroomRemote as if
 * another member had sent them. Each command is therefore checked in the form a receiver parses
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using ClassroomSdk;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>SdkManager and IMManager, with the far side played through ClassroomRemote.</summary>
    public class SdkAndImTests
    {
        /// <summary>A listener of MainViewModel.ListenerCallBack's shape: the JSON's "Action" names the method taking List&lt;KeyValue&gt;.</summary>
        private sealed class Handlers
        {
            /// <summary>
            /// Records every callback in arrival order, including those with no matching method.
            /// </summary>
            public readonly List<string> Actions = new List<string>();
            public readonly List<dynamic> GroupCommands = new List<dynamic>();
            public readonly List<KeyValuePair<string, dynamic>> C2CCommands = new List<KeyValuePair<string, dynamic>>();

            public void ListenerCallBack(string retStr)
            {
                var retList = JsonConverter.Deserialize<Dictionary<string, string>>(retStr).ToKeyValueList();
                // Only a public method with that name taking a List<KeyValue> matches. Any other
                // Action gets null and is only recorded.
                var method = GetType().GetMethod(retList.FindValue("Action"), new Type[] { typeof(List<KeyValue>) });
                Actions.Add(retList.FindValue("Action"));
                method?.Invoke(this, new object[] { retList });
            }

            public void OnTICRecvGroupCustomMessage(List<KeyValue> retList)
            {
                // msg arrives as a JSON string and is turned into a dictionary so that tests can
                // index into actionData.
                dynamic message = retList.FindValue("msg").ToDictionary();
                GroupCommands.Add(message);
            }

            public void OnTICRecvCustomMessage(List<KeyValue> retList)
            {
                dynamic msgDic = JsonConverter.ToDictionary(retList.FindValue("msg"));
                // Keyed by the sender's identifier, so tests can check who an echo came from.
                C2CCommands.Add(new KeyValuePair<string, dynamic>(retList.FindValue("identifier"), msgDic));
            }
        }

        private static Handlers Start()
        {
            var handlers = new Handlers();
            // JoinRoom registers ListenerCallBack as the SDK listener, so every later event in the
            // test reaches these handlers.
            TestBackend.JoinRoom(handlers.ListenerCallBack);
            return handlers;
        }

        [Fact]
        public void GroupTextFromOthersComesThroughTheMessageCallback()
        {
            Start();
            var received = new List<string[]>();
            SdkManager.InitMessageCallback((fromUserId, msg, msgSeq, msgUniqueId) => received.Add(new[] { fromUserId, msg, msgSeq, msgUniqueId }));
            // Stays -1 until the send callback fires, and 0 means the send succeeded.
            int sendCode = -1;

            IMManager.SendGroupTextMsg("{\"msg\":\"hello\"}", (code, operatertype, content) => sendCode = code);
            // Only the remote text from s3003 reaches the message callback; the test's own send is
            // not echoed to it.
            ClassroomRemote.SendGroupText("s3003", "{\"msg\":\"hi\"}");

            Assert.Equal(0, sendCode);
            Assert.Equal(new[] { "s3003" }, received.Select(r => r[0]));
            Assert.Equal("{\"msg\":\"hi\"}", received[0][1]);
            Assert.False(string.IsNullOrEmpty(received[0][3]));

            // The chat lists it after the seeded history (InitMessageList, then AddMsg).
            var server = TestBackend.Start().Seeded();
            // The seeded backend supplies the chat history, and AddMsg must place the new sequence
            // after the seeded ones.
            var chat = new ObservableCollection<Message>();
            foreach (var seq in ChatReloadTests.History()) chat.AddMsg(new Message { MsgSeq = seq });
            server.Stop();
            chat.AddMsg(new Message { MsgSeq = received[0][2] });
            Assert.Equal(received[0][2], chat.Last().MsgSeq);
        }

        /// <summary>Sends one command; the group's copy as MainViewModel.OnTICRecvGroupCustomMessage receives it.</summary>
        private static dynamic SendGroupCommand(Handlers handlers, Action send)
        {
            // Counting beforehand makes Single fail if the call sent no message or more than one.
            int before = Classroom.SentMessages.Count;
            send();
            var sent = Classroom.SentMessages.Skip(before).Single();
            // A null ToUserId marks a group message rather than a one-to-one message.
            Assert.Null(sent.ToUserId);
            // Echoes the exact payload as group custom data from a2002, so the handler receives
            // what another member would.
            ClassroomRemote.SendGroupCustom("a2002", sent.Data);
            return handlers.GroupCommands.Last();
        }

        private static string Ext(dynamic message)
        {
            // Each command names itself in actionData.ext as CMD$V1$ followed by the command.
            return Convert.ToString(message["actionData"]["ext"]);
        }

        [Fact]
        public void GroupCommandsReadBackAsMainViewModelReadsThem()
        {
            var handlers = Start();

            dynamic ban = SendGroupCommand(handlers, () => IMManager.SendingShutupStudentInfo("s3003", "Lily", true));
            Assert.Equal("CMD$V1$BAN_SPEECH_STUDENT_INFO", Ext(ban));
            Assert.Equal(("s3003", "Lily", true), ((string)ban["actionData"]["userId"], (string)ban["actionData"]["userName"], (bool)ban["actionData"]["status"]));

            bool sent = false;
            dynamic groupBan = SendGroupCommand(handlers, () => IMManager.SendGroupShutupImMsg(true, () => sent = true));
            Assert.Equal("CMD$V1$BAN_SPEECH_GROUP", Ext(groupBan));
            Assert.True((bool)groupBan["actionData"]["isGroupBan"]);
            Assert.True(sent);

            dynamic withdraw = SendGroupCommand(handlers, () => IMManager.SendWithDrawMsg(new List<string> { "12" }, new List<string> { "9001" }));
            Assert.Equal("CMD$V1$WITHDRAW", Ext(withdraw));
            // Sequence numbers read back as a list of objects, so the expected list is typed
            // List<object>.
            Assert.Equal(new List<object> { "12" }, (List<object>)withdraw["actionData"]["msgSeq"]);

            Assert.Equal("CMD$V1$MESSAGECLEAR", Ext(SendGroupCommand(handlers, IMManager.SendingClearMsg)));
            Assert.Equal("CMD$V1$CLASSEXIT", Ext(SendGroupCommand(handlers, IMManager.SendClassExit)));
            Assert.Equal("CMD$V1$QUESTIONNAIRE_SURVEY", Ext(SendGroupCommand(handlers, () => IMManager.SendAnsersheetSurveyStartMsg(7))));
            // Every group command carries the current room number in actionData.roomId.
            Assert.All(handlers.GroupCommands, m => Assert.Equal(RoomInfo.RoomNo, (string)m["actionData"]["roomId"]));
        }

        [Fact]
        public void OneToOneCommandsReadBackAsMainViewModelReadsThem()
        {
            var handlers = Start();
            // Registering a2002 as an assistant is what sends the offline-processed command to
            // a2002 rather than to the student.
            Const.AssistantList["a2002"] = "Assistant";
            int before = Classroom.SentMessages.Count;

            IMManager.SendShutupImMsg("s3003", true);
            IMManager.SendingCloseMicMsg("s3003");
            IMManager.SendOfflineMsgProcessedCmd("s3003");

            var sent = Classroom.SentMessages.Skip(before).ToList();
            Assert.Equal(new[] { "s3003", "s3003", "a2002" }, sent.Select(m => m.ToUserId));
            // Each payload is echoed to the teacher's own user id as a one-to-one message, and
            // every echo arrives with identifier t1001.
            sent.ForEach(m => ClassroomRemote.SendC2C(RoomInfo.UserId, m.Data));
            Assert.All(handlers.C2CCommands, c => Assert.Equal("t1001", c.Key));
            var exts = handlers.C2CCommands.Select(c => c.Value["actionData"]["ext"] as string).ToList();
            Assert.Equal(new[] { "CMD$V1$CHANGE_C2C_BAN_SPEECH", "CMD$V1$CLOSE_MIC", "CMD$V1$OFFLINE_MSG_PROCESSED" }, exts);
            Assert.True(Convert.ToBoolean(handlers.C2CCommands[0].Value["actionData"]["isC2CBan"]));
            // The offline-processed command names the student in studentInfo even though it is
            // addressed to the assistant.
            Assert.Equal("s3003", (string)handlers.C2CCommands[2].Value["actionData"]["studentInfo"]["userId"]);
        }

        [Fact]
        public void SdkEventsReachTheHandlerTheirActionNames()
        {
            var handlers = Start();
            // Opening the camera selects a current camera, and its id is reused to unplug the
            // device and plug it back in.
            Assert.True(SdkManager.OpenCamera(true));
            string camera = Classroom.GetCurrentDevice(DeviceType.Camera).Id;

            ClassroomRemote.UnplugDevice(camera);
            ClassroomRemote.KickOut();

            // Actions lists every callback, so these three must be the only events, in this order.
            Assert.Equal(new[] { "OnOpenCamera", "OnDevicePluginInOut", "OnTICForceOffline" }, handlers.Actions);
            // Plugs the camera back in under its old id so the device is present for later tests.
            ClassroomRemote.PlugDevice(DeviceType.Camera, camera, "Integrated Camera");
        }
    }
}
