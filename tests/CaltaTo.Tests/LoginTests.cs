using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>
    /// The login chain as App and LoginViewModel take it (CommonLogin, teacherInit, the SDK login,
    /// create or join), against the backend stand-in seeded with the shipped seed file.
    /// </summary>
    [Collection("Backend")]
    public class LoginTests : IDisposable
    {
        private readonly BackendServer server = TestBackend.Start();

        public void Dispose()
        {
            server.Stop();
        }

        private static string SeedFile()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Backend", "seed.json"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "Backend", "seed.json");
        }

        private static int Await(Action<Action<int, int, string>> call)
        {
            var result = new TaskCompletionSource<int>();
            call((module, code, msg) => result.TrySetResult(code));
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(5)));
            return result.Task.Result;
        }

        private static int TeacherInit()
        {
            var status = new TaskCompletionSource<int>();
            HttpRequest.teacherInit(s => status.TrySetResult(s), err => status.TrySetResult(-100));
            Assert.True(status.Task.Wait(TimeSpan.FromSeconds(5)));
            return status.Task.Result;
        }

        [Fact]
        public void TheSeededTeacherCreatesTheRoomThenRejoinsIt()
        {
            server.SeedFile(SeedFile());
            RoomInfo.UserId = "1001";
            RoomInfo.RoomNo = new Random().Next(100000, 999999).ToString();
            RoomInfo.UserSig = null;
            HttpRequest.CommonLogin(err => Assert.Fail(err), "", "", "");

            // 0: LoginViewModel.Submit logs in and creates the classroom.
            Assert.Equal(0, TeacherInit());
            Assert.Equal(0, Await(done => SdkManager.InitTicSdk(json => { }, done)));
            Assert.Equal(0, Await(SdkManager.Login));
            Assert.Equal(0, Await(SdkManager.CreateClassroom));
            var sent = new TaskCompletionSource<bool>();
            HttpRequest.SendClassStatus("ACTIVATE", () => sent.TrySetResult(true), () => sent.TrySetResult(false));
            Assert.True(sent.Task.Wait(5000) && sent.Task.Result);

            // Once activated, the next entry joins it (1).
            Assert.Equal(1, TeacherInit());
            Assert.Equal(0, Await(SdkManager.JoinClassroom));
        }

        [Fact]
        public void NoAssistantListReadsAsNoAssistants()
        {
            server.Seed(RequestUrl.AssistantList, null);
            Assert.Empty((IEnumerable<object>)HttpRequest.getAssistantList());
        }
    }
}
