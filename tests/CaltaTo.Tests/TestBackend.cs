using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    internal static class TestBackend
    {
        /// <summary>A loopback port that is free now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the backend stand-in and points the program's requests at it.</summary>
        public static BackendServer Start(Action onAuthExpired = null)
        {
            int port = FreePort();
            var server = new BackendServer();
            server.Start(port);
            LiveHttpRequestUtil.UpdateGlobalInfo("token-1", "2001", "1001", $"http://127.0.0.1:{port}/", onAuthExpired ?? (() => { }));
            return server;
        }

        /// <summary>Seeds the server with the shipped stubs/Backend/seed.json.</summary>
        public static BackendServer Seeded(this BackendServer server)
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "Backend", "seed.json"))) dir = Path.GetDirectoryName(dir);
            server.SeedFile(Path.Combine(dir, "stubs", "Backend", "seed.json"));
            return server;
        }

        /// <summary>Waits (at most 5 s) until the server has count requests of the route.</summary>
        public static void Received(this BackendServer server, string route, int count = 1)
        {
            Assert.True(SpinWait.SpinUntil(() => server.Requests(route).Count == count, 5000));
        }

        /// <summary>Starts a call; the value its callback hands over within 5 s.</summary>
        public static T Wait<T>(Action<Action<T>> call)
        {
            var done = new TaskCompletionSource<T>();
            call(value => done.TrySetResult(value));
            Assert.True(done.Task.Wait(5000), "no callback within 5 s");
            return done.Task.Result;
        }

        /// <summary>MainViewModel's entry (LoginViewModel.Submit): the room's status, or -100 on failure.</summary>
        public static int TeacherInit() => Wait<int>(done => HttpRequest.teacherInit(done, err => done(-100)));

        /// <summary>What a student's client posts to the route: the answer's result.</summary>
        public static JToken Student(string route, object body)
        {
            var content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            using (var client = new HttpClient())
            {
                return JObject.Parse(client.PostAsync(RequestUrl.adress + route, content).Result.Content.ReadAsStringAsync().Result)["result"];
            }
        }

        /// <summary>The code an SDK call hands its callback.</summary>
        public static int Await(Action<Action<int, int, string>> call)
        {
            return Wait<int>(done => call((module, code, msg) => done(code)));
        }

        /// <summary>Starts the SDK for the teacher t1001 in a fresh room, logged in and joined.</summary>
        public static void JoinRoom(Action<string> listener)
        {
            RoomInfo.SdkAppId = 1400000001;
            RoomInfo.UserId = RoomInfo.TeacherId = "t1001";
            RoomInfo.UserSig = "sig-t1001";
            RoomInfo.RoomNo = new Random().Next(100000, 999999).ToString();
            Assert.Equal(0, Await(done => SdkManager.InitTicSdk(listener, done)));
            Assert.Equal(0, Await(SdkManager.Login));
            Assert.Equal(0, Await(SdkManager.CreateClassroom));
            Assert.Equal(0, Await(SdkManager.JoinClassroom));
        }
    }
}
