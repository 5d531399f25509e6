// Stand-in for the outside classroom SDK: the far side, through which a test or a try plays what
// the service, the other members and the machine do (messages arriving, devices plugged in, the
// network changing, the account signed in elsewhere; any other event through Raise). Each call
// changes the stand-in's state and raises the events the SDK would raise.
using System.Collections.Generic;
using System.Linq;

namespace ClassroomSdk
{
    public static class ClassroomRemote
    {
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
            string user;
            lock (Sync)
            {
                user = Classroom.UserId;
                if (user == null)
                    return;
                Classroom.SignOut();
            }
            Classroom.Raise("OnTICForceOffline", new Dictionary<string, string> { { "userId", user } });
        }

        /// <summary>Raises any event as the SDK would.</summary>
        public static void Raise(string action, IDictionary<string, string> fields)
        {
            Classroom.Raise(action, fields);
        }

        private static object Sync { get { return Classroom.Sync; } }
    }
}
