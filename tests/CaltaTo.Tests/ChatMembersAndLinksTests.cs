using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using ClassroomSdk;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>
    /// The connect broadcast as IMManager sends it to the group after the link states that
    /// CommunicateViewModel.4 sets (invite, hand-raise, allow, audio on, end).
    /// </summary>
    [Collection("ClassroomSdk")]
    public class ConnectBroadcastTests : IDisposable
    {
        private readonly List<Member> members = new List<Member>();

        public ConnectBroadcastTests()
        {
            RoomInfo.SdkAppId = 1400000001;
            RoomInfo.UserId = RoomInfo.TeacherId = "t1001";
            RoomInfo.UserSig = "sig-t1001";
            RoomInfo.RoomNo = new Random().Next(100000, 999999).ToString();
            Assert.Equal(0, Await(done => SdkManager.InitTicSdk(s => { }, done)));
            Assert.Equal(0, Await(SdkManager.Login));
            Assert.Equal(0, Await(SdkManager.CreateClassroom));
            Assert.Equal(0, Await(SdkManager.JoinClassroom));
        }

        public void Dispose()
        {
            members.ForEach(m => ConnectInfo.SetConnectStatus(m, ConnectStatus.None));
        }

        private static int Await(Action<Action<int, int, string>> call)
        {
            var result = new TaskCompletionSource<int>();
            call((module, code, msg) => result.TrySetResult(code));
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(5)));
            return result.Task.Result;
        }

        private Member Student(string id)
        {
            var member = new Member { ID = id, Name = id, Role = MemberRoles.Student, IsOnline = true };
            members.Add(member);
            return member;
        }

        /// <summary>Sends the multi-connect broadcast; its lists (userIds) as a student reads them.</summary>
        private static Dictionary<string, List<string>> Broadcast()
        {
            int before = Classroom.SentMessages.Count;
            IMManager.SendMultiConnectBroadcastMsg();
            dynamic actionData = JsonConverter.ToDictionary(Classroom.SentMessages.Skip(before).Single().Data)["actionData"];
            Assert.Equal("CMD$V1$CONNECT_BROADCAST", (string)actionData["ext"]);
            var lists = new Dictionary<string, List<string>>();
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
            // ExecConnectOperation "RequestAudioConnect": the invite state, then the broadcast.
            Assert.True(ConnectInfo.SetConnectStatus(Student("s1"), ConnectStatus.Applying, ConnectType.Audio));

            var lists = Broadcast();
            Assert.Equal(new[] { "s1" }, lists["invite"]);
            Assert.Empty(lists["allowConnecting"]);
            Assert.Empty(lists["disconnect"]);
        }

        [Fact]
        public void RaisedHandsGoOutInNoListAllowedAndLinkedOnesAsConnectingAndEndedOnesAsDisconnected()
        {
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
    }
}
