/*
 * Walks the teacher's login against a fresh test backend. The first entry to a new room creates
 * the classroom through the SDK. Once the room is activated, the next entry returns 1 and joins it
 * instead. A missing assistant list is read as empty.
 */
using System;
using System.Collections.Generic;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Xunit;
using static CaltaTo.Tests.TestBackend;

namespace CaltaTo.Tests
{
    /// <summary>The login chain as App and LoginViewModel take it.</summary>
    public class LoginTests : IDisposable
    {
        private readonly BackendServer server = Start();

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void TheSeededTeacherCreatesTheRoomThenRejoinsIt()
        {
            server.Seeded();
            RoomInfo.UserId = "1001";
            // A random six-digit number, from 100000 to 999999, gives a room the backend has no
            // record of yet.
            RoomInfo.RoomNo = new Random().Next(100000, 999999).ToString();
            RoomInfo.UserSig = null;
            // Any login error fails the test through the error callback.
            HttpRequest.CommonLogin(err => Assert.Fail(err), "", "", "");

            // 0: LoginViewModel.Submit logs in and creates the classroom.
            Assert.Equal(0, TeacherInit());
            // The SDK steps run in the order Submit uses them: init, login, then create. Each step
            // reports 0 on success.
            Assert.Equal(0, Await(done => SdkManager.InitTicSdk(json => { }, done)));
            Assert.Equal(0, Await(SdkManager.Login));
            Assert.Equal(0, Await(SdkManager.CreateClassroom));
            Assert.True(Wait<bool>(done => HttpRequest.SendClassStatus("ACTIVATE", () => done(true), () => done(false))));

            // Once activated, the next entry joins it (1).
            Assert.Equal(1, TeacherInit());
            Assert.Equal(0, Await(SdkManager.JoinClassroom));
        }

        [Fact]
        public void NoAssistantListReadsAsNoAssistants()
        {
            // Seeding null empties the endpoint's result, and getAssistantList must still return
            // an empty sequence rather than null.
            server.Seed(RequestUrl.AssistantList, null);
            Assert.Empty((IEnumerable<object>)HttpRequest.getAssistantList());
        }
    }
}
