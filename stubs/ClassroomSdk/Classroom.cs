// Stand-in for the outside classroom SDK: start-up, login, and creating, joining and leaving
// classrooms. It keeps the session and the rooms in process and answers each call through its
// callback with 0 or an error code taken from that state. CaltaTo's SdkManager is its only caller.
using System;
using System.Collections.Generic;
using System.IO;

namespace ClassroomSdk
{
    /// <summary>The part of the SDK that answers a call.</summary>
    public enum SdkModule
    {
        Tic = 0,
        Im = 1,
        Rtc = 2
    }

    /// <summary>Error codes the SDK answers with.</summary>
    public static class ErrorCode
    {
        public const int Ok = 0;
        public const int NotInitialized = 1001;
        public const int InvalidParameter = 1002;
        public const int NotLoggedIn = 1003;
        public const int NotInRoom = 1004;
        public const int NoDevice = 1101;
        public const int DeviceNotFound = 1102;
        public const int NotCapturing = 1103;
        public const int CustomCaptureOff = 1104;
        public const int RoomNotFound = 10010;
        public const int RoomUsedByOther = 10021;
        public const int RoomUsedBySelf = 10025;

        public static string Describe(int code)
        {
            switch (code)
            {
                case Ok: return "ok";
                case NotInitialized: return "sdk not initialized";
                case InvalidParameter: return "invalid parameter";
                case NotLoggedIn: return "not logged in";
                case NotInRoom: return "not in a classroom";
                case NoDevice: return "no device of this kind";
                case DeviceNotFound: return "device not found";
                case NotCapturing: return "screen capture not running";
                case CustomCaptureOff: return "custom video capture is off";
                case RoomNotFound: return "classroom does not exist";
                case RoomUsedByOther: return "classroom id is used by another user";
                case RoomUsedBySelf: return "classroom already created by this user";
                default: return "error " + code;
            }
        }
    }

    /// <summary>
    /// A classroom on the service: its owner, members (id to nickname) and the IM group's next
    /// sequence number. The group numbers its messages on from the Unix second it was made here,
    /// past those of the messages sent before then (the room's chat history).
    /// </summary>
    public sealed class Room
    {
        public string Id { get; internal set; }
        public string OwnerId { get; internal set; }
        internal readonly Dictionary<string, string> Members = new Dictionary<string, string>();
        internal int NextSeq = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static partial class Classroom
    {
        public const string ImVersion = "5.9.0-standin";
        public const string RtcVersion = "9.5.0-standin";
        public const string BoardVersion = "2.7.0-standin";

        private static readonly object sync = new object();
        private static readonly object logSync = new object();
        private static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private static readonly Dictionary<SdkModule, string> logPaths = new Dictionary<SdkModule, string>();
        private static bool initialized;
        private static Action<string, IDictionary<string, string>> eventListener;
        private static Action<string, string, string, string> messageListener;
        private static string userId;
        private static Room room;

        /// <summary>The logged-in user, or null.</summary>
        public static string UserId { get { lock (sync) { return userId; } } }

        public static void Init(int sdkAppId, Action<int, int, string> done)
        {
            lock (sync) { initialized = true; }
            Log(SdkModule.Tic, "init " + sdkAppId);
            Answer(done, SdkModule.Tic, ErrorCode.Ok);
        }

        /// <summary>Receives every SDK event as its name and its fields.</summary>
        public static void SetEventListener(Action<string, IDictionary<string, string>> listener)
        {
            lock (sync) { eventListener = listener; }
        }

        /// <summary>Receives group text messages: sender, text, sequence and unique id.</summary>
        public static void SetMessageListener(Action<string, string, string, string> listener)
        {
            lock (sync) { messageListener = listener; }
        }

        /// <summary>
        /// Login accepts any non-empty sig without checking it against the user, unlike a real IM
        /// service, which rejects a login whose signature does not match.
        /// </summary>
        public static void Login(string user, string sig, Action<int, int, string> done)
        {
            int code;
            lock (sync)
            {
                if (!initialized)
                    code = ErrorCode.NotInitialized;
                else if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(sig))
                    code = ErrorCode.InvalidParameter;
                else
                {
                    if (userId != user)
                        LeaveRoom();
                    userId = user;
                    code = ErrorCode.Ok;
                }
            }
            Log(SdkModule.Im, "login " + user + " -> " + code);
            Answer(done, SdkModule.Im, code);
        }

        public static void CreateClassroom(string roomId, Action<int, int, string> done)
        {
            int code;
            lock (sync)
            {
                code = CheckLoggedIn();
                if (code == ErrorCode.Ok && string.IsNullOrEmpty(roomId))
                    code = ErrorCode.InvalidParameter;
                if (code == ErrorCode.Ok)
                {
                    if (rooms.TryGetValue(roomId, out Room existing))
                        code = existing.OwnerId == userId ? ErrorCode.RoomUsedBySelf : ErrorCode.RoomUsedByOther;
                    else
                        rooms[roomId] = new Room { Id = roomId, OwnerId = userId };
                }
            }
            Log(SdkModule.Im, "create " + roomId + " -> " + code);
            Answer(done, SdkModule.Im, code);
        }

