using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CaltaTo.Model
{
    /// <summary>
    /// State of the current session and classroom, shared by every page.
    /// </summary>
    public static class RoomInfo
    {
        // Identity and session
        public static string UserId { get; set; }
        public static string UserName { get; set; }
        public static string NickName { get; set; }
        public static string UserSig { get; set; }
        public static string UserSignId { get; set; }
        public static string Token { get; set; }
        public static string BKey { get; set; }
        public static int SdkAppId { get; set; }
        public static bool IsProduction { get; set; }

        // Room
        public static string Mode { get; set; }
        public static string RoomNo { get; set; }
        public static string RoomName { get; set; }
        public static RoomType RoomType { get; set; }
        /// <summary>Status from teacherInit: 0 and 3 create the classroom, 1 and 2 join it.</summary>
        public static int RoomStatus { get; set; }
        /// <summary>1 when the room plays through the player rather than the live stream.</summary>
        public static int RoomPlayerType { get; set; }
        public static DateTime StartTime { get; set; }
        public static string TeacherId { get; set; }
        public static string TeacherName { get; set; }
        public static string SignSalt { get; set; }
        /// <summary>The running roll call (beginTime, leftTime, ...); empty when none runs.</summary>
        public static List<KeyValue> SignInfo { get; set; } = new List<KeyValue>();
        public static bool ScaleStatus { get; set; }
        /// <summary>Seconds since the class began.</summary>
        public static int LiveTime { get; set; }
        /// <summary>Seconds until the scheduled start of the class.</summary>
        public static int BeginClassRemainTime { get; set; }

        // Flags
        public static bool IsLockScreen { get; set; }
        public static bool IsRoomShutup { get; set; }
        public static bool IsAllowLinkMic { get; set; }
        public static bool IsOpenMic { get; set; }
        public static bool IsOpenCamera { get; set; }
        public static bool IsOpenSystemLoopBack { get; set; }
        public static bool IsSchoolOuter { get; set; }
        public static bool IsContainsTag { get; set; }

        // Members
        public static int OnlineCount { get; set; }
        public static ConcurrentDictionary<string, Member> MemberDictionary { get; set; } = new ConcurrentDictionary<string, Member>();
        /// <summary>Members known before they joined the room (pending applicants).</summary>
        public static List<Member> MemberTempList { get; set; } = new List<Member>();
        /// <summary>Muted students: user id to name.</summary>
        public static ConcurrentDictionary<string, string> MemberShupupStatus { get; set; } = new ConcurrentDictionary<string, string>();

        // Lists
        public static List<KeyValue> VoiceList { get; set; } = new List<KeyValue>();
        public static List<KeyValue> NetworkList { get; set; } = new List<KeyValue>();
        public static List<Whiteboard> WhiteboardList { get; set; } = new List<Whiteboard>();
        /// <summary>Files waiting for upload: Key is the time stamp, Value the local path.</summary>
        public static List<KeyValue> UploadingFileList { get; set; } = new List<KeyValue>();
        public static List<TabPage> MultiExamHistory { get; set; } = new List<TabPage>();

        // Activities
        public static bool HasPublishSelectedTopics { get; set; }
        public static Answersheet Answersheet { get; set; }
        public static TestPaper TestPaper { get; set; }
        public static LightMSCInfo lightMSCInfo { get; set; } = new LightMSCInfo();
        public static SubjectType courseSubjectCode { get; set; }
        public static string voteId { get; set; }
        /// <summary>"doing" while a vote runs, "done" after it.</summary>
        public static string voteStatus { get; set; }

        // AI study
        public static bool IsAiStudy { get; set; }
        public static bool IsAiStudyProgressing { get; set; }
        public static int AiStudyDuration { get; set; }
        public static int AiStudyRecommendTaskStatus { get; set; }

        public static RoomStateInfo RoomState { get; set; } = new RoomStateInfo();
        public static SmallClassPkInfo SmallClass { get; set; } = new SmallClassPkInfo();
        public static CydeZoInfo CydeZo { get; set; } = new CydeZoInfo();
    }

    /// <summary>Progress of entering the room.</summary>
    public class RoomStateInfo
    {
        public bool IsLiveInit { get; set; }
        public bool IsBoardListInit { get; set; }
        public bool IsEnteringRoom { get; set; }
    }

    /// <summary>Small classes of the room and their PK and praise boards.</summary>
    public class SmallClassPkInfo
    {
        public SmPkStatus IsSmallClassPK { get; set; }
        public bool IsContainsSmclass { get; set; }
        public string SmallClassPkId { get; set; }
        /// <summary>Entries per praise page.</summary>
        public int PraiseListPageCount { get; set; }
        public int PraiseStudentListPageCount { get; set; }
        public int PraiseSmallClassListPageCount { get; set; }
    }

    /// <summary>Coin awards and red packets: the rights and the counts left, as the server sends them.</summary>
    public class CydeZoInfo
    {
        /// <summary>1 when the teacher may award coins.</summary>
        public int CanSendZXCoin { get; set; }
        public int SingleZXCoinCount { get; set; }
        public string LastFullClassCount { get; set; } = "0";
        public string LastSmallClassCount { get; set; } = "0";
        public string FullClassCountLimit { get; set; } = "0";
        public string SmallClassCountLimit { get; set; } = "0";
    }

    /// <summary>The word or sentence oral test of the room.</summary>
    public class LightMSCInfo
    {
        /// <summary>0 while a test is published.</summary>
        public int publishStatus { get; set; } = -1;
        /// <summary>Seconds since the running test was published.</summary>
        public int publishTime { get; set; }
        public string serialNumber { get; set; }

        public static class OralTestType
        {
            public const int word = 1;
            public const int sentence = 2;
        }

        public static class TextType
        {
            public const int English = 1;
        }
    }
}
