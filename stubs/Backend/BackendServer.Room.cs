// Stand-in for the classroom backend server, room area: the room that room/teacherInit answers
// (the login and the class clock read it), the class state that the recording routes set and
// the lock-screen state of room/livingStatus.
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        partial void RoomRoutes()
        {
            handlers["room/teacherInit"] = body => Room(Seeded("room/teacherInit"));
            handlers["record/start"] = body => Record("record/start", "BeginClassed");
            handlers["record/pause"] = body => Record("record/pause", "BreakingClassed");
            handlers["record/resume"] = body => Record("record/resume", "BeginClassed");
            handlers["record/stop"] = body => Record("record/stop", "WaitingClass");
            // The screens are locked (11: 1101) after the last room/lockScreen asked for it; no key before one.
            handlers["room/livingStatus"] = body => Requests("room/lockScreen").LastOrDefault() is JObject last
                ? new JObject { ["11"] = (bool)last["isLock"] ? 1101 : 1100 } : new JObject();
        }

        /// <summary>
        /// The seeded room with the roomStatus of the last class status received (see
        /// WithRoomStatus), the seconds left before its beginTime (Unix seconds), none once it has
        /// passed, a roll call still running (userSignId, and signInfo's leftTime), a word test still
        /// running (lightMSCInfo), the small-class PK, the group mute and the mic requests, and, once
        /// recording has been asked for, the class state (recordStatus) and the seconds since
        /// recording started (liveTime).
        /// </summary>
        private JToken Room(JToken seeded)
        {
            var room = WithRoomStatus(seeded);
            if (!(room is JObject fields)) return room;
            long now = DateTimeOffset.Now.ToUnixTimeSeconds();
            if (fields["beginTime"] != null)
                fields["beginClassRemainTime"] = Math.Max(0, (long)fields["beginTime"] - now);
            if (SignRunning())
            {
                // The roll call still running, and its seconds left, for RecoverCallOver.
                fields["userSignId"] = sign["userSignId"];
                long left = ((long)sign["beginTime"] + 1000 * (long)sign["seconds"] - Now()) / 1000;
                fields["signInfo"] = new JArray(new JObject { ["Key"] = "leftTime", ["Value"] = left.ToString() });
            }
            if (RunningWordTest() is JObject wordTest) fields["lightMSCInfo"] = wordTest;
            if (pk != null)
            {
                // The small-class PK: running (1) after pk/start, ended (2) once its praise list was asked.
                if (!(fields["smallClass"] is JObject smallClass)) fields["smallClass"] = smallClass = new JObject();
                smallClass["isSmallClassPK"] = pk["ended"] != null ? 2 : 1;
                smallClass["smallClassPkId"] = pk["pkId"];
            }
            // The group mute and the mic requests as the last chat/shutup (of the group) and room/linkMic left them.
            if (Requests("chat/shutup").LastOrDefault(r => ((string)r?["op"])?.EndsWith("GroupShutup") == true) is JObject mute)
                fields["isRoomShutup"] = (string)mute["op"] == "GroupShutup";
            if (Requests("room/linkMic").LastOrDefault() is JObject linkMic) fields["isAllowLinkMic"] = linkMic["isAllow"];
            var records = Items("record");
            if (records.Count > 0)
            {
                fields["recordStatus"] = records.Last()["recordStatus"];
                var started = records.LastOrDefault(r => (string)r["route"] == "record/start");
                if (started != null) fields["liveTime"] = now - (long)started["time"];
            }
            return room;
        }

        /// <summary>
        /// The room with the roomStatus of the last room/classStatus received: ACTIVATE 1
        /// (created), STREAM 2 (live), CLOSE 3 (closed, to be created again), and
        /// hasPublishSelectedTopics, true once a multi-question quiz was published.
        /// </summary>
        private JToken WithRoomStatus(JToken room)
        {
            var answer = room?.DeepClone();
            int status = Array.IndexOf(new[] { "ACTIVATE", "STREAM", "CLOSE" }, ClassStatus()) + 1;
            if (answer is JObject fields)
            {
                if (status > 0) fields["roomStatus"] = status;
                fields["hasPublishSelectedTopics"] = Items("examRecords").Count > 0;
            }
            return answer;
        }

        /// <summary>The status of the last room/classStatus received; null before any.</summary>
        private string ClassStatus()
        {
            return (string)Requests("room/classStatus").LastOrDefault()?["status"];
        }

        /// <summary>Keeps the class state that a recording request leaves (the records of "record").</summary>
        private JToken Record(string route, string recordStatus)
        {
            Items("record").Add(new JObject { ["route"] = route, ["recordStatus"] = recordStatus, ["time"] = DateTimeOffset.Now.ToUnixTimeSeconds() });
            return null;
        }
    }
}