        public static void JoinClassroom(string roomId, Action<int, int, string> done)
        {
            int code;
            lock (sync)
            {
                code = CheckLoggedIn();
                if (code == ErrorCode.Ok && (string.IsNullOrEmpty(roomId) || !rooms.ContainsKey(roomId)))
                    code = ErrorCode.RoomNotFound;
                if (code == ErrorCode.Ok)
                {
                    if (room != null && room.Id != roomId)
                        LeaveRoom();
                    room = rooms[roomId];
                    if (!room.Members.ContainsKey(userId))
                        room.Members[userId] = userId;
                }
            }
            Log(SdkModule.Tic, "join " + roomId + " -> " + code);
            Answer(done, SdkModule.Tic, code);
        }

        public static void QuitClassroom(Action<int, int, string> done)
        {
            int code;
            lock (sync)
            {
                code = CheckInRoom();
                if (code == ErrorCode.Ok)
                    LeaveRoom();
            }
            Log(SdkModule.Tic, "quit -> " + code);
            Answer(done, SdkModule.Tic, code);
        }

        public static void Logout(Action<int, int, string> done)
        {
            int code;
            lock (sync)
            {
                code = CheckLoggedIn();
                if (code == ErrorCode.Ok)
                    SignOut();
            }
            Log(SdkModule.Im, "logout -> " + code);
            Answer(done, SdkModule.Im, code);
        }

        /// <summary>Ends the SDK: signs out and drops the listeners. The rooms stay on the service.</summary>
        public static void Uninit(Action<int, int, string> done)
        {
            int code;
            lock (sync)
            {
                code = initialized ? ErrorCode.Ok : ErrorCode.NotInitialized;
                if (code == ErrorCode.Ok)
                {
                    SignOut();
                    initialized = false;
                    eventListener = null;
                    messageListener = null;
                }
            }
            Log(SdkModule.Tic, "uninit -> " + code);
            Answer(done, SdkModule.Tic, code);
        }

        /// <summary>Where the given module writes its log; null or empty stops its log.</summary>
        public static void SetLogPath(SdkModule module, string path)
        {
            lock (sync) { logPaths[module] = path; }
        }

        public static void SetCrashDump(int processId, int processHandle, int threadId)
        {
            Log(SdkModule.Tic, "crash dump " + processId + "/" + processHandle + "/" + threadId);
        }

        // What the far side (ClassroomRemote) reaches; used under Sync.
        internal static object Sync { get { return sync; } }
        internal static Room CurrentRoom { get { return room; } }
        internal static Action<string, string, string, string> MessageListener { get { return messageListener; } }
        internal static List<Device> Devices { get { return devices; } }
        internal static Dictionary<DeviceType, string> CurrentDevices { get { return currentDevices; } }

        internal static void SetNetwork(int rtt)
        {
            lock (sync) { rttMs = rtt; }
        }

        private static int CheckLoggedIn()
        {
            if (!initialized)
                return ErrorCode.NotInitialized;
            return userId == null ? ErrorCode.NotLoggedIn : ErrorCode.Ok;
        }

        private static int CheckInRoom()
        {
            int code = CheckLoggedIn();
            return code == ErrorCode.Ok && room == null ? ErrorCode.NotInRoom : code;
        }

        /// <summary>Leaves the joined room and stops what was published in it. Called under the lock.</summary>
        private static void LeaveRoom()
        {
            if (room == null)
                return;
            room.Members.Remove(userId);
            room = null;
            screenSource = null;
        }

        /// <summary>Signs the local user out, also from the service's side. Called under the lock.</summary>
        internal static void SignOut()
        {
            LeaveRoom();
            userId = null;
        }

        private static void Answer(Action<int, int, string> done, SdkModule module, int code)
        {
            done?.Invoke((int)module, code, ErrorCode.Describe(code));
        }

        /// <summary>Hands an event to the event listener (outside the lock).</summary>
        internal static void Raise(string action, IDictionary<string, string> fields)
        {
            Action<string, IDictionary<string, string>> listener;
            lock (sync) { listener = eventListener; }
            Log(SdkModule.Tic, "event " + action);
            listener?.Invoke(action, fields ?? new Dictionary<string, string>());
        }

        private static void Log(SdkModule module, string text)
        {
            string path;
            lock (sync) { logPaths.TryGetValue(module, out path); }
            if (string.IsNullOrEmpty(path))
                return;
            lock (logSync)
            {
                Directory.CreateDirectory(path);
                File.AppendAllText(Path.Combine(path, "classroom-sdk-" + module.ToString().ToLowerInvariant() + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }
    }
}
