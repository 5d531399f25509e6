using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using ClassroomSdk;

namespace CaltaTo.BLL
{
    public static partial class SdkManager
    {
        // The custom capture's frame while the camera is off: a black 640x360 BGRA picture.
        private const int LiveFrameWidth = 640;
        private const int LiveFrameHeight = 360;
        private static byte[] liveFrame;
        private static string teacherVideoUserId;
        private static string teacherSubVideoUserId;

        /// <summary>
        /// Runs when the SDK reports that screen sharing stopped (OnScreenCaptureStoped).
        /// </summary>
        public static Action OnStopScreenCaptureStoped;

        /// <summary>Draws the local camera in hwnd and sets the camera's encoding.</summary>
        public static void SetVideoParam(int hwnd)
        {
            Classroom.SetLocalView(hwnd);
            Classroom.SetVideoEncoderParam(LiveFrameWidth, LiveFrameHeight, 15, 600);
        }

        public static void EnableCustomVideoCapture(bool enable)
        {
            Classroom.EnableCustomVideoCapture(enable);
        }

        /// <summary>Pushes one frame of the custom capture (called about ten times a second).</summary>
        public static void SetLiveFrame()
        {
            if (liveFrame == null)
            {
                var frame = new byte[LiveFrameWidth * LiveFrameHeight * 4];
                for (int i = 3; i < frame.Length; i += 4)
                {
                    frame[i] = 255;
                }
                liveFrame = frame;
            }
            int code = Classroom.SendCustomVideoFrame(liveFrame, LiveFrameWidth, LiveFrameHeight);
            if (code != 0)
            {
                LogHelper.Warn("自定义视频帧发送失败：" + code);
            }
        }

        /// <summary>
        /// Mixes the stream for the bypass live: the shared whiteboard (sub stream) fills the
        /// picture and the teacher's camera sits in the top-right corner.
        /// </summary>
        public static void SetMixTranscodingConfig()
        {
            int code = Classroom.SetMixTranscoding(new List<MixLayout>
            {
                new MixLayout { UserId = RoomInfo.UserId, Stream = StreamType.Sub, X = 0, Y = 0, Width = 1280, Height = 720 },
                new MixLayout { UserId = RoomInfo.UserId, Stream = StreamType.Main, X = 960, Y = 0, Width = 320, Height = 180 },
            });
            if (code != 0)
            {
                LogHelper.Error("设置旁路混流失败：" + code);
            }
        }

        public static void ViewTeacherVedio(int hwnd, string userId)
        {
            teacherVideoUserId = userId;
            LogFailure("显示老师视频", Classroom.StartRemoteView(userId, StreamType.Main, hwnd));
        }

        public static void StopViewTeacherVedio()
        {
            if (teacherVideoUserId != null)
            {
                Classroom.StopRemoteView(teacherVideoUserId, StreamType.Main);
                teacherVideoUserId = null;
            }
        }

        public static void ViewTeacherSubVedio(int hwnd, string userId)
        {
            teacherSubVideoUserId = userId;
            LogFailure("显示老师辅流", Classroom.StartRemoteView(userId, StreamType.Sub, hwnd));
        }

        public static void StopViewTeacherSubVedio()
        {
            if (teacherSubVideoUserId != null)
            {
                Classroom.StopRemoteView(teacherSubVideoUserId, StreamType.Sub);
                teacherSubVideoUserId = null;
            }
        }

        /// <summary>Shares a window (its handle) or, with 0, the whole screen as the sub stream.</summary>
        public static void StartScreenCapture(int source)
        {
            LogFailure("开始屏幕共享", Classroom.StartScreenCapture(source));
        }

        public static void StopScreenCapture()
        {
            LogFailure("结束屏幕共享", Classroom.StopScreenCapture());
        }

        /// <summary>Stops whatever the sub stream is sharing, before another source is shared.</summary>
        public static void clearSubstream()
        {
            if (Classroom.ScreenSource != null)
            {
                Classroom.StopScreenCapture();
            }
        }

