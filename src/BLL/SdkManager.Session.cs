using System;
using System.Collections.Generic;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using ClassroomSdk;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The program's one door to the classroom SDK: start-up, login and the classroom, the
    /// audio/video devices and streams, and (for IMManager and TICWrapper) messages and tests.
    /// SDK events reach the listener as flat JSON through RaiseEvent.
    /// </summary>
    public static partial class SdkManager
    {
        private static Action<string, string, string, string> messageCallback;

        /// <summary>
        /// Starts the SDK for the room's app id; events go to listener, the result to onInit.
        /// </summary>
        public static void InitTicSdk(Action<string> listener, Action<int, int, string> onInit)
        {
            InitTicSdk(RoomInfo.SdkAppId, listener, onInit);
        }

        public static void InitTicSdk(int sdkAppId, Action<string> listener, Action<int, int, string> onInit)
        {
            SdkManager.listener = listener;
            Classroom.SetEventListener(RaiseEvent);
            Classroom.Init(sdkAppId, onInit);
        }

        /// <summary>
        /// Group text messages arrive here: sender, text, sequence number and unique id.
        /// </summary>
        public static void InitMessageCallback(Action<string, string, string, string> callback)
        {
            messageCallback = callback;
            Classroom.SetMessageListener((fromUserId, msg, msgSeq, msgUniqueId) => messageCallback?.Invoke(fromUserId, msg, msgSeq, msgUniqueId));
        }

        /// <summary>Folder of the audio/video SDK's log.</summary>
        public static void InitLogFilePath(string path)
        {
            Classroom.SetLogPath(SdkModule.Rtc, path);
        }

        /// <summary>Folder of the IM SDK's log.</summary>
        public static void InitSetLog(string path)
        {
            Classroom.SetLogPath(SdkModule.Im, path);
        }

        /// <summary>Lets the SDK write a crash dump of this process and thread.</summary>
        public static void InitDump(int processId, int processHandle, int threadId)
        {
            Classroom.SetCrashDump(processId, processHandle, threadId);
        }

        public static string GetSDKVersion()
        {
            return Classroom.ImVersion;
        }

        public static string GetTRTCVersion()
        {
            return Classroom.RtcVersion;
        }

        public static string GetBoardVersion()
        {
            return Classroom.BoardVersion;
        }

        /// <summary>
        /// Keeps the main video stream alive with black frames while the camera is closed.
        /// </summary>
        public static void CallExperimentalAPI()
        {
            int code = Classroom.CallExperimentalApi("{\"api\":\"enableBlackStream\",\"params\":{\"enable\":true}}");
            if (code != 0)
            {
                LogHelper.Warn("SDK实验接口调用失败：" + code);
            }
        }

        /// <summary>Logs RoomInfo.UserId in with RoomInfo.UserSig.</summary>
        public static void Login(Action<int, int, string> callback)
        {
            Classroom.Login(RoomInfo.UserId, RoomInfo.UserSig, callback);
        }

        /// <summary>Creates the classroom RoomInfo.RoomNo (10021/10025: it exists already).</summary>
        public static void CreateClassroom(Action<int, int, string> callback)
        {
            Classroom.CreateClassroom(RoomInfo.RoomNo, callback);
        }

        public static void JoinClassroom(Action<int, int, string> callback)
        {
            Classroom.JoinClassroom(RoomInfo.RoomNo, callback);
        }

        /// <summary>Leaves the classroom; onQuit runs whatever the result, a failure is logged.</summary>
        public static void QuitClassroom(Action onQuit)
        {
            Classroom.QuitClassroom((module, code, msg) =>
            {
                if (code != 0)
                {
                    LogHelper.Warn(string.Format("退出教室失败 {0} {1}", code, msg));
                }
                onQuit?.Invoke();
            });
        }

        public static void Logout(Action<int, int, string> callback)
        {
            Classroom.Logout(callback);
        }

        /// <summary>
        /// Starts the whiteboard in its window for the joined classroom RoomInfo.RoomNo; OnTEBInit
        /// follows, then OnTEBHistroyDataSyncCompleted once the room's boards are synced back.
        /// </summary>
        public static void InitBoardSdk(int hwnd)
        {
            if (Classroom.InitBoard(hwnd) == ErrorCode.Ok)
            {
                TEuBoardWrapper.Controller.Init(hwnd, RoomInfo.RoomNo);
            }
        }

        /// <summary>Ends the SDK (TICWrapper.UninitTIC).</summary>
        internal static void UninitTic(TicWrapperCallback callback)
        {
            Classroom.Uninit((module, code, msg) => callback?.Invoke(module, code, msg));
        }

        /// <summary>Sends a group text message; done gets the code, its text and the sent text.</summary>
        internal static void SendGroupText(string text, Action<int, string, string> done)
        {
            Classroom.SendGroupTextMessage(text, (code, desc, message) => done?.Invoke(code, desc, text));
        }

        /// <summary>Sends a custom (command) message to the classroom's group.</summary>
        internal static void SendGroupCustom(string data, Action<int, string> done)
        {
            Classroom.SendGroupCustomMessage(data, (code, desc, message) => done?.Invoke(code, desc));
        }

        /// <summary>Sends a custom (command) message to one user.</summary>
        internal static void SendC2CCustom(string userId, string data, Action<int, string> done)
        {
            Classroom.SendC2CCustomMessage(userId, data, (code, desc, message) => done?.Invoke(code, desc));
        }

        internal static int SetSelfNickName(string nickName)
        {
            return Classroom.SetSelfNickName(nickName);
        }

        /// <summary>
        /// Asks for the group's members (all when userIds is null); they arrive as OnGetMemberInfo
        /// with "members", a list of {Key: userId, Value: nickname}.
        /// </summary>
        internal static void QueryGroupMembers(List<string> userIds)
        {
            Classroom.GetGroupMembers(userIds, (code, desc, members) =>
            {
                var list = new List<KeyValue>();
                members.ForEach(m => list.Add(new KeyValue { Key = m.Key, Value = m.Value }));
                RaiseEvent("OnGetMemberInfo", new Dictionary<string, string>
                {
                    { "code", code.ToString() },
                    { "msg", desc },
                    { "members", JsonConverter.Serialize(list) },
                });
            });
        }
    }
}
