namespace CaltaTo.Model
{
    /// <summary>How the client was started; 0 (no name) is a plain start.</summary>
    public enum InvokeType
    {
        CreateByLauncher = 1
    }

    /// <summary>Kind of client; its name is the single-instance mutex name of the student client.</summary>
    public enum InstanceType
    {
        Student
    }

    /// <summary>Rights held in Const.PermissionList.</summary>
    public enum PermissionType
    {
        TeacherMultiConnect,
        CanSetUPAndDown,
        CanForbidSpeak,
        BanMembers,
        WebInvoke,
        WhiteboardTool,
        WhiteboardSideTool,
        Laser,
        DrawingTools,
        Undo,
        Eraser,
        Speak,
        PushStream,
        FullMode,
        PrivateChatMessag
    }

    /// <summary>Kind of a chat-list entry.</summary>
    public enum MsgType
    {
        TXT,
        IM_TYPE_TEXT,
        TUTORMSG,
        HintMsg,
        Alert,
        ClearMsg,
        /// <summary>The marker row above the messages loaded from the history.</summary>
        History,
        System
    }

    /// <summary>Chat right-menu operations (used through nameof).</summary>
    public enum MsgHandlerType
    {
        ReplyMsg,
        MsgShutup,
        MsgCancelShutup,
        GroupShutup,
        ClearMsg
    }

    public enum MemberRoles
    {
        Student,
        Teacher,
        Assistant,
        TRAMP,
        HOST,
        /// <summary>Given to no member that AddMember makes (students are Student); the member list's page rows have it.</summary>
        普通成员
    }

    public enum MemberType
    {
        Student,
        Teacher,
        TeachAssistant,
        Marked
    }

    /// <summary>Which member tab a member is listed under.</summary>
    public enum MemberStatus
    {
        Normal,
        Top,
        Connecting,
        Connect,
        RequestConnect,
        Raise,
        Speak,
        Shutup,
        ShutupTab,
        OnlineTab,
        TemporaryBanSpeech
    }

    /// <summary>Mic-link state of a member.</summary>
    public enum ConnectStatus
    {
        None,
        NoConnect,
        CanConnect,
        Ready,
        Invite,
        Applying,
        ApplyingAudio,
        Allow,
        AudioConnecting,
        ConnectMicroPhone,
        CONNECTED,
        Disallowed,
        Reject,
        Down,
        BUSY,
        STOP,
        Ending,
        Ended,
        Closed
    }

    public enum ConnectType
    {
        None,
        Audio,
        Video,
        RemoteVideo,
        Single,
        Multi,
        PreConnect,
        Connecting
    }

    /// <summary>Network quality levels of the audio/video SDK (1 excellent ... 6 down).</summary>
    public enum ConnectNetwork
    {
        BAD = 4,
        VERY_BAD = 5,
        NONE = 6
    }

    public enum ConnectRole
    {
        TEACHER
    }

    /// <summary>Paging rows of the member list; 0 (no name) is a member row.</summary>
    public enum ListItemType
    {
        PrevPage = 1,
        NextPage
    }

    /// <summary>
    /// Publish state of a question or a multi-question quiz. The server's topic status casts to
    /// it: 0 none, 1 published, 2 ended. The pages spell these three states in several ways;
    /// each spelling is the same value, so a state set under one name is read under the others.
    /// </summary>
    public enum ExamPublishStatus
    {
        None = 0,
        Published = 1,
        End = 2,
        UnPublish = None,
        Cancle = 3,
        Publishing = Published,
        ing = Published,
        \u76EE\u524D\u6B63\u5728\u8BD5\u9898\u4E2D = Published,
        InProgress = Published,
        InTheContest = Published,
        Pushing = 4,
        PushFinished = End,
        PERIOD = End,
        Paused = 5,
        Stopped,
        Subject,
        Closed
    }

    /// <summary>Question category as the server sends it (ClassQuestion.ExamCategory).</summary>
    public enum ExamCategory
    {
        Common = 0,
        Oral = 1
    }