        public static void ToggleSystemAudioLoopback(bool enable)
        {
            Classroom.EnableSystemAudioLoopback(enable);
        }

        /// <summary>Opens or closes the current camera; true when that worked.</summary>
        public static bool OpenCamera(bool open)
        {
            return (open ? Classroom.StartCamera() : Classroom.StopCamera()) == 0;
        }

        /// <summary>The cameras' names, as SwitchCamera takes them.</summary>
        public static List<string> UpdateCameraList()
        {
            return Classroom.GetDevices(DeviceType.Camera).Select(d => d.Name).ToList();
        }

        public static void SwitchCamera(string name)
        {
            var camera = Classroom.GetDevices(DeviceType.Camera).FirstOrDefault(d => d.Name == name);
            LogFailure("切换摄像头" + name, camera == null ? ErrorCode.DeviceNotFound : Classroom.SelectDevice(DeviceType.Camera, camera.Id));
        }

        /// <summary>Whether the camera or mic captures from the device.</summary>
        public static bool IsDeviceActive(string deviceId)
        {
            return Classroom.IsDeviceActive(deviceId);
        }

        /// <summary>Opens or closes the current mic; true when that worked.</summary>
        public static bool OpenMic(bool open)
        {
            return (open ? Classroom.StartMic() : Classroom.StopMic()) == 0;
        }

        public static void MuteMic()
        {
            Classroom.MuteMic(true);
        }

        public static void StopLocalAudio()
        {
            Classroom.StopMic();
        }

        /// <summary>Reports voice volumes (onUserVoiceVolume) every intervalMs; 0 stops them.</summary>
        public static void enableVoice(int intervalMs)
        {
            Classroom.SetVolumeEvaluation(intervalMs);
        }

        public static void EnableAudioNS()
        {
            Classroom.EnableNoiseSuppression(true);
        }

        /// <summary>The mics as Key = device id, Value = name.</summary>
        public static List<KeyValue> GetMicDeviceList()
        {
            return Classroom.GetDevices(DeviceType.Mic).Select(ToKeyValue).ToList();
        }

        /// <summary>The current mic (Key = device id, Value = name), or null without one.</summary>
        public static KeyValue GetCurrentMicDevice()
        {
            var mic = Classroom.GetCurrentDevice(DeviceType.Mic);
            return mic == null ? null : ToKeyValue(mic);
        }

        public static void SwitchMic(string deviceId)
        {
            LogFailure("切换麦克" + deviceId, Classroom.SelectDevice(DeviceType.Mic, deviceId));
        }

        /// <summary>Measures the line to the service; the result arrives as onSpeedTest.</summary>
        public static void startSpeedTest(int sdkAppId, string userId, string userSig)
        {
            LogFailure("网络测速", Classroom.StartSpeedTest(sdkAppId, userId, userSig));
        }

        internal static void StartRemoteView(string userId, int hwnd)
        {
            LogFailure("显示远端视频" + userId, Classroom.StartRemoteView(userId, StreamType.Main, hwnd));
        }

        internal static void StopRemoteView(string userId)
        {
            Classroom.StopRemoteView(userId, StreamType.Main);
        }

        /// <summary>Reports the current mic's volume (OnTestMicVolume) every intervalMs.</summary>
        internal static void StartMicTest(int intervalMs)
        {
            LogFailure("麦克检测", Classroom.StartMicTest(intervalMs));
        }

        internal static void StopMicTest()
        {
            Classroom.StopMicTest();
        }

        /// <summary>The player's probe of a media file as JSON of strings ("" if it can't be read).</summary>
        internal static string GetMediaFileInfo(string path)
        {
            return Classroom.GetMediaFileInfo(path);
        }

        private static KeyValue ToKeyValue(Device device)
        {
            return new KeyValue { Key = device.Id, Value = device.Name };
        }

        private static void LogFailure(string what, int code)
        {
            if (code != 0)
            {
                LogHelper.Warn(string.Format("设备操作：{0}失败 Code:{1} {2}", what, code, ErrorCode.Describe(code)));
            }
        }
    }
}
