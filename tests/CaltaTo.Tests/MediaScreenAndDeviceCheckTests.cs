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
    /// <summary>
    /// Screen sharing, the device check and the log upload, through the layers as
    /// InteractionViewModel, SystemHardWareCheckViewModel, MicDetectiveView and
    /// MainViewModel.ExecExit call them. In the Backend collection, which runs alone, because the
    /// SDK's listener and devices are shared.
    /// </summary>
    [Collection("Backend")]
    public class MediaScreenAndDeviceCheckTests : IDisposable
    {
        private readonly BackendServer server = TestBackend.Start();
        private readonly ConcurrentQueue<List<KeyValue>> events = new ConcurrentQueue<List<KeyValue>>();

        public MediaScreenAndDeviceCheckTests()
        {
            SdkManager.InitTicSdk(0, json => events.Enqueue(JsonConverter.Deserialize<Dictionary<string, string>>(json).ToKeyValueList()), (module, code, msg) => { });
        }

        public void Dispose()
        {
            server.Stop();
        }

        private List<KeyValue> Event(string action)
        {
            List<KeyValue> found = null;
            Assert.True(SpinWait.SpinUntil(() => (found = events.LastOrDefault(e => e.FindValue("Action") == action)) != null, 5000), action);
            return found;
        }

        /// <summary>
        /// MediaListViewModel.AddMediaFile reads the probe this way: a video of 1080p or less with a
        /// frame rate is accepted, one that can't be read gives fps 0 and is refused, and a missing
        /// file gives no figures and is skipped.
        /// </summary>
        [Fact]
        public void TheMediaListReadsAVideosOwnSizeAndRate()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            File.WriteAllBytes(path, TestMedia.Mp4(1280, 720, 25, 50));
            try
            {
                var info = TICWrapper.GetVodFileInfo(path).ToContentString().Deserialize<Dictionary<string, string>>().ToKeyValueList();
                Assert.Equal((1280, 720, "25"), (info.FindValue("videoWidth").ToInt32(), info.FindValue("videoHeight").ToInt32(), info.FindValue("videoFps")));

                File.WriteAllBytes(path, new byte[64]);
                Assert.Equal("0", TICWrapper.GetVodFileInfo(path).ToContentString().Deserialize<Dictionary<string, string>>().ToKeyValueList().FindValue("videoFps"));
                Assert.Null(TICWrapper.GetVodFileInfo(path + ".gone").ToContentString().Deserialize<Dictionary<string, string>>().ToKeyValueList());
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>SwitchScreenCapture clears the sub stream and shares the desktop (0); the stop comes back as OnScreenCaptureStoped.</summary>
        [Fact]
        public void ScreenSharingStartsOnTheDesktopAndItsStopIsReported()
        {
            RoomInfo.SdkAppId = 1400000001;
            RoomInfo.UserId = "t1001";
            RoomInfo.UserSig = "sig-t1001";
            RoomInfo.RoomNo = new Random().Next(100000, 999999).ToString();
            SdkManager.Login((m, c, e) => { });
            SdkManager.CreateClassroom((m, c, e) => { });
            SdkManager.JoinClassroom((m, c, e) => { });

            SdkManager.clearSubstream();
            SdkManager.StartScreenCapture(0);
            SdkManager.StopScreenCapture();
            Assert.Equal("0", Event("OnScreenCaptureStoped").FindValue("reason"));
        }

        /// <summary>
        /// The device check without a room: StartSpeedTest asks the backend for a temporary
        /// signature and tests the line under it, and the mic test reports the chosen mic. A
        /// refused signature is reported, and the check marks the line failed.
        /// </summary>
        [Fact]
        public void TheDeviceCheckTestsTheLineUnderATempSignAndTheChosenMic()
        {
            RoomInfo.SdkAppId = 0;
            RoomInfo.UserId = "";
            RoomInfo.UserSig = "";
            server.Seed(RequestUrl.DeviceTempSign, JObject.Parse("{sdkAppId: 1400000002, userId: 'check-1', userSig: 'sig-check-1'}"));
            Assert.True(HttpRequest.GetCheckDeviceTempSign());
            SdkManager.startSpeedTest(RoomInfo.SdkAppId, RoomInfo.UserId, RoomInfo.UserSig);
            Assert.Equal("check-1", Event("onSpeedTest").FindValue("userId"));

            string micId = "check-mic-" + Guid.NewGuid();
            ClassroomRemote.PlugDevice(DeviceType.Mic, micId, "USB Mic");
            ClassroomRemote.SetMicLevel(micId, 45);
            TICWrapper.SetCurrentMic(micId);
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

            server.SeedFailure(RequestUrl.DeviceTempSign, 500, "no sign");
            Assert.False(HttpRequest.GetCheckDeviceTempSign());
        }

        /// <summary>ExecExit writes IsManual only when the upload tool starts; a missing tool is reported as not started.</summary>
        [Fact]
        public void AMissingLogUploadToolIsReportedAsNotStarted()
        {
            Assert.False(ProcessManager.StartProcess("MissingUploadLog.exe", "tearcherId:t1 userId:u1", false, false));
        }
    }
}
