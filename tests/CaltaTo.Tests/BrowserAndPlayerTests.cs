/*
 * Starts the page-facing WebSocket server once, sends it page messages and checks that they reach
 * the action registered for their module, or are refused with code -1. It opens, readdresses and
 * closes a named window in the browser render process, and checks the result over that process's
 * named pipe. It plays a generated MP4 through PocketPlayerManager, feeding the SDK's events back
 * to it by reflection. It also downloads an oral recording from a one-shot local HTTP listener and
 * plays it to the end through MediaPlayerHelper. Static player and server state is restored in
 * finally blocks so later tests start clean.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    public class BrowserAndPlayerTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The static Lazy lets the first test that connects start the server, and it is started
        /// only once for all tests in the class.
        /// </summary>
        private static readonly Lazy<bool> server = new Lazy<bool>(() =>
        {
            WebSocketManager.Start();
            return true;
        });

        private static async Task<ClientWebSocket> ConnectPage()
        {
            // Reading Value forces the start before the first connect.
            Assert.True(server.Value);
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri("ws://" + ConfigHelper.GetAppConfig("WebSocketHost") + ":" + WebSocketManager.Port + "/"), CancellationToken.None);
            return socket;
        }

        private static Task SendText(ClientWebSocket socket, string text)
        {
            return socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        [Fact]
        public async Task PageMessageReachesTheActionRegisteredForItsModule()
        {
            var received = new TaskCompletionSource<SocketData>();
            // Each test registers its own module name, so one test's handler never sees the other
            // test's messages.
            WebSocketManager.ActionList.Add("StudentVoteTest", data => received.TrySetResult(data));
            using (ClientWebSocket page = await ConnectPage())
            {
                await SendText(page, "{\"module\":\"StudentVoteTest\",\"action\":\"StartVote\",\"param\":{\"voteId\":\"12\",\"type\":1,\"options\":[\"A\",\"B\"]}}");
                // WhenAny against a 5-second delay keeps a lost message from hanging the test;
                // Assert.Same fails if the delay finishes first.
                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(Wait)));
            }
            SocketData message = received.Task.Result;
            Assert.Equal("StartVote", message.action);
            // GetParam gives every value as text: the number 1 as "1", the array as compact JSON,
            // and null for a key the message lacks.
            Assert.Equal("12", message.GetParam("voteId"));
            Assert.Equal("1", message.GetParam("type"));
            Assert.Equal("[\"A\",\"B\"]", message.GetParam("options"));
            Assert.Null(message.GetParam("text"));
        }

        [Fact]
        public async Task MessageForAnUnregisteredModuleIsRefusedAndNotRouted()
        {
            bool routed = false;
            WebSocketManager.ActionList.Add("TestPaperTest", data => routed = true);
            using (ClientWebSocket page = await ConnectPage())
            {
                // Both an unknown module and text that is not JSON must be answered with code -1.
                foreach (string text in new[] { "{\"module\":\"NoSuchModule\",\"action\":\"StartTest\"}", "not json" })
                {
                    await SendText(page, text);
                    // Only one receive is read, so the whole reply must fit in these 1024 bytes or
                    // the parse fails.
                    var buffer = new byte[1024];
                    Task<WebSocketReceiveResult> answer = page.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(Wait)));
                    Assert.Equal(-1, (int)JObject.Parse(Encoding.UTF8.GetString(buffer, 0, answer.Result.Count))["code"]);
                }
            }
            // The handler registered here must not run for either refused message.
            Assert.False(routed);
        }

        [Fact]
        public void NamedBrowserWindowIsOpenedMovedAndClosedInTheRenderProcess()
        {
            const string name = "测试窗口";
            BrowserClientManager.StartBrowserProcess("");
            try
            {
                Assert.True(BrowserClientManager.IsBrowserStarted());
                Assert.False(BrowserClientManager.IsBrowserWindowExist(name));
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo { ParentHandle = new IntPtr(42), Width = 867, Height = 650, Name = name, Url = "H5/a.html?port=1" });
                Assert.True(BrowserClientManager.IsBrowserWindowExist(name));

                BrowserClientManager.ChangeAdress(name, "H5/b.html?port=2");
                // Asking the render process itself shows the new address reached that process, not
                // only the manager's own state.
                Assert.Equal("H5/b.html?port=2", (string)AskRenderProcess(name)["url"]);

                BrowserClientManager.CloseWindow(name);
                Assert.False(BrowserClientManager.IsBrowserWindowExist(name));
            }
            finally
            {
                // Killing the process in finally keeps a failed assertion from leaving the render
                // process running for later tests.
                BrowserClientManager.KillProcess();
            }
            Assert.False(BrowserClientManager.IsBrowserStarted());
        }

        /// <summary>Reads a window's state from the render process on a connection of its own.</summary>
        private static JObject AskRenderProcess(string name)
        {
            // "." is the local machine; the pipe name comes from app config, as the manager's own
            // connection is expected to use.
            using (var pipe = new NamedPipeClientStream(".", ConfigHelper.GetAppConfig("BrowserPipeName"), PipeDirection.InOut))
            {
                // Connect waits up to 5000 ms and throws if the render process is not serving the
                // pipe.
                pipe.Connect(5000);
                var reader = new StreamReader(pipe);
                // AutoFlush sends the request line at once; without it the request would stay
                // buffered and ReadLine would wait forever.
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                // Formatting.None keeps the JSON on one line, because the exchange is one line per
                // message.
                writer.WriteLine(new JObject { ["cmd"] = "get", ["name"] = name }.ToString(Newtonsoft.Json.Formatting.None));
                return (JObject)JObject.Parse(reader.ReadLine())["window"];
            }
        }
    
        [Fact]
        public void PocketPlayerPlaysPausesSeeksAndCompletes()
        {
            // A GUID file name in the temp folder keeps runs from colliding.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            File.WriteAllBytes(path, TestMedia.Mp4(640, 360, 25, 15));
            var shown = new ConcurrentQueue<string>();
            var positions = new ConcurrentQueue<long>();
            // As MainViewModel.ListenerCallBack hands the SDK's events on, by name, to PocketPlayerManager.
            SdkManager.InitTicSdk(json =>
            {
                List<KeyValue> retList = JsonConverter.Deserialize<Dictionary<string, string>>(json).ToKeyValueList();
                // GetMethod returns null for an action name with no matching public static method
                // taking a List<KeyValue>, so such events are ignored.
                typeof(PocketPlayerManager).GetMethod(retList.FindValue("Action"), new[] { typeof(List<KeyValue>) })?.Invoke(null, new object[] { retList });
            }, (module, code, msg) => { });
            // Every UI notification is recorded. At each "Position" notification the current
            // position is also queued, so the resume check can see where playback restarted.
            PocketPlayerManager.UpdateUI = name =>
            {
                shown.Enqueue(name);
                if (name == "Position") positions.Enqueue(PocketPlayerManager.Position);
            };
            try
            {
                PocketPlayerManager.Init(0);
                string error = null;
                PocketPlayerManager.Play(new MediaFile { Name = "lesson.mp4", Path = path, Extension = "mp4", Type = 1 }, e => error = e);
                Assert.Null(error);
                // The generated clip reports a total length of 600.
                Assert.Equal(600, PocketPlayerManager.TotalLength);
                Assert.True(PocketPlayerManager.IsPlayingVideo);
                // SpinUntil polls until playback moves past 0 or 5 seconds pass.
                Assert.True(SpinWait.SpinUntil(() => PocketPlayerManager.Position > 0, Wait));

                PocketPlayerManager.Pause();
                Assert.Equal(MediaPlayerStatus.Pause, PocketPlayerManager.PlayStatus);

                // Setting Percent seeks: 50 percent of a total length of 600 gives position 300.
                PocketPlayerManager.Percent = 50;
                Assert.Equal(300, PocketPlayerManager.Position);
                // Clearing the queue leaves only positions reported after the seek, so the first
                // one shows where playback resumed.
                positions.Clear();
                PocketPlayerManager.Resume();
                Assert.True(SpinWait.SpinUntil(() => shown.Contains("ShowVideoCompleteHint"), Wait));
                // A first position of at least 300 means playback went on from the seek point, not
                // from the start.
                Assert.True(positions.TryPeek(out long first) && first >= 300);
                // On completion the player stops and resets its position to 0.
                Assert.Equal(MediaPlayerStatus.Stop, PocketPlayerManager.PlayStatus);
                Assert.Equal(0, PocketPlayerManager.Position);

                // A path that does not exist must be reported through the error callback.
                PocketPlayerManager.Play(new MediaFile { Name = "gone.mp3", Path = path + ".none", Extension = "mp3" }, e => error = e);
                Assert.NotNull(error);
            }
            finally
            {
                // Clearing UpdateUI stops later player events from writing into this test's
                // queues.
                PocketPlayerManager.UpdateUI = null;
                File.Delete(path);
            }
        }
    
        [Fact]
        public async Task OralRecordingIsDownloadedAndPlayedToTheEnd()
        {
            // An MP3 frame header (128 kbit/s, 44.1 kHz), then silence: about 300 ms.
            byte[] audio = new byte[4800];
            new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.CopyTo(audio, 0);
            // Port 0 lets the system pick a free port; LocalEndpoint later gives the host and port
            // for the URL.
            var files = new TcpListener(IPAddress.Loopback, 0);
            files.Start();
            // A one-shot HTTP server: it accepts one connection, skips the request headers and
            // answers with the audio as the body.
            _ = Task.Run(async () =>
            {
                using (TcpClient client = await files.AcceptTcpClientAsync())
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // ReadLineAsync gives an empty line at the end of the headers and null if the
                    // stream closes; either one ends the loop.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + audio.Length + "\r\nConnection: close\r\n\r\n"));
                    await stream.WriteAsync(audio);
                }
            });
            var score = new OralScore { UserId = "1001", AudioSource = "http://" + files.LocalEndpoint + "/oral/1001.mp3", AudioStatus = MediaPlayerStatus.ReadyNoPlaying };
            var played = new TaskCompletionSource<bool>();
            // Completion sets true and an error sets false, so a failure ends the wait at once
            // instead of after the timeout.
            MediaPlayerHelper.OnPlayComplete = () => played.TrySetResult(true);
            MediaPlayerHelper.OnError = error => played.TrySetResult(false);
            try
            {
                MediaPlayerHelper.Play(score);
                // The status is already PlayingDown when Play returns, before the download has
                // finished.
                Assert.Equal(MediaPlayerStatus.PlayingDown, score.AudioStatus);
                Assert.True(MediaPlayerHelper.IsPalyingStatus(MediaPlayerHelper.Status));
                Assert.Same(played.Task, await Task.WhenAny(played.Task, Task.Delay(Wait)));
                Assert.True(played.Task.Result);
                Assert.True(MediaPlayerHelper.CheckFileIsPlaying(score.AudioSource));
                // The downloaded file must have the same length as the body the listener sent.
                Assert.Equal(audio.Length, new FileInfo(MediaPlayerHelper.FileName).Length);
            }
            finally
            {
                // The player is closed before its downloaded file is deleted.
                MediaPlayerHelper.Close();
                MediaPlayerHelper.DeleteAudioFile();
                MediaPlayerHelper.OnPlayComplete = null;
                MediaPlayerHelper.OnError = null;
                files.Stop();
            }
        }
    }
}
