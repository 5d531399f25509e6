// Stand-in routes of the classroom backend for roll call, red packets, coins, small-class PK and
// votes. They answer from the seeded room (room/teacherInit: its small classes with their students,
// the coin settings cydeZo and the words a red packet may not carry), from the program's earlier
// requests and from what the far side sends: a student's sign-in and red-packet grab, as the
// student client calls them, and a vote started by the vote page.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>The running or last roll call {userSignId, beginTime (ms), seconds, finished}, and the students who signed in to it.</summary>
        private JObject sign;
        private readonly List<string> signedIds = new List<string>();
        private readonly Dictionary<string, JObject> redPackets = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> votes = new Dictionary<string, JObject>();
        /// <summary>The coins each student got (awards and grabs), in the order given: (userId, coins, time).</summary>
        private readonly List<(string UserId, int Coins, long Time)> coinsGiven = new List<(string, int, long)>();
        private JObject pk;
        private int coinsAwarded;

        partial void InteractionRoutes()
        {
            handlers["sign/save"] = body =>
            {
                bool running = SignRunning();
                if (!running)
                {
                    sign = new JObject { ["userSignId"] = "sign-" + nextId++, ["beginTime"] = Now(), ["seconds"] = (int?)body?["seconds"] ?? 0, ["finished"] = false };
                    signedIds.Clear();
                }
                return new JObject { ["existedSign"] = running ? 1 : 0, ["userSignId"] = sign["userSignId"], ["totalMember"] = Students().Count };
            };
            // A student's sign-in: counts once, for a student of the room, while the roll call runs.
            handlers["sign/studentSign"] = body =>
            {
                string userId = (string)body?["userId"];
                bool open = SameSign(body) && SignRunning();
                bool counted = open && Students().Any(s => (string)s["userId"] == userId) && !signedIds.Contains(userId);
                if (counted) signedIds.Add(userId);
                return new JObject { ["signed"] = counted, ["signs"] = SameSign(body) ? signedIds.Count : 0 };
            };
            handlers["sign/result"] = body => new JObject { ["signs"] = SameSign(body) ? signedIds.Count : 0, ["total"] = Students().Count };
            handlers["room/userCount"] = body => new JObject { ["students"] = Students().Count, ["studentSigns"] = SameSign(body) ? signedIds.Count : 0 };
            handlers["sign/finish"] = body =>
            {
                if (SameSign(body)) sign["finished"] = true;
                var signed = SameSign(body) ? signedIds : new List<string>();
                return new JObject { ["studentList"] = new JArray(Students().Where(s => !signed.Contains((string)s["userId"])).Select(s => s["userName"])) };
            };

            handlers["smallClass/list"] = body => ClassList();
            // What the assistant reads on entry: whether the room has small classes, and which.
            handlers["smallClass/info"] = body => new JObject { ["smallClass"] = (bool?)Room()?["smallClass"]?["isContainsSmclass"] ?? false, ["smallClassList"] = ClassList() };

            // The words of the room's redPacketBlockedWords that the message holds.
            handlers["redPacket/checkWords"] = body =>
            {
                string msg = (string)body?["msg"] ?? "";
                var found = (Room()?["redPacketBlockedWords"] as JArray ?? new JArray()).Select(w => (string)w).Where(w => msg.Contains(w)).ToList();
                return new JObject { ["suggest"] = found.Count == 0 ? "pass" : "block", ["keywords"] = string.Join(",", found) };
            };
            // Code 1 sent, 2 no sends left, 3 fewer sends left than small classes chosen, 5 class over.
            // A whole-class packet takes one of lastFullClassCount, a small-class one one of
            // lastSmallClassCount a class; the room's counts are lowered.
            handlers["redPacket/send"] = body =>
            {
                var coin = CoinSettings();
                bool isAll = (bool?)body?["isAll"] ?? false;
                var codes = ((string)body?["codes"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                string countKey = isAll ? "lastFullClassCount" : "lastSmallClassCount";
                int left = (int?)coin[countKey] ?? 0, needed = isAll ? 1 : codes.Length;
                string code = ClassStatus() == "CLOSE" ? "5" : left <= 0 ? "2" : needed > left ? "3" : "1";
                var answer = new JObject { ["code"] = code };
                if (code == "1")
                {
                    coin[countKey] = (left - needed).ToString();
                    answer["flowId"] = "rp-" + nextId++;
                    redPackets[(string)answer["flowId"]] = new JObject { ["isAll"] = isAll, ["codes"] = new JArray(codes), ["number"] = body?["number"], ["grabbed"] = new JArray() };
                }
                answer["smallClassCnt"] = coin["lastSmallClassCount"];
                answer["fullClassCnt"] = coin["lastFullClassCount"];
                // Red packets sent this lesson: the limits less what is left.
                answer["teacherSendCnt"] = (int?)coin["fullClassCountLimit"] - (int?)coin["lastFullClassCount"] + (int?)coin["smallClassCountLimit"] - (int?)coin["lastSmallClassCount"] ?? 0;
                return answer;
            };
            // A student's grab: once a student, of the packet's classes, for the packet's number of coins.
            handlers["redPacket/grab"] = body =>
            {
                string userId = (string)body?["userId"];
                if (!redPackets.TryGetValue((string)body?["flowId"] ?? "", out var packet)) return new JObject { ["code"] = "4" };
                var classes = (bool)packet["isAll"] ? SmallClasses() : SmallClasses().Where(c => packet["codes"].Any(code => (string)code == (string)c["classCode"]));
                bool mine = classes.Any(c => ((JArray)c["students"] ?? new JArray()).Any(s => (string)s["userId"] == userId));
                if (!mine) return new JObject { ["code"] = "3" };
                if (packet["grabbed"].Any(id => (string)id == userId)) return new JObject { ["code"] = "2" };
                ((JArray)packet["grabbed"]).Add(userId);
                coinsGiven.Add((userId, (int?)packet["number"] ?? 0, Now()));
                return new JObject { ["code"] = "1", ["integral"] = packet["number"] };
            };

            // Code 1 awarded, 2 awarded and what is left is less than one more award (the reminder),
            // 3 the room gives no coins, 4 not enough coins left. integral: the coins given this
            // lesson; teacherSendCnt: the coins left (the room's cydeZo.teacherSendCnt, lowered).
            handlers["coin/award"] = body =>
            {
                var coin = CoinSettings();
                int single = (int?)coin["singleZXCoinCount"] ?? 0, left = (int?)coin["teacherSendCnt"] ?? 0;
                string userId = (string)body?["userId"];
                string name = (string)Students().FirstOrDefault(s => (string)s["userId"] == userId)?["userName"] ?? userId;
                // Code 2 is the reminder of the award that leaves 10 coins or fewer.
                string code = (int?)coin["canSendZXCoin"] != 1 ? "3" : left < single ? "4" : left > 10 && left - single <= 10 ? "2" : "1";
                if (code == "1" || code == "2")
                {
                    left -= single;
                    coinsAwarded += single;
                    coin["teacherSendCnt"] = left;
                    coinsGiven.Add((userId, single, Now()));
                }
                string msg = code == "3" ? "本节课不可赠送智学币" : code == "4" ? "本节课智学币已赠送完" : $"{Room()?["teacherName"]}老师给{name}奖励了{single}个智学币";
                return new JObject { ["code"] = code, ["msg"] = msg, ["integral"] = coinsAwarded.ToString(), ["teacherSendCnt"] = left.ToString() };
            };

            handlers["pk/start"] = body =>
            {
                pk = new JObject { ["pkId"] = "pk-" + nextId++, ["startTime"] = Now() };
                return new JObject { ["pkId"] = pk["pkId"] };
            };
            // The PK's winners: the small classes whose students got coins since it started, most first.
            handlers["pk/praiseList"] = body =>
            {
                if (pk == null || (string)pk["pkId"] != (string)body?["pkId"]) return new JArray();
                pk["ended"] = Now();
                var since = coinsGiven.Where(g => g.Time >= (long)pk["startTime"]).ToList();
                return new JArray(SmallClasses()
                    .Select(c => (Name: (string)c["className"], Coins: since.Where(g => ((JArray)c["students"] ?? new JArray()).Any(s => (string)s["userId"] == g.UserId)).Sum(g => g.Coins)))
                    .Where(c => c.Coins > 0).OrderByDescending(c => c.Coins).Select(c => c.Name));
            };
            // The praise boards as the program saved them (whiteboard/saveRelationList of type 表扬榜):
            // the last board saved for each page.
            handlers["pk/praiseRelations"] = body =>
            {
                var saves = Requests("whiteboard/saveRelationList");
                return new JArray(saves.Where(r => (string)r?["type"] == "表扬榜").SelectMany(r => r["relations"] as JArray ?? new JArray())
                    .GroupBy(r => (string)r["whiteboardName"]).Select(page => page.Last().DeepClone()));
            };

            // A vote the vote page starts ({type, options}); vote/stop ends it and answers it.
            handlers["vote/start"] = body =>
            {
                var vote = new JObject { ["voteId"] = "vote-" + nextId++, ["type"] = body?["type"], ["options"] = body?["options"], ["voteStatus"] = "doing" };
                votes[(string)vote["voteId"]] = vote;
                return vote.DeepClone();
            };
            handlers["vote/stop"] = body =>
            {
                if (!votes.TryGetValue((string)body?["voteId"] ?? "", out var vote)) return null;
                vote["voteStatus"] = "done";
                return vote.DeepClone();
            };
        }

        private static long Now() => DateTimeOffset.Now.ToUnixTimeMilliseconds();

        private bool SignRunning() => sign != null && !(bool)sign["finished"] && Now() < (long)sign["beginTime"] + 1000 * (long)sign["seconds"];

        private bool SameSign(JObject body) => sign != null && (string)sign["userSignId"] == (string)body?["userSignId"];

        private JObject Room() => Seeded("room/teacherInit") as JObject;

        /// <summary>The seeded room's small classes [{classCode, className, students [{userId, userName}]}].</summary>
        private List<JToken> SmallClasses() => (Room()?["smallClass"]?["smallClassList"] as JArray ?? new JArray()).ToList();

        private JArray ClassList() => new JArray(SmallClasses().Select(c => new JObject { ["classCode"] = c["classCode"], ["className"] = c["className"] }));

        private List<JToken> Students() => SmallClasses().SelectMany(c => (JArray)c["students"] ?? new JArray()).ToList();

        /// <summary>The room's coin settings (cydeZo), changed in place so that a later room/teacherInit reads the counts left.</summary>
        private JObject CoinSettings()
        {
            var room = Room();
            if (room == null) return new JObject();
            if (!(room["cydeZo"] is JObject coin)) room["cydeZo"] = coin = new JObject();
            return coin;
        }
    }
}
