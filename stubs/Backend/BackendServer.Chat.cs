// Stand-in for the classroom backend, chat and members: the routes answer the seeds with the
// server's own writes applied. chat/history is the seeded history less the messages that
// chat/withdraw (by msgSeq) and chat/delete (all of them) took out; member/handUpShutUp is the
// seeded mute list as chat/shutup has changed it since (a newly muted student is described by
// the seeded member/onlinePage entry). member/onlinePage answers its seed, and member/nickNames the
// seeded students asked for; offline/pending lists the students the far side reported offline
// (offline/leave) that offline/handle has not handled yet.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        partial void ChatRoutes()
        {
            handlers["chat/history"] = body => new JArray(ChatHistory().Select(m => m.DeepClone()));
            handlers["chat/withdraw"] = body =>
            {
                Items("chatRemoved").Add(new JObject { ["key"] = (string)body?["msgSeq"] });
                return null;
            };
            handlers["chat/delete"] = body =>
            {
                Items("chatRemoved").AddRange(ChatHistory().Select(m => new JObject { ["key"] = ChatKey(m) }));
                return null;
            };
            handlers["chat/shutup"] = body =>
            {
                string op = (string)body?["op"];
                if (op == "UserShutup" || op == "CancelUserShutup")
                    Items("shutups").Add(new JObject { ["userId"] = body["userId"], ["isShutup"] = op == "UserShutup" });
                return null;
            };
            handlers["member/handUpShutUp"] = body =>
            {
                var answer = Seeded("member/handUpShutUp")?.DeepClone() as JObject ?? new JObject();
                var users = (answer["shutUpUsers"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
                foreach (var change in Items("shutups"))
                {
                    users.RemoveAll(u => (string)u["userId"] == (string)change["userId"]);
                    if ((bool)change["isShutup"])
                        users.Add(OnlineSeed().FirstOrDefault(m => (string)m["userId"] == (string)change["userId"])?.DeepClone() as JObject
                            ?? new JObject { ["userId"] = change["userId"], ["userName"] = change["userId"] });
                }
                answer["shutUpUsers"] = new JArray(users);
                return answer;
            };
            handlers["member/nickNames"] = body => new JArray(OnlineSeed()
                .Where(m => (body?["userIds"] as JArray ?? new JArray()).Any(id => (string)id == (string)m["userId"])).Select(m => m.DeepClone()));
            // The students who went offline with messages waiting, as the far side reports them
            // (offline/leave {userId}, once a student), until the assistant handles them (offline/handle).
            handlers["offline/leave"] = body =>
            {
                Items("offline").RemoveAll(s => (string)s["userId"] == (string)body?["userId"]);
                Items("offline").Add(new JObject { ["userId"] = body?["userId"], ["offlineTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                return null;
            };
            handlers["offline/handle"] = body =>
            {
                Items("offline").RemoveAll(s => (string)s["userId"] == (string)body?["userId"]);
                return null;
            };
            handlers["offline/pending"] = body => new JObject { ["count"] = Items("offline").Count, ["list"] = new JArray(Items("offline").Select(s => s.DeepClone())) };
        }

        /// <summary>The room's students as member/onlinePage was seeded.</summary>
        private IEnumerable<JObject> OnlineSeed()
        {
            return (Seeded("member/onlinePage") as JArray ?? new JArray()).OfType<JObject>();
        }

        private IEnumerable<JObject> ChatHistory()
        {
            var removed = new HashSet<string>(Items("chatRemoved").Select(r => (string)r["key"]));
            return (Seeded("chat/history") as JArray ?? new JArray()).OfType<JObject>().Where(m => !removed.Contains(ChatKey(m))).ToList();
        }

        /// <summary>A message is known by its msgSeq (what a withdraw names), else its id.</summary>
        private static string ChatKey(JObject message)
        {
            return (string)(message["msgSeq"] ?? message["id"]);
        }
    }
}
