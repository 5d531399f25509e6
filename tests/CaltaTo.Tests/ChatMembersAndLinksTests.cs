using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using ClassroomSdk;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The chat's withdraw, delete and mute as a reload reads them back.</summary>
    public class ChatReloadTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own started, seeded
        /// backend, which Dispose stops.
        /// </summary>
        private readonly BackendServer server = TestBackend.Start().Seeded();

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>The msgSeq of each message, as InitMessageList reads the history.</summary>
        internal static List<string> History()
        {
            // The seqs are kept as strings in history order, so a test can compare what is left
            // after a withdraw with the earlier list minus its first item.
            var seqs = new List<string>();
            foreach (var item in HttpRequest.GetChatMsg(-1, new List<string>()))
                seqs.Add(item.msgSeq.ToString());
            return seqs;
        }

        private static HandUpShutUpList MuteList()
        {
            // Wait blocks until the callback passed to getHandUpShutUp hands back the list.
            return TestBackend.Wait<HandUpShutUpList>(HttpRequest.getHandUpShutUp);
        }

        [Fact]
        public void AWithdrawnMessageIsGoneFromTheHistoryAndADeleteTakesTheRest()
        {
            var seqs = History();
            // At least two messages are needed: once the first is withdrawn, the rest must still
            // be there, which shows that only the first went.
            Assert.True(seqs.Count > 1);

            // MenuClick "WithDrawMsg" parses the selected message's MsgSeq and withdraws it.
            HttpRequest.WithDrawMsg(int.Parse(seqs[0]));
            server.Received("chat/withdraw");
            Assert.Equal(seqs.Skip(1), History());

            // ActiveDelMsg deletes the room's history.
            HttpRequest.DeleteMsg();
            server.Received("chat/delete");
            Assert.Empty(History());
        }

        [Fact]
        public void AMutedStudentIsInTheMuteListAReloadReadsUntilUnmuted()
        {
            // MemberShutup, then the mute list that SetUserList reads.
            HttpRequest.SetUserShutup("UserShutup", "1001", "3002");
            // Single fails the test unless muting 3002 left exactly one entry; the name Bob is
            // what the seeded backend holds for that user.
            var muted = MuteList().shutUpUsers.Single();
            Assert.Equal(("3002", "Bob"), (muted.userId, muted.userName));

            HttpRequest.SetUserShutup("CancelUserShutup", "1001", "3002");
            // Cancelling the mute must empty the list again, so a later reload shows nobody muted.
            Assert.Empty(MuteList().shutUpUsers);
        }

        [Fact]
        public void AnOfflineStudentWaitsInThePendingListUntilHandled()
        {
            // The same student leaves twice, yet the pending count below is 1 with a single entry:
            // a repeated leave of one user is counted once.
            TestBackend.Student("offline/leave", new { userId = "3001" });
            TestBackend.Student("offline/leave", new { userId = "3001" });
            // PendingListViewModel.GetPendingMsgs, then ProcessOfflineStudent
            var pending = TestBackend.Wait<(ConcurrentDictionary<string, OfflineStudentInfo>, int)>(done => HttpRequest.getPendingMsgs((list, count) => done((list, count))));
            Assert.Equal((1, "3001"), (pending.Item2, pending.Item1.Single().Value.UserId));
            // Handling the student calls the success callback, which hands true to Wait; the error
            // callback hands false.
            TestBackend.Wait<bool>(done => HttpRequest.handleMsg("3001", () => done(true), err => done(false)));
            // Once handled, the student leaves the pending list and the count drops to 0.
            Assert.Equal(0, TestBackend.Wait<int>(done => HttpRequest.getPendingMsgs((list, count) => done(count))));
        }
    }

    /// <summary>The connect broadcast after the link states that CommunicateViewModel.ExecConnectOperation sets.</summary>
    public class ConnectBroadcastTests : IDisposable
    {
        /// <summary>
        /// Every member made by Student is kept here so Dispose can set its link state back to
        /// None, leaving no link for the next test.
        /// </summary>
        private readonly List<Member> members = new List<Member>();

        public ConnectBroadcastTests()
        {
            TestBackend.JoinRoom(s => { });
        }

        public void Dispose()
        {
            members.ForEach(m => ConnectInfo.SetConnectStatus(m, ConnectStatus.None));
        }

        private Member Student(string id)
        {
            var member = new Member { ID = id, Name = id, Role = MemberRoles.Student, IsOnline = true };
            members.Add(member);
            return member;
        }

        /// <summary>The multi-connect broadcast's lists of userIds, as a student reads them.</summary>
        private static Dictionary<string, List<string>> Broadcast()
        {
            // The count taken before sending means only this call's message is read; Single fails
            // if it sent none or more than one.
            int before = Classroom.SentMessages.Count;
            IMManager.SendMultiConnectBroadcastMsg();
            dynamic actionData = JsonConverter.ToDictionary(Classroom.SentMessages.Skip(before).Single().Data)["actionData"];
            Assert.Equal("CMD$V1$CONNECT_BROADCAST", (string)actionData["ext"]);
            var lists = new Dictionary<string, List<string>>();
            // Each of the three lists is turned into its userIds in the order the message gives
            // them.
            foreach (string name in new[] { "invite", "allowConnecting", "disconnect" })
            {
                lists[name] = new List<string>();
                foreach (dynamic user in actionData[name]) lists[name].Add((string)user["userId"]);
            }
            return lists;
        }

        [Fact]
        public void AnInvitedStudentGoesOutInTheInviteList()
        {
            // ExecConnectOperation "RequestAudioConnect".
            Assert.True(ConnectInfo.SetConnectStatus(Student("s1"), ConnectStatus.Applying, ConnectType.Audio));

            var lists = Broadcast();
            Assert.Equal(new[] { "s1" }, lists["invite"]);
            Assert.Empty(lists["allowConnecting"]);
            Assert.Empty(lists["disconnect"]);
        }

        [Fact]
        public void RaisedHandsGoOutInNoListAllowedAndLinkedOnesAsConnectingAndEndedOnesAsDisconnected()
        {
            // Worked case: "raise" only asked (ApplyingAudio) and appears in no list; "allow" and
            // "linked" appear in allowConnecting in the order they were set; "ended" went from
            // AudioConnecting to Disallowed and appears in disconnect.
            ConnectInfo.SetConnectStatus(Student("raise"), ConnectStatus.ApplyingAudio, ConnectType.None);
            ConnectInfo.SetConnectStatus(Student("allow"), ConnectStatus.Allow, ConnectType.Video);
            ConnectInfo.SetConnectStatus(Student("linked"), ConnectStatus.AudioConnecting, ConnectType.Audio);
            var ended = Student("ended");
            ConnectInfo.SetConnectStatus(ended, ConnectStatus.AudioConnecting, ConnectType.Audio);
            ConnectInfo.SetConnectStatus(ended, ConnectStatus.Disallowed, ConnectType.None);

            var lists = Broadcast();
            Assert.Empty(lists["invite"]);
            Assert.Equal(new[] { "allow", "linked" }, lists["allowConnecting"]);
            Assert.Equal(new[] { "ended" }, lists["disconnect"]);

            // The end's second step (back to CanConnect) takes the student off every list.
            ConnectInfo.SetConnectStatus(ended, ConnectStatus.CanConnect, ConnectType.None);
            Assert.Empty(Broadcast()["disconnect"]);
        }

        [Fact]
        public void AReceivedBroadcastLeavesTheAllowedStudentConnectingAndTheEndedOneUnlinked()
        {
            ConnectInfo.SetConnectStatus(Student("allow"), ConnectStatus.Allow, ConnectType.Video);
            ConnectInfo.SetConnectStatus(Student("ended"), ConnectStatus.Disallowed, ConnectType.None);
            // The count is taken before the broadcast so that only this broadcast is handed to the
            // receiver below.
            int before = Classroom.SentMessages.Count;
            IMManager.SendMultiConnectBroadcastMsg();

            // The other client's members, both still linked, as MainViewModel.OnTICRecvGroupCustomMessage hands the message on.
            var allow = new Member { ID = "allow", ConnectType = ConnectType.Audio };
            var ended = new Member { ID = "ended", ConnectType = ConnectType.Audio };
            RoomInfo.MemberDictionary[allow.ID] = allow;
            RoomInfo.MemberDictionary[ended.ID] = ended;
            try
            {
                Pages.CommunicateViewModel.GetInstance().OnRecvConnectBroadcast(JsonConverter.ToDictionary(Classroom.SentMessages.Skip(before).Single().Data));
            }
            finally
            {
                RoomInfo.MemberDictionary.TryRemove(allow.ID, out _);
                RoomInfo.MemberDictionary.TryRemove(ended.ID, out _);
            }
            // The broadcast moves "allow", from allowConnecting, to Connecting and "ended", from
            // disconnect, to None.
            Assert.Equal((ConnectType.Connecting, ConnectType.None), (allow.ConnectType, ended.ConnectType));
        }

        [Fact]
        public void TheTeachersMenuEndsAnAllowedLinkAndOffersNoEndOnceEnded()
        {
            // The teacher's rights of App.SetClientInfo; CommunicateViewModel.ContextMenuOpening adds the link items.
            var rights = Const.PermissionList;
            Const.PermissionList = new Dictionary<PermissionType, bool>();
            PermissionExtend.AddPermission(Const.PermissionList, PermissionType.FullMode, true);
            var communicate = Pages.CommunicateViewModel.GetInstance();
            List<string> Menu(Member member)
            {
                // rightMenu is cleared first so each call returns only the items added for this
                // member.
                communicate.rightMenu.Clear();
                communicate.AddConnectRightMenu(member);
                return communicate.rightMenu.Select(item => item.Tag).ToList();
            }
            try
            {
                var student = Student("s1");
                ConnectInfo.SetConnectStatus(student, ConnectStatus.Allow, ConnectType.Audio);
                // An allowed link gives exactly one link item, CloseConnect.
                Assert.Equal(new[] { "CloseConnect" }, Menu(student));
                ConnectInfo.SetConnectStatus(student, ConnectStatus.Disallowed, ConnectType.None);
                Assert.DoesNotContain("CloseConnect", Menu(student));
            }
            finally
            {
                Const.PermissionList = rights;
            }
        }
    }

    /// <summary>The signed chat message: what SendMsg sends and OnTICRecvGroupTextMessage checks.</summary>
    public class ChatSignTests
    {
        [Fact]
        public void SentMessagePassesTheReceiversCheckAndReadsBack()
        {
            // The sender id "2001" and the salt "salt" make the key; the check below uses the two
            // joined, "2001salt".
            string sent = StringHelper.GetSendMsg("王老师", "2024-05-01T10:00:00 开始", 3, "2001", "all", "all", "salt");

            Assert.True(MessageChecker.CheckMessageSign(sent, "2001" + "salt"));
            var recv = JsonConverter.Deserialize<RecvGroupTextMessage>(sent);
            Assert.Equal(3, recv.type);
            Assert.Equal("王老师", recv.nickName);
            Assert.Equal("2024-05-01T10:00:00 开始", recv.msg);
        }

        [Theory]
        [InlineData("tamper")]
        [InlineData("unsigned")]
        [InlineData("not json")]
        public void ChangedUnsignedOrUnreadableMessagesFail(string kind)
        {
            var message = JObject.Parse(StringHelper.GetSendMsg("王老师", "你好", 3, "2001", "all", "all", "salt"));
            // "tamper" changes msg but keeps the old sign; "unsigned" and "not json" remove the
            // sign, and "not json" then sends plain text instead of the message. All three must
            // fail the check.
            if (kind == "tamper") message["msg"] = "再见";
            else message.Remove("sign");

            Assert.False(MessageChecker.CheckMessageSign(kind == "not json" ? "你好" : message.ToString(), "2001salt"));
        }
    }

    /// <summary>Member-state tabs as CommunicateViewModel.SetMemberStatus/CancelMemberStatus change them.</summary>
    public class ChatAndConnectTests
    {
        [Fact]
        public void HandRaiseAndMuteStatusesSetAndClearTheirFlags()
        {
            var member = new Member { ID = "s1", Role = MemberRoles.Student };

            // Raise sets IsWaitMic, and the later ShutupTab sets IsShutup and becomes the member's
            // Status.
            MemberOperation.SetStatus(member, MemberStatus.Raise);
            Assert.True(member.IsWaitMic);
            MemberOperation.SetStatus(member, MemberStatus.ShutupTab);
            Assert.True(member.IsShutup);
            Assert.Equal(MemberStatus.ShutupTab, member.Status);

            // Cancelling the raise clears its flag but keeps the later mute status.
            MemberOperation.CancelStatus(member, MemberStatus.Raise);
            Assert.False(member.IsWaitMic);
            Assert.Equal(MemberStatus.ShutupTab, member.Status);

            // Cancelling TemporaryBanSpeech clears IsShutup; Status goes back to Normal only once
            // ShutupTab itself is cancelled.
            MemberOperation.CancelStatus(member, MemberStatus.TemporaryBanSpeech);
            Assert.False(member.IsShutup);
            MemberOperation.CancelStatus(member, MemberStatus.ShutupTab);
            Assert.Equal(MemberStatus.Normal, member.Status);
        }
    }
}
