using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CaltaTo.BLL
{
    /// <summary>Session, client, room and class status, recording.</summary>
    public static partial class HttpRequest
    {
        /// <summary>
        /// Logs the client in and copies the session the backend returns (SdkAppId, UserSig,
        /// TeacherId, ...) onto RoomInfo. Waits for the answer.
        /// </summary>
        public static void CommonLogin(Action<string> onError, string userName, string password, string verifyCode)
        {
            var result = Fetch(RequestUrl.CommonLogin, new { userName, password, verifyCode, token = LiveHttpRequestUtil.Token }, onError);
            if (result is JObject session) Fill(typeof(RoomInfo), session);
        }

        /// <summary>Reports the start-up with the launch key.</summary>
        public static void SetStartUp(string key)
        {
            Send(RequestUrl.StartUp, new { key });
        }

        /// <summary>
        /// Asks for the newest client; the callback (url, version, isForce, tips, needUpdate) has
        /// run when this returns. On failure it does not run.
        /// </summary>
        public static void GetUpdateInfoByServer(Action<string, string, string, string, string> callback, string currentVersion)
        {
            var info = Fetch(RequestUrl.UpdateInfo, new { currentVersion });
            if (info == null) return;
            callback((string)info["updateUrl"], (string)info["version"], (string)info["isForce"], (string)info["updateTips"], (string)info["needUpdate"]);
        }

        /// <summary>
        /// Enters the teacher into the room: the room settings of the answer go onto RoomInfo, its
        /// class state (recordStatus) onto AppStatus, and the callback gets result.roomStatus.
        /// </summary>
        public static void teacherInit(Action<int> onStatus, Action<string> onError)
        {
            Send(RequestUrl.TeacherInit, new { role = Const.Role }, result =>
            {
                if (result is JObject room)
                {
                    Fill(typeof(RoomInfo), room);
                    Fill(typeof(AppStatus), room);
                }
                onStatus((int?)result?["roomStatus"] ?? -1);
            }, onError);
        }

        /// <summary>The room's assistants [{userId, userName}]; empty on failure. Waits.</summary>
        public static dynamic getAssistantList()
        {
            return Plain(Fetch(RequestUrl.AssistantList, null) ?? new JArray());
        }

        /// <summary>Tells the backend the class status: STREAM, ACTIVATE or CLOSE.</summary>
        public static void SendClassStatus(string status, Action onSuccess, Action onFail)
        {
            Send(RequestUrl.ClassStatus, new { status }, r => onSuccess?.Invoke(), e => onFail?.Invoke());
        }

        /// <summary>The banner states of the living room, keyed by status kind.</summary>
        public static void getLivingRoomStatus(Action<Dictionary<string, int>> callback)
        {
            Send(RequestUrl.LivingRoomStatus, null, r => callback(r?.ToObject<Dictionary<string, int>>() ?? new Dictionary<string, int>()));
        }

        /// <summary>The remote client configuration; null on failure. Waits.</summary>
        public static dynamic getAppConfig(Action<string> onError)
        {
            return Plain(Fetch(RequestUrl.AppConfig, null, onError));
        }

        public static void liveHeartbeat(Action<string> onError)
        {
            Send(RequestUrl.Heartbeat, null, null, onError);
        }

        /// <summary>The server's clock in Unix milliseconds; the local clock if unreachable. Waits.</summary>
        public static long RetrieveTimestamp()
        {
            return Fetch(RequestUrl.Timestamp, null) is JValue { Type: JTokenType.Integer } time
                ? (long)time : DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>The roll call's counts {students, studentSigns}. Waits.</summary>
        public static dynamic GetUserCount()
        {
            return Plain(Fetch(RequestUrl.UserCount, new { userSignId = RoomInfo.UserSignId }));
        }

        /// <summary>
        /// Gets a temporary identity (SdkAppId, UserId, UserSig) for the device check onto RoomInfo.
        /// Waits; false on failure.
        /// </summary>
        public static bool GetCheckDeviceTempSign()
        {
            if (!Try(RequestUrl.DeviceTempSign, null, out JToken sign)) return false;
            if (sign is JObject identity) Fill(typeof(RoomInfo), identity);
            return true;
        }

        public static void onlineRecordStart(string role, Action<bool> callback)
        {
            Send(RequestUrl.RecordStart, new { role }, r => callback(true), e => callback(false));
        }

        public static void onlineRecordPause(Action onSuccess, Action<string> onError)
        {
            Send(RequestUrl.RecordPause, null, r => onSuccess(), onError);
        }

        public static void onlineRecordResume(Action onSuccess, Action<string> onError)
        {
            Send(RequestUrl.RecordResume, null, r => onSuccess(), onError);
        }

        public static void onlineRecordStop()
        {
            Send(RequestUrl.RecordStop, null);
        }

        public static void LockScreenAll(bool isLock)
        {
            Send(RequestUrl.LockScreen, new { isLock });
        }

        /// <summary>Allows or forbids students to ask for the mic.</summary>
        public static void toggleLinkMic(bool isAllow)
        {
            Send(RequestUrl.LinkMic, new { isAllow });
        }
    }
}
