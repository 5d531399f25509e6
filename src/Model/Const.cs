using System;
using System.Collections.Generic;

namespace CaltaTo.Model
{
    /// <summary>
    /// Settings of the running client that App sets at start, and fixed limits.
    /// </summary>
    public static class Const
    {
        /// <summary>"TEACHER" or "ASSISTANT", from the launch link.</summary>
        public static string Role { get; set; }
        /// <summary>Name of the single-instance mutex.</summary>
        public static string InstanceName { get; set; }
        public static string AppTtile { get; set; }
        public static string AppVersion { get; set; }
        public static InvokeType InvokeType { get; set; }
        public static Dictionary<PermissionType, bool> PermissionList { get; set; } = new Dictionary<PermissionType, bool>();
        public static Member CurrentMember { get; set; }

        /// <summary>Assistants of the room: user id to name.</summary>
        public static Dictionary<string, string> AssistantList { get; set; } = new Dictionary<string, string>();
        public static List<TabPage> ExaminationPublishedList { get; set; } = new List<TabPage>();
        /// <summary>The question papers of the course as the server sent them.</summary>
        public static dynamic QuizList { get; set; }
        /// <summary>Background image of each board: Key is the board id, Value the image url.</summary>
        public static List<KeyValue> WhiteboardBackgroundList { get; set; } = new List<KeyValue>();

        public static DateTime ClassRestStartTime { get; set; }
        /// <summary>Number of pages of the open standard courseware.</summary>
        public static int ImageCount { get; set; }

        /// <summary>The server's existedSign value while another roll call runs.</summary>
        public const int SIGNING = 1;
        public const int TIMEMINTOSECOND = 60;
        /// <summary>Shortest answer time of a quiz, in seconds.</summary>
        public const int MINIMUMTIME = 30;
        /// <summary>Longest answer time of a quiz, in minutes.</summary>
        public const int TIMELIMIT = 1000;
    }

    /// <summary>Class state shared by the pages, and values from the server's app config.</summary>
    public static class AppStatus
    {
        public static RecordStatus RecordStatus { get; set; }
        /// <summary>Answer streak from which a student is shown as "(超神)".</summary>
        public static int ExcellentAnswerLevel { get; set; } = 5;
        /// <summary>Seconds between live heartbeats.</summary>
        public static int LiveHeartBeatInterval { get; set; } = 10;
    }

    /// <summary>Reads and grants the rights of Const.PermissionList.</summary>
    public static class PermissionExtend
    {
        /// <summary>True when the right, or FullMode (every right), is in the list and granted.</summary>
        public static bool HasPermission(Dictionary<PermissionType, bool> permissionList, PermissionType type)
        {
            return permissionList != null && (Granted(permissionList, type) || Granted(permissionList, PermissionType.FullMode));
        }

        private static bool Granted(Dictionary<PermissionType, bool> permissionList, PermissionType type)
        {
            return permissionList.TryGetValue(type, out bool granted) && granted;
        }

        /// <summary>Grants or withdraws a right; a second call for the same right replaces the first.</summary>
        public static void AddPermission(Dictionary<PermissionType, bool> permissionList, PermissionType type, bool granted)
        {
            permissionList[type] = granted;
        }
    }
}
