/*
 * Routes are relative and none starts with a slash, so the base address must end with a separator
 * for the joined string to form a valid path. adress is the only mutable member, written by
 * LiveHttpRequestUtil.UpdateGlobalInfo when a session starts. Every route is a constant, grouped
 * by the backend area named in its first segment.
 */
namespace CaltaTo.Utils.Http
{
    /// <summary>
    /// The backend's base address and every route this program calls on it, kept together.
    /// A request goes to adress + route.
    /// </summary>
    public static class RequestUrl
    {
        /// <summary>Base address of the backend (App.config ServerAdress or TestServerAdress).</summary>
        public static string adress = "";

        // Session, client and room
        public const string CommonLogin = "user/commonLogin";
        /// <summary>
        /// Each route is a const, so its text is copied into every compiled caller; changing a
        /// value means rebuilding those callers, not just this class.
        /// </summary>
        public const string StartUp = "client/startUp";
        public const string UpdateInfo = "client/updateInfo";
        public const string AppConfig = "client/appConfig";
        /// <summary>
        /// Timestamp is the only route under common/, and DeviceTempSign is the only route under
        /// device/.
        /// </summary>
        public const string Timestamp = "common/timestamp";
        public const string DeviceTempSign = "device/tempSign";
        public const string TeacherInit = "room/teacherInit";
        /// <summary>
        /// A constant's name and its route need not match, as AssistantList points at
        /// room/assistants, so match requests by the string.
        /// </summary>
        public const string AssistantList = "room/assistants";
        public const string ClassStatus = "room/classStatus";
        public const string LivingRoomStatus = "room/livingStatus";
        public const string Heartbeat = "room/heartbeat";
        public const string UserCount = "room/userCount";
        public const string LockScreen = "room/lockScreen";
        public const string LinkMic = "room/linkMic";

        // Recording
        public const string RecordStart = "record/start";
        public const string RecordPause = "record/pause";
        public const string RecordResume = "record/resume";
        public const string RecordStop = "record/stop";

        // Members, chat and coins
        public const string OnlineUsers = "member/onlinePage";
        /// <summary>
        /// This muting route is under member/, and Shutup is a separate route under chat/; they are
        /// distinct strings, one for each area.
        /// </summary>
        public const string HandUpShutUp = "member/handUpShutUp";
        public const string NickNames = "member/nickNames";
        public const string ChatHistory = "chat/history";
        public const string Shutup = "chat/shutup";
        public const string WithDraw = "chat/withdraw";
        public const string DeleteMsg = "chat/delete";
        public const string AwardCoin = "coin/award";

        // Small classes and offline students
        public const string SmallClassInfo = "smallClass/info";
        public const string SmallClassList = "smallClass/list";
        /// <summary>
        /// The pending and handled offline messages use the offline/ area, although they are
        /// grouped here with small classes.
        /// </summary>
        public const string PendingMsgs = "offline/pending";
        public const string HandleMsg = "offline/handle";

        // Red packets, votes and roll call
        public const string RedPacketWords = "redPacket/checkWords";
        public const string RedPacketSend = "redPacket/send";
        /// <summary>
        /// VoteStop is the only route under vote/.
        /// </summary>
        public const string VoteStop = "vote/stop";
        public const string SignSave = "sign/save";
        public const string SignResult = "sign/result";
        public const string SignFinish = "sign/finish";

        // Quiz card
        public const string QuestionnairePush = "questionnaire/push";
        public const string QuestionnaireStop = "questionnaire/stop";
        public const string QuestionnaireResult = "questionnaire/result";
        public const string QuestionnaireRank = "questionnaire/rank";
        public const string QuestionnaireStudents = "questionnaire/students";

        // Questions, oral tests and multi-question quizzes
        public const string Papers = "paper/list";
        public const string PaperTopics = "paper/topics";
        public const string OralPackages = "oral/packages";
        public const string OralTopics = "oral/topics";
        public const string TopicPush = "topic/push";
        public const string TopicStop = "topic/stopAnswer";
        /// <summary>
        /// The three stop routes live in three areas (topic/, exam/ and oral/), and only OralStop's
        /// action is stopSubmit instead of stopAnswer.
        /// </summary>
        public const string SerialStop = "exam/stopAnswer";
        public const string OralStop = "oral/stopSubmit";
        public const string TopicResult = "topic/courseResult";
        public const string TopicStudents = "topic/students";
        public const string OralResult = "oral/result";
        public const string OralResultDetail = "oral/resultDetail";
        /// <summary>
        /// GenerateCourseware and GenerateTopicCourseware are both under topic/ and differ only by
        /// Topic in the action, so check the exact string before reusing one.
        /// </summary>
        public const string GenerateCourseware = "topic/generateCourseware";
        public const string GenerateTopicCourseware = "topic/generateTopicCourseware";
        public const string SelectedTopicsPush = "exam/pushSelected";
        public const string SelectedTopicRecords = "exam/selectedRecords";

        // Word and phrase oral test
        public const string MscCheckSpell = "lightMsc/checkSpell";
        /// <summary>
        /// All the Msc routes sit under lightMsc/, not msc/.
        /// </summary>
        public const string MscPublish = "lightMsc/publish";
        public const string MscStatistics = "lightMsc/statistics";
        public const string MscFinish = "lightMsc/finish";
        public const string MscDetail = "lightMsc/detail";

        // AI study and exercises
        public const string AiWorkTopics = "ai/workTopics";
        public const string AiKnowledgeCourseware = "ai/knowledgeCourseware";
        public const string AiRecommendTaskStatus = "ai/recommendTaskStatus";
        public const string AiStartStudy = "ai/startStudy";
        public const string AiH5Url = "ai/h5Url";
        public const string AiTrainingProgress = "ai/trainingProgress";

        // Small-class PK
        public const string PkStart = "pk/start";
        /// <summary>
        /// PraiseList and PraiseRelations live under pk/ with PkStart, not in an area of their own.
        /// </summary>
        public const string PraiseList = "pk/praiseList";
        public const string PraiseRelations = "pk/praiseRelations";

        // Whiteboards
        public const string BoardList = "whiteboard/list";
        public const string BoardRestore = "whiteboard/restore";
        public const string BoardAdd = "whiteboard/add";
        public const string BoardModify = "whiteboard/modify";
        /// <summary>
        /// Saving courseware to a board goes through whiteboard/, separate from the courseware/
        /// routes below.
        /// </summary>
        public const string BoardCourseware = "whiteboard/saveCourseware";
        public const string BoardRelation = "whiteboard/saveRelation";
        /// <summary>
        /// BoardRelation and BoardRelationList are two different routes, saveRelation and
        /// saveRelationList.
        /// </summary>
        public const string BoardRelationList = "whiteboard/saveRelationList";

        // Courseware
        public const string CoursewareList = "courseware/list";
        public const string CoursewareAdd = "courseware/add";
        public const string CoursewareTranscode = "courseware/transcode";
        public const string CoursewareRemove = "courseware/remove";
        /// <summary>
        /// StandardCoursewarePages also sits under courseware/, next to list, add, transcode and
        /// remove.
        /// </summary>
        public const string StandardCoursewarePages = "courseware/standardPages";
    }
}
