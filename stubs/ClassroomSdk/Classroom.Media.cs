// Stand-in for the outside classroom SDK: the audio/video side. It holds a few named mics,
// speakers and cameras, what is captured and shared, the volume and mic-test timers and the
// speed test, checks the remote-view and mixing calls, and raises the events that follow.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using PlayerEngine;

namespace ClassroomSdk
{
    public enum DeviceType
    {
        Mic = 0,
        Speaker = 1,
        Camera = 2
    }

    public enum DeviceState
    {
        Add = 0,
        Remove = 1,
        Active = 2
    }

    public enum StreamType
    {
        Main = 0,
        Sub = 1
    }

    public sealed class Device
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public DeviceType Type { get; internal set; }
        /// <summary>Input level 0..100 (mics).</summary>
        public int Level { get; internal set; }

        internal Device Copy()
        {
            return (Device)MemberwiseClone();
        }
    }

    /// <summary>One stream's place in the mixed picture.</summary>
    public sealed class MixLayout
    {
        public string UserId { get; set; }
        public StreamType Stream { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public static partial class Classroom
    {
        private static readonly List<Device> devices = new List<Device>
        {
            new Device { Id = "mic-builtin", Name = "Built-in Microphone", Type = DeviceType.Mic },
            new Device { Id = "mic-headset", Name = "USB Headset Microphone", Type = DeviceType.Mic },
            new Device { Id = "spk-builtin", Name = "Built-in Speakers", Type = DeviceType.Speaker },
            new Device { Id = "spk-headset", Name = "USB Headset", Type = DeviceType.Speaker },
            new Device { Id = "cam-integrated", Name = "Integrated Camera", Type = DeviceType.Camera },
            new Device { Id = "cam-usb", Name = "USB Camera", Type = DeviceType.Camera },
        };
        private static readonly Dictionary<DeviceType, string> currentDevices = new Dictionary<DeviceType, string>
        {
            { DeviceType.Mic, "mic-builtin" },
            { DeviceType.Speaker, "spk-builtin" },
            { DeviceType.Camera, "cam-integrated" },
        };
        private static string cameraInUse;
        private static string micInUse;
        private static bool micMuted;
        private static bool customCapture;
        private static int? screenSource;
        /// <summary>
        /// rttMs starts at 40 and is what StartSpeedTest reports as the rtt. No round trip is timed
        /// here, whereas a real speed test measures it over the network.
        /// </summary>
        private static int rttMs = 40;
        private static Timer volumeTimer;
        private static Timer micTestTimer;

        /// <summary>The source being shared (window handle, or 0 for the screen), or null.</summary>
        public static int? ScreenSource { get { lock (sync) { return screenSource; } } }

        public static List<Device> GetDevices(DeviceType type)
        {
            lock (sync) { return devices.Where(d => d.Type == type).Select(d => d.Copy()).ToList(); }
        }

        public static Device GetCurrentDevice(DeviceType type)
        {
            lock (sync) { return FindDevice(CurrentId(type))?.Copy(); }
        }

        public static int SelectDevice(DeviceType type, string deviceId)
        {
            lock (sync)
            {
                var device = FindDevice(deviceId);
                if (device == null || device.Type != type)
                    return ErrorCode.DeviceNotFound;
                currentDevices[type] = deviceId;
                // A running capture moves over to the newly chosen device.
                if (type == DeviceType.Camera && cameraInUse != null)
                    cameraInUse = deviceId;
                if (type == DeviceType.Mic && micInUse != null)
                    micInUse = deviceId;
            }
            RaiseDevice(deviceId, type, DeviceState.Active);
            return ErrorCode.Ok;
        }

        /// <summary>Whether a capture runs on the device.</summary>
        public static bool IsDeviceActive(string deviceId)
        {
            lock (sync) { return deviceId != null && (deviceId == cameraInUse || deviceId == micInUse); }
        }

        public static int StartCamera()
        {
            int code;
            lock (sync)
            {
                var camera = FindDevice(CurrentId(DeviceType.Camera));
                code = camera == null ? ErrorCode.NoDevice : ErrorCode.Ok;
                if (camera != null)
                    cameraInUse = camera.Id;
            }
            Raise("OnOpenCamera", CodeFields(code));
            return code;
        }

        public static int StopCamera()
        {
            lock (sync) { cameraInUse = null; }
            Raise("OnCloseCamera", CodeFields(ErrorCode.Ok));
            return ErrorCode.Ok;
        }

        public static int StartMic()
        {
            int code;
            lock (sync)
            {
                var mic = FindDevice(CurrentId(DeviceType.Mic));
                code = mic == null ? ErrorCode.NoDevice : ErrorCode.Ok;
                if (mic != null)
                {
                    micInUse = mic.Id;
                    micMuted = false;
                }
            }
            Raise("OnOpenMic", CodeFields(code));
            return code;
        }

        public static int StopMic()
        {
            lock (sync) { micInUse = null; }
            Raise("OnCloseMic", CodeFields(ErrorCode.Ok));
            return ErrorCode.Ok;
        }

        /// <summary>Keeps capturing but sends silence while muted.</summary>
        public static void MuteMic(bool mute)
        {
            lock (sync) { micMuted = mute; }
        }

        public static void EnableNoiseSuppression(bool enable)
        {
            Log(SdkModule.Rtc, "noise suppression " + enable);
        }

        public static void EnableSystemAudioLoopback(bool enable)
        {
            Log(SdkModule.Rtc, "system audio loopback " + enable);
        }

        /// <summary>Raises onUserVoiceVolume every intervalMs while in a classroom; 0 stops it.</summary>
        public static void SetVolumeEvaluation(int intervalMs)
        {
            lock (sync)
            {
                volumeTimer?.Dispose();
                volumeTimer = intervalMs > 0 ? new Timer(_ => RaiseVolumes(), null, intervalMs, intervalMs) : null;
            }
        }

        /// <summary>Raises OnTestMicVolume with the current mic's level every intervalMs.</summary>
        public static int StartMicTest(int intervalMs)
        {
            lock (sync)
            {
                if (FindDevice(CurrentId(DeviceType.Mic)) == null)
                    return ErrorCode.NoDevice;
                if (intervalMs <= 0)
                    return ErrorCode.InvalidParameter;
                micTestTimer?.Dispose();
                micTestTimer = new Timer(_ => RaiseMicTest(), null, intervalMs, intervalMs);
            }
            return ErrorCode.Ok;
        }

        public static void StopMicTest()
        {
            lock (sync)
            {
                micTestTimer?.Dispose();
                micTestTimer = null;
            }
        }

        /// <summary>
        /// This is only logged, so nothing is drawn into the window handle. A real SDK renders the
        /// local camera preview there.
        /// </summary>
        public static void SetLocalView(int hwnd)
        {
            Log(SdkModule.Rtc, "local view " + hwnd);
        }

        public static void SetVideoEncoderParam(int width, int height, int fps, int kbps)
        {
            Log(SdkModule.Rtc, "encoder " + width + "x" + height + "@" + fps + "/" + kbps + "kbps");
        }

        public static void EnableCustomVideoCapture(bool enable)
        {
            lock (sync) { customCapture = enable; }
        }

        /// <summary>Takes one BGRA frame of the custom capture.</summary>
        public static int SendCustomVideoFrame(byte[] bgra, int width, int height)
        {
            lock (sync)
            {
                if (!customCapture)
                    return ErrorCode.CustomCaptureOff;
                // For example, a 640×360 frame must be exactly 640 × 360 × 4 = 921600 bytes, or
                // the call returns InvalidParameter. A frame that passes every check is then
                // dropped, not pushed into a stream as a real custom capture would do.
                if (bgra == null || width <= 0 || height <= 0 || bgra.Length != width * height * 4)
                    return ErrorCode.InvalidParameter;
                return CheckInRoom();
            }
        }

        /// <summary>Shares a window (its handle) or, with 0, the screen as the sub stream.</summary>
        public static int StartScreenCapture(int source)
        {
            lock (sync)
            {
                int code = CheckInRoom();
                if (code == ErrorCode.Ok)
                    screenSource = source;
                return code;
            }
        }

        public static int StopScreenCapture()
        {
            lock (sync)
            {
                if (screenSource == null)
                    return ErrorCode.NotCapturing;
                screenSource = null;
            }
            Raise("OnScreenCaptureStoped", new Dictionary<string, string> { { "reason", "0" } });
            return ErrorCode.Ok;
        }

        public static int StartRemoteView(string user, StreamType stream, int hwnd)
        {
            lock (sync)
            {
                int code = CheckInRoom();
                return code == ErrorCode.Ok && string.IsNullOrEmpty(user) ? ErrorCode.InvalidParameter : code;
            }
        }

        public static int StopRemoteView(string user, StreamType stream)
        {
            lock (sync) { return CheckInRoom(); }
        }

        public static int SetMixTranscoding(IList<MixLayout> layouts)
        {
            lock (sync)
            {
                int code = CheckInRoom();
                return code == ErrorCode.Ok && (layouts == null || layouts.Count == 0) ? ErrorCode.InvalidParameter : code;
            }
        }

        /// <summary>Takes {"api": name, "params": {...}}.</summary>
        public static int CallExperimentalApi(string json)
        {
            try
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    if (!doc.RootElement.TryGetProperty("api", out JsonElement api) || api.ValueKind != JsonValueKind.String)
                        return ErrorCode.InvalidParameter;
                    Log(SdkModule.Rtc, "experimental api " + api.GetString());
                    return ErrorCode.Ok;
                }
            }
            catch (JsonException)
            {
                return ErrorCode.InvalidParameter;
            }
        }

        /// <summary>Measures the network as it stands and raises onSpeedTest.</summary>
        public static int StartSpeedTest(int sdkAppId, string user, string sig)
        {
            int rtt;
            lock (sync)
            {
                if (sdkAppId == 0 || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(sig))
                    return ErrorCode.InvalidParameter;
                rtt = rttMs;
            }
            Raise("onSpeedTest", new Dictionary<string, string> { { "userId", user }, { "rtt", rtt.ToString() } });
            return ErrorCode.Ok;
        }

        /// <summary>Checks that the whiteboard may start: it needs a joined classroom.</summary>
        public static int InitBoard(int hwnd)
        {
            int code;
            lock (sync) { code = CheckInRoom(); }
            if (code != ErrorCode.Ok)
            {
                Raise("OnTEBError", new Dictionary<string, string> { { "code", code.ToString() }, { "msg", ErrorCode.Describe(code) } });
                return code;
            }
            return code;
        }

        /// <summary>
        /// Probe of a local media file as JSON of strings; "" when the file does not exist. The
        /// figures are the file's own, read as the media engine reads them; a file that can't be
        /// read gives 0.
        /// </summary>
        public static string GetMediaFileInfo(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return "";
            MediaProbe probe = MediaProbe.Read(path);
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "videoWidth", (probe?.Width ?? 0).ToString() },
                { "videoHeight", (probe?.Height ?? 0).ToString() },
                { "videoFps", (probe?.Fps ?? 0).ToString() },
            });
        }

        private static string CurrentId(DeviceType type)
        {
            return currentDevices.TryGetValue(type, out string id) ? id : null;
        }

        private static Device FindDevice(string deviceId)
        {
            return devices.FirstOrDefault(d => d.Id == deviceId);
        }

        private static Dictionary<string, string> CodeFields(int code)
        {
            return new Dictionary<string, string> { { "retCode", code.ToString() }, { "errMsg", code == 0 ? "" : ErrorCode.Describe(code) } };
        }

        internal static void RaiseDevice(string deviceId, DeviceType type, DeviceState state)
        {
            Raise("OnDevicePluginInOut", new Dictionary<string, string>
            {
                { "deviceId", deviceId },
                { "type", ((int)type).ToString() },
                { "state", ((int)state).ToString() },
            });
        }

        private static void RaiseVolumes()
        {
            int local;
            lock (sync)
            {
                // Volumes are those of the joined classroom's streams.
                if (room == null)
                    return;
                var mic = micInUse == null || micMuted ? null : FindDevice(micInUse);
                // The local volume is the kept Level of the in-use mic, or 0 with no mic or while
                // muted. It is not a measure of captured sound, as a real SDK's volume report
                // would be.
                local = mic?.Level ?? 0;
            }
            // No remote member's stream is played here: their volumes stay unreported.
            Raise("onUserVoiceVolume", new Dictionary<string, string> { { "voiceQuality", local.ToString() }, { "voiceList", "[]" } });
        }

        private static void RaiseMicTest()
        {
            int level;
            lock (sync)
            {
                if (micTestTimer == null)
                    return;
                // The level reported is the Level kept for the current mic, not a reading of any
                // sound input. A real mic test reports what the mic actually picks up.
                level = FindDevice(CurrentId(DeviceType.Mic))?.Level ?? 0;
            }
            Raise("OnTestMicVolume", new Dictionary<string, string> { { "volume", level.ToString() } });
        }
    }
}
