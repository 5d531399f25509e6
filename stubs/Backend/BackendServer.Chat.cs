// Stand-in for the classroom backend, chat and members: the routes answer the seeds with the
// server's own writes applied. chat/history is the seeded history less the messages that
// chat/withdraw (by msgSeq) and chat/delete (all of them) took out; member/handUpShutUp is the
// seeded mute list as chat/shutup has changed it since (a newly muted student is described by
// the seeded member/onlinePage entry). member/onlinePage answers its seed.
using Newtonsoft.Json.Linq;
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
                        users.Add(Seeded("member/onlinePage")?.OfType<JObject>().FirstOrDefault(m => (string)m["userId"] == (string)change["userId"])?.DeepClone() as JObject
                            ?? new JObject { ["userId"] = change["userId"], ["userName"] = change["userId"] });
                }
                answer["shutUpUsers"] = new JArray(users);
                return answer;
            };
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
