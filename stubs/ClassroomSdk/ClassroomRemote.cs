// Stand-in for the outside classroom SDK: the far side, through which a test or a try plays what
// the service, the other members and the machine do (members joining, messages arriving, devices
// plugged in, the network changing, the account signed in elsewhere, ...). Each call changes the
// stand-in's state and raises the events the SDK would raise.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ClassroomSdk
{
    public static class ClassroomRemote
    {
        /// <summary>A classroom created on the service by another user.</summary>
        public static void CreateRoom(string roomId, string ownerId)
        {
            lock (Sync)
            {
                if (!Rooms.ContainsKey(roomId))
                    Rooms[roomId] = new Room { Id = roomId, OwnerId = ownerId };
            }
        }

        /// <summary>Another member joins the local user's classroom.</summary>
        public static int MemberJoin(string userId, string nickName)
        {
            lock (Sync)
            {
                if (Classroom.CurrentRoom == null)
                    return ErrorCode.NotInRoom;
                Classroom.CurrentRoom.Members[userId] = nickName ?? userId;
            }
            Classroom.Raise("OnTICMemberJoin", new Dictionary<string, string> { { "userIds", JsonSerializer.Serialize(new[] { userId }) } });
            return ErrorCode.Ok;
        }

        public static int MemberQuit(string userId)
        {
            lock (Sync)
            {
                if (Classroom.CurrentRoom == null || !Classroom.CurrentRoom.Members.Remove(userId))
                    return ErrorCode.NotInRoom;
                Classroom.RemoteVolumes.Remove(userId);
            }
            Classroom.Raise("OnTICMemberQuit", new Dictionary<string, string> { { "userIds", JsonSerializer.Serialize(new[] { userId }) } });
            return ErrorCode.Ok;
        }

        /// <summary>A member sends a text message to the group.</summary>
        public static int SendGroupText(string fromUserId, string text)
        {
            ImMessage message;
            System.Action<string, string, string, string> listener;
            lock (Sync)
            {
                if (Classroom.CurrentRoom == null)
                    return ErrorCode.NotInRoom;
                message = Classroom.AddToGroup(fromUserId, text);
                listener = Classroom.MessageListener;
            }
            listener?.Invoke(message.FromUserId, message.Data, message.Seq, message.UniqueId);
            return ErrorCode.Ok;
        }

        /// <summary>A member sends a custom (command) message to the group.</summary>
        public static int SendGroupCustom(string fromUserId, string data)
        {
            lock (Sync)
            {
                if (Classroom.CurrentRoom == null)
                    return ErrorCode.NotInRoom;
                Classroom.AddToGroup(fromUserId, data);
            }
            Classroom.Raise("OnTICRecvGroupCustomMessage", new Dictionary<string, string> { { "identifier", fromUserId }, { "msg", data } });
            return ErrorCode.Ok;
        }

        /// <summary>A user sends a custom (command) message to the local user alone.</summary>
        public static int SendC2C(string fromUserId, string data)
        {
            lock (Sync)
            {
                if (Classroom.UserId == null)
                    return ErrorCode.NotLoggedIn;
            }
            Classroom.Raise("OnTICRecvCustomMessage", new Dictionary<string, string> { { "identifier", fromUserId }, { "msg", data } });
            return ErrorCode.Ok;
        }

        /// <summary>How loud a remote member speaks (0..100), reported with the voice volumes.</summary>
        public static void SetUserVolume(string userId, int volume)
        {
            lock (Sync)
            {
                if (volume > 0)
                    Classroom.RemoteVolumes[userId] = volume;
                else
                    Classroom.RemoteVolumes.Remove(userId);
            }
        }

        /// <summary>What a mic picks up (0..100).</summary>
        public static void SetMicLevel(string deviceId, int level)
        {
            lock (Sync)
            {
                var device = Classroom.Devices.FirstOrDefault(d => d.Id == deviceId);
                if (device != null)
                    device.Level = level;
            }
        }

        /// <summary>The line to the service, as the speed test measures it: its round trip.</summary>
        public static void SetNetwork(int rttMs)
        {
            Classroom.SetNetwork(rttMs);
        }

        /// <summary>Network quality (1 best .. 6 down, 0 unknown) of the local user and of remote members.</summary>
        public static void ReportNetworkQuality(int localQuality, IDictionary<string, int> remoteQualities)
        {
            var remote = (remoteQualities ?? new Dictionary<string, int>()).Select(q => new KeyValuePair<string, string>(q.Key, q.Value.ToString()));
            Classroom.Raise("onNetworkQuality", new Dictionary<string, string>
            {
                { "localQuality", localQuality.ToString() },
                { "remoteQualityList", Classroom.KeyValueJson(remote) },
            });
        }

        /// <summary>A remote member starts or stops a stream: "audio", "video" or "sub".</summary>
        public static void PublishStream(string userId, string stream, bool available)
        {
            var fields = new Dictionary<string, string> { { "userId", userId }, { "available", available ? "true" : "false" } };
            switch (stream)
            {
                case "audio":
                    Classroom.Raise("OnUserAudioAvailable", fields);
                    break;
                case "video":
                    Classroom.Raise("OnTICUserVideoAvailable", fields);
                    Classroom.Raise("OnUserVideoAvailable", fields);
                    break;
                case "sub":
                    Classroom.Raise("OnUserSubStreamAvailable", fields);
                    break;
            }
        }

        public static void PlugDevice(DeviceType type, string deviceId, string name)
        {
            lock (Sync)
            {
                if (Classroom.Devices.Any(d => d.Id == deviceId))
                    return;
                Classroom.Devices.Add(new Device { Id = deviceId, Name = name, Type = type });
                if (!Classroom.CurrentDevices.ContainsKey(type) || Classroom.CurrentDevices[type] == null)
                    Classroom.CurrentDevices[type] = deviceId;
            }
            Classroom.RaiseDevice(deviceId, type, DeviceState.Add);
        }

        /// <summary>
        /// Pulls a device out. A capture that ran on it stays registered until the program stops
        /// it; the next device of the kind becomes the current one.
        /// </summary>
        public static void UnplugDevice(string deviceId)
        {
            DeviceType type;
            lock (Sync)
            {
                var device = Classroom.Devices.FirstOrDefault(d => d.Id == deviceId);
                if (device == null)
                    return;
                type = device.Type;
                Classroom.Devices.Remove(device);
                if (Classroom.CurrentDevices.TryGetValue(type, out string current) && current == deviceId)
                    Classroom.CurrentDevices[type] = Classroom.Devices.FirstOrDefault(d => d.Type == type)?.Id;
            }
            Classroom.RaiseDevice(deviceId, type, DeviceState.Remove);
        }

        /// <summary>The same account signs in elsewhere: the local user is signed out.</summary>
        public static void KickOut()
        {
            SignOut(false, "OnTICForceOffline");
        }

        /// <summary>The local user's signature runs out: signed out, and the signature no longer logs in.</summary>
        public static void ExpireUserSig()
        {
            SignOut(true, "OnTICUserSigExpired");
        }

        /// <summary>Raises any event as the SDK would.</summary>
        public static void Raise(string action, IDictionary<string, string> fields)
        {
            Classroom.Raise(action, fields);
        }

        private static void SignOut(bool sigExpired, string action)
        {
            string user;
            lock (Sync)
            {
                user = Classroom.UserId;
                if (user == null)
                    return;
                Classroom.ForceSignOut(sigExpired);
            }
            Classroom.Raise(action, new Dictionary<string, string> { { "userId", user } });
        }

        private static object Sync { get { return Classroom.Sync; } }
        private static Dictionary<string, Room> Rooms { get { return Classroom.Rooms; } }
    }
}
