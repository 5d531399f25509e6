// Stand-in for the outside classroom SDK: the IM side. Group messages take the joined
// classroom's next sequence number and a unique id; the other members get them, not the
// sender, who learns the result from the send callback. Sent messages are kept as sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassroomSdk
{
    public sealed class ImMessage
    {
        public string FromUserId { get; internal set; }
        /// <summary>The receiver of a one-to-one message; null for a group message.</summary>
        public string ToUserId { get; internal set; }
        public string Data { get; internal set; }
        public string Seq { get; internal set; }
        public string UniqueId { get; internal set; }
    }

    public static partial class Classroom
    {
        private static readonly List<ImMessage> sent = new List<ImMessage>();
        private static readonly Random random = new Random();

        /// <summary>Every message the local user sent, group and one-to-one, in order.</summary>
        public static List<ImMessage> SentMessages { get { lock (sync) { return sent.ToList(); } } }

        public static void SendGroupTextMessage(string text, Action<int, string, ImMessage> done)
        {
            SendGroup(text, false, done);
        }

        public static void SendGroupCustomMessage(string data, Action<int, string, ImMessage> done)
        {
            SendGroup(data, true, done);
        }

        public static void SendC2CCustomMessage(string toUserId, string data, Action<int, string, ImMessage> done)
        {
            ImMessage message = null;
            int code;
            lock (sync)
            {
                code = CheckLoggedIn();
                if (code == ErrorCode.Ok && (string.IsNullOrEmpty(toUserId) || string.IsNullOrEmpty(data)))
                    code = ErrorCode.InvalidParameter;
                if (code == ErrorCode.Ok)
                {
                    message = new ImMessage
                    {
                        FromUserId = userId,
                        ToUserId = toUserId,
                        Data = data,
                        UniqueId = NewUniqueId(),
                    };
                    sent.Add(message);
                }
            }
            Log(SdkModule.Im, "c2c to " + toUserId + " -> " + code);
            done?.Invoke(code, ErrorCode.Describe(code), message);
        }

        /// <summary>Sets the local user's nickname in the joined classroom's group.</summary>
        public static int SetSelfNickName(string nickName)
        {
            lock (sync)
            {
                int code = CheckInRoom();
                if (code == ErrorCode.Ok)
                    room.Members[userId] = nickName ?? "";
                return code;
            }
        }

        /// <summary>Members of the joined classroom as (id, nickname); all of them when userIds is null.</summary>
        public static void GetGroupMembers(IList<string> userIds, Action<int, string, List<KeyValuePair<string, string>>> done)
        {
            var members = new List<KeyValuePair<string, string>>();
            int code;
            lock (sync)
            {
                code = CheckInRoom();
                if (code == ErrorCode.Ok)
                    members.AddRange(room.Members.Where(m => userIds == null || userIds.Contains(m.Key)));
            }
            done?.Invoke(code, ErrorCode.Describe(code), members);
        }

        private static void SendGroup(string data, bool custom, Action<int, string, ImMessage> done)
        {
            ImMessage message = null;
            int code;
            lock (sync)
            {
                code = CheckInRoom();
                if (code == ErrorCode.Ok && string.IsNullOrEmpty(data))
                    code = ErrorCode.InvalidParameter;
                if (code == ErrorCode.Ok)
                {
                    message = AddToGroup(userId, data);
                    sent.Add(message);
                }
            }
            Log(SdkModule.Im, (custom ? "group custom" : "group text") + " -> " + code);
            done?.Invoke(code, ErrorCode.Describe(code), message);
        }

        /// <summary>Called under the lock with a joined room.</summary>
        internal static ImMessage AddToGroup(string from, string data)
        {
            return new ImMessage
            {
                FromUserId = from,
                Data = data,
                Seq = (room.NextSeq++).ToString(),
                UniqueId = NewUniqueId(),
            };
        }

        private static string NewUniqueId()
        {
            lock (random)
            {
                return ((long)random.Next(1, int.MaxValue) << 16 | (long)random.Next(0, 65536)).ToString();
            }
        }
    }
}
