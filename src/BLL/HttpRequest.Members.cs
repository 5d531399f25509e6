using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaTo.BLL
{
    /// <summary>Members, chat, coins, small classes, red packets, votes and roll call.</summary>
    public static partial class HttpRequest
    {
        /// <summary>The online members; fail runs when they can't be had.</summary>
        public static void getOnlineUsersPage(Action<List<MemberData>> callback, Action fail)
        {
            Send(RequestUrl.OnlineUsers, null, r => callback(ListOf<MemberData>(r)), e => fail?.Invoke());
        }

        /// <summary>The members whose hands are up and those who are muted.</summary>
        public static void getHandUpShutUp(Action<HandUpShutUpList> callback)
        {
            Send(RequestUrl.HandUpShutUp, null, r => callback(r?.ToObject<HandUpShutUpList>() ?? new HandUpShutUpList()));
        }

        /// <summary>
        /// Looks the users up; each comes back as Key userId, Value userName and Data the user's
        /// JSON (containsTag, plat, ...) that member records are built from. Waits.
        /// </summary>
        public static void getUserNickNames(List<string> userIds, Action<List<KeyValue>> callback)
        {
            callback(NickNames(Fetch(RequestUrl.NickNames, new { userIds })));
        }

        /// <summary>getUserNickNames on the thread pool.</summary>
        public static void getUserNickNamesAsync(List<string> userIds, Action<List<KeyValue>> callback)
        {
            Send(RequestUrl.NickNames, new { userIds }, r => callback(NickNames(r)));
        }

        private static List<KeyValue> NickNames(JToken users)
        {
            return (users as JArray ?? new JArray()).Select(u => new KeyValue
            {
                Key = (string)u["userId"],
                Value = (string)u["userName"],
                Data = u.ToString(Newtonsoft.Json.Formatting.None)
            }).ToList();
        }

        /// <summary>The chat history after lastId (-1: the latest) as read by field name; null on failure. Waits.</summary>
        public static dynamic GetChatMsg(int lastId, List<string> userIds)
        {
            return Fetch(RequestUrl.ChatHistory, new { lastId, userIds });
        }

        /// <summary>
        /// op is UserShutup, CancelUserShutup, GroupShutup or CancelGroupShutup; on success the
        /// callback gets userId. Waits.
        /// </summary>
        public static void SetUserShutup(string op, string teacherId, string userId, Action<string> callback = null)
        {
            if (Try(RequestUrl.Shutup, new { op, teacherId, userId }, out JToken r)) callback?.Invoke(userId);
        }

        public static void WithDrawMsg(int msgSeq)
        {
            Send(RequestUrl.WithDraw, new { msgSeq });
        }

        /// <summary>Deletes the room's chat history.</summary>
        public static void DeleteMsg()
        {
            Send(RequestUrl.DeleteMsg, null);
        }

        /// <summary>Awards coins; the answer's result holds {code, msg, integral, teacherSendCnt}.</summary>
        public static void AwardStudentZXCoin(Action<bool, dynamic> callback, string userId)
        {
            SendFlag(RequestUrl.AwardCoin, new { userId }, callback);
        }

        /// <summary>
        /// Whether the room has small classes {smallClass, ...}; the classes of the answer
        /// (smallClassList [{classCode, className}]) become ClassInfo.SmallClassList first.
        /// </summary>
        public static void getSmallClassInfo(Action<dynamic> callback)
        {
            Send(RequestUrl.SmallClassInfo, null, r =>
            {
                ClassInfo.SmallClassList = ListOf<SmallClass>(r?["smallClassList"]);
                callback(Plain(r));
            });
        }

        /// <summary>The small classes as Key classCode, Value className.</summary>
        public static void getSmallClassList(Action<List<KeyValue>> callback)
        {
            Send(RequestUrl.SmallClassList, null, r => callback((r as JArray ?? new JArray())
                .Select(c => new KeyValue { Key = (string)c["classCode"], Value = (string)c["className"] }).ToList()));
        }

        /// <summary>Students who went offline and wait to be handled {count, list}, keyed by userId.</summary>
        public static void getPendingMsgs(Action<ConcurrentDictionary<string, OfflineStudentInfo>, int> callback)
        {
            Send(RequestUrl.PendingMsgs, null, r =>
            {
                var students = new ConcurrentDictionary<string, OfflineStudentInfo>();
                foreach (var student in ListOf<OfflineStudentInfo>(r?["list"])) students[student.UserId] = student;
                callback(students, (int?)r?["count"] ?? students.Count);
            });
        }

        /// <summary>Marks an offline student's messages handled.</summary>
        public static void handleMsg(string userId, Action onSuccess, Action<string> onError)
        {
            Send(RequestUrl.HandleMsg, new { userId }, r => onSuccess(), onError);
        }

        /// <summary>Checks the red packet's words; result.suggest is "pass" when they may be sent.</summary>
        public static void CheckRedPacketSendWords(string msg, Action<bool, object> callback)
        {
            SendFlag(RequestUrl.RedPacketWords, new { msg }, callback);
        }

        /// <summary>Sends a red packet to the small classes codes (or the whole class).</summary>
        public static void SendRedPacket(string codes, string msg, bool isAll, int number, Action<bool, object> callback)
        {
            SendFlag(RequestUrl.RedPacketSend, new { codes, msg, isAll, number }, callback);
        }

        /// <summary>Stops the vote; a failure hands {errorCode, errorInfo}.</summary>
        public static void StopVote(Action<bool, object> callback, string voteId)
        {
            SendFlag(RequestUrl.VoteStop, new { voteId }, callback, true);
        }

        /// <summary>Starts a roll call of seconds; {existedSign, userSignId, totalMember}. Waits.</summary>
        public static dynamic SaveUserSignInfo(int seconds)
        {
            return Plain(Fetch(RequestUrl.SignSave, new { seconds }));
        }

        /// <summary>The running roll call's counts (signed, total).</summary>
        public static void getSignResult(Action<int, int> callback)
        {
            Send(RequestUrl.SignResult, new { userSignId = RoomInfo.UserSignId }, r => callback((int?)r?["signs"] ?? 0, (int?)r?["total"] ?? 0));
        }

        /// <summary>Ends the roll call; the callback gets the answer's JSON (result.studentList).</summary>
        public static void FinishSignInfo(Action<string> callback, Action fail)
        {
            Task.Run(() =>
            {
                var reply = Post(RequestUrl.SignFinish, new { userSignId = RoomInfo.UserSignId });
                Handle(reply, r => callback(reply.Body.ToString()), e => fail?.Invoke());
            });
        }
    }
}