    public enum WhiteboardType
    {
        Whiteboard,
        NormalWhiteboard,
        Frame,
        Blank,
        Courseware,
        StandardCourseware,
        WordDoc,
        File,
        ServerFile,
        AiExercise,
        AiStudy,
        AiStudyPlan,
        Analysis,
        Examination,
        Oral,
        WhiteboardExam,
        ClassQuestion,
        QUIZ,
        CourseExam,
        WhiteboardMultiExam,
        Questionnaire,
        AlvotecMockExam,
        AnswerCard,
        Bullet,
        OriginalBullet,
        WindowsBullet,
        Video,
        Audio,
        Image,
        PlayQuestionBank
    }

    /// <summary>Class state.</summary>
    public enum RecordStatus
    {
        WaitingClass,
        BeginClassing,
        BeginClassed,
        BreakingClassing,
        BreakingClassed,
        PreRecord,
        Recording,
        InRecess,
        AroundRecord,
        AfterRecord,
        PLAY
    }

    public enum MediaPlayerStatus
    {
        Idle,
        Empty,
        Ready,
        ReadyNoPlaying,
        Play,
        Playing,
        PlayingDown,
        Pause,
        PausePlaying,
        Stop,
        Reverse
    }

    public enum ResourceType
    {
        Topic,
        MultiTopic,
        Analyses,
        STANDARD,
        表扬榜
    }

    /// <summary>What stopped an answer: the interface (a teacher's click).</summary>
    public enum TriggerType
    {
        INTERFACE
    }

    public enum CoursewareFileType
    {
        standard,
        Kit,
        stu,
        aty,
        e_document,
        PDF,
        Img,
        HTML,
        exam,
        P0
    }

    public enum CoursewareUploadStatus
    {
        WaitUpload,
        Uploading,
        Transfering,
        Loading,
        UploadFailed,
        UploadReady,
        ContainBlock,
        ConvertFailed,
        Faild,
        PreviewCreateFailed,
        UnsupportedFileType
    }

    public enum CoursewareListType
    {
        CoursewareList,
        Standard
    }

    public enum InteractType
    {
        Blackboard,
        Applause
    }

    /// <summary>Course subject; 0 (no name) is any other subject.</summary>
    public enum SubjectType
    {
        English = 1
    }

    /// <summary>Small-class PK state: not started, running, ended.</summary>
    public enum SmPkStatus
    {
        WeiKaiQi,
        KaiQiZhong,
        JieShu
    }

    public enum AnswersheetStatus
    {
        Prepare,
        InEditing,
        Active,
        Finish
    }

    /// <summary>Quiz-card question type; the view passes the number as text.</summary>
    public enum AnswersheetType
    {
        Singel = 0,
        Multi = 1,
        Judge = 2
    }

    /// <summary>Quiz-card option set; the view passes the number as text.</summary>
    public enum SelectType
    {
        ABC = 0,
        ABCD = 1,
        RA = 2,
        TF = 3,
        YESNO = 4
    }

    public enum RoomType
    {
        ORDINARY,
        CLASS,
        teachroom,
        TeacherAssistant
    }

    public enum DirectionEnum
    {
        UNKNOW
    }

    public enum AiExerisePublishStatus
    {
        Publish = 1
    }

    public enum LightMSCType
    {
        Student
    }

    public enum DeviceQualifiedType
    {
        checking,
        qualified,
        unqualified
    }

    /// <summary>Media file type as stored in MediaFile.Type.</summary>
    public enum PocketPlayMediaType
    {
        Audio = 0,
        Video = 1
    }

    /// <summary>Windows virtual-key codes of the arrow keys.</summary>
    public enum VirtualKey : uint
    {
        LEFT = 0x25,
        UP = 0x26,
        RIGHT = 0x27,
        DOWN = 0x28
    }

    /// <summary>String values of Member.Tag.</summary>
    public static class MemberTagType
    {
        public const string None = "None";
        public const string RequestMic = "RequestMic";
    }

    /// <summary>Which list a teacher right menu was opened on.</summary>
    public static class TeacherClientRightMenuClickType
    {
        public const string SelectMemberList = "SelectMemberList";
        public const string SelectMessageList = "SelectMessageList";
    }
}
