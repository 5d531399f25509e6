/*
 * Exercises the SDK wrapper's media, screen-capture and device-check paths, plus the resource
 * warning. SDK callbacks arrive as JSON on Listen, which queues each one as a key-value list.
 * Event then polls that queue for up to five seconds for the newest entry with a given Action.
 * ClassroomRemote plays the far side and the hardware, plugging devices and setting mic levels.
 * ResourceMonitorTests drives ResourceMonitor directly, with no backend.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Http;
using ClassroomSdk;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The media probe, screen sharing and the device check.</summary>
    public class MediaScreenAndDeviceCheckTests : IDisposable
    {
        private readonly BackendServer server = TestBackend.Start();
        /// <summary>
        /// The SDK callback fills this queue while Event's polling loop reads it, so it has to
        /// tolerate both at once.
        /// </summary>
        private readonly ConcurrentQueue<List<KeyValue>> events = new ConcurrentQueue<List<KeyValue>>();

        public MediaScreenAndDeviceCheckTests()
        {
            // Listen is registered when the instance is built, so every event during the test
            // lands in this instance's queue. SDK errors are ignored.
            SdkManager.InitTicSdk(0, Listen, (module, code, msg) => { });
        }

        private void Listen(string json)
        {
            events.Enqueue(JsonConverter.Deserialize<Dictionary<string, string>>(json).ToKeyValueList());
        }

        public void Dispose()
        {
            server.Stop();
        }

        private List<KeyValue> Event(string action)
        {
            List<KeyValue> found = null;
            // Takes the last matching event rather than the first. If none arrives within 5000 ms,
            // the assertion fails with the action name as its message.
            Assert.True(SpinWait.SpinUntil(() => (found = events.LastOrDefault(e => e.FindValue("Action") == action)) != null, 5000), action);
            return found;
        }

        /// <summary>MediaListViewModel.AddMediaFile reads a video's own size and rate.</summary>
        [Fact]
        public void TheMediaListReadsAVideosOwnSizeAndRate()
        {
            // A unique temp name keeps runs apart, and the finally deletes the file even if
            // reading it fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            File.WriteAllBytes(path, TestMedia.Mp4(1280, 720, 25, 50));
            try
            {
                // The file info comes back as JSON with string values. Width and height are
                // therefore parsed as numbers, while the frame rate is compared as text.
                var info = TICWrapper.GetVodFileInfo(path).ToContentString().Deserialize<Dictionary<string, string>>().ToKeyValueList();
                Assert.Equal((1280, 720, "25"), (info.FindValue("videoWidth").ToInt32(), info.FindValue("videoHeight").ToInt32(), info.FindValue("videoFps")));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>SwitchScreenCapture shares the desktop (0); the stop comes back as OnScreenCaptureStoped.</summary>
        [Fact]
        public void ScreenSharingStartsOnTheDesktopAndItsStopIsReported()
        {
            TestBackend.JoinRoom(Listen);
            SdkManager.clearSubstream();
            SdkManager.StartScreenCapture(0);
            SdkManager.StopScreenCapture();
            // The test passes once the stop event appears, because Event asserts when it times
            // out.
            Event("OnScreenCaptureStoped");
        }

        /// <summary>Without a room StartSpeedTest tests the line under a temporary signature; a refused one fails it.</summary>
        [Fact]
        public void TheDeviceCheckTestsTheLineUnderATempSignAndTheChosenMic()
        {
            // The app id, user and signature are blanked first, so the values used below can only
            // have come from the temp-sign response.
            RoomInfo.SdkAppId = 0;
            RoomInfo.UserId = "";
            RoomInfo.UserSig = "";
            server.Seed(RequestUrl.DeviceTempSign, JObject.Parse("{sdkAppId: 1400000002, userId: 'check-1', userSig: 'sig-check-1'}"));
            Assert.True(HttpRequest.GetCheckDeviceTempSign());
            SdkManager.startSpeedTest(RoomInfo.SdkAppId, RoomInfo.UserId, RoomInfo.UserSig);
            // The speed test's event carries check-1, the seeded temporary user, which shows the
            // test ran under that signature.
            Assert.Equal("check-1", Event("onSpeedTest").FindValue("userId"));

            // A unique mic id keeps this device apart from any other plugged device. Its level of
            // 45 is the value the volume event must report.
            string micId = "check-mic-" + Guid.NewGuid();
            ClassroomRemote.PlugDevice(DeviceType.Mic, micId, "USB Mic");
            ClassroomRemote.SetMicLevel(micId, 45);
            TICWrapper.SetCurrentMic(micId);
            // The finally stops the mic test and unplugs the mic even when no volume event
            // arrives.
            TICWrapper.StartMicDeviceTest(50);
            try
            {
                Assert.Equal("45", Event("OnTestMicVolume").FindValue("volume"));
            }
            finally
            {
                TICWrapper.StopMicDeviceTest();
                ClassroomRemote.UnplugDevice(micId);
            }

            // A 500 response from the temp-sign endpoint makes GetCheckDeviceTempSign return
            // false.
            server.SeedFailure(RequestUrl.DeviceTempSign, 500, "no sign");
            Assert.False(HttpRequest.GetCheckDeviceTempSign());
        }
    }

    /// <summary>The resource warning that MainViewModel shows and closes as the SDK reports the load.</summary>
    public class ResourceMonitorTests
    {
        [Fact]
        public void WarningShowsOnceWhenTheLoadIsHighAndHidesWhenItDrops()
        {
            var calls = new List<(bool show, string msg)>();
            // A first update at 0 and 0 sets a known low state, and its calls are then cleared so
            // that only the sequence below is counted.
            ResourceMonitor.RegistWarning((show, msg) => calls.Add((show, msg)));
            ResourceMonitor.UpdateResourceInfo(0, 0);
            calls.Clear();

            // Trace: CPU at 95 shows a CPU warning; 97 is still high and adds no call; 89 hides
            // the warning. Memory at 92 with CPU at 10 then shows the memory warning, making three
            // calls in all.
            ResourceMonitor.UpdateResourceInfo(95, 0);
            ResourceMonitor.UpdateResourceInfo(97, 0);
            ResourceMonitor.UpdateResourceInfo(89, 0);
            ResourceMonitor.UpdateResourceInfo(10, 92);

            Assert.Equal(3, calls.Count);
            Assert.True(calls[0].show);
            Assert.Contains("CPU", calls[0].msg);
            Assert.False(calls[1].show);
            Assert.True(calls[2].show);
            Assert.Contains("内存", calls[2].msg);
        }
    }
}
