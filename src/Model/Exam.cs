using System.Collections.Generic;
using System.Collections.ObjectModel;
using Stylet;

namespace CaltaTo.Model
{
    /// <summary>
    /// What a tab of the board list shows besides its board: a courseware, a question, a quiz,
    /// a custom courseware.
    /// </summary>
    public class BaseInfo : PropertyChangedBase
    {
        public WhiteboardType InfoType { get; set; }
    }

    /// <summary>A question of a paper as the class publishes it.</summary>
    public class ClassQuestion : BaseInfo
    {
        public string PaperId { get; set; }
        public string TopicId { get; set; }
        public int TopicNumber { get; set; }
        /// <summary>ExamCategory as an int: 0 choice, 1 oral.</summary>
        public int ExamCategory { get; set; }

        private ExamPublishStatus publishStatus;
        public ExamPublishStatus PublishStatus
        {
            get { return publishStatus; }
            set { if (publishStatus != value) { publishStatus = value; NotifyOfPropertyChange(); } }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { if (isSelected != value) { isSelected = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Type of the board the question is shown on.</summary>
        public WhiteboardType WhiteboardType { get; set; }
        /// <summary>Url of the question's H5 page.</summary>
        public string H5imgstr { get; set; }
        /// <summary>Image shown in the preview.</summary>
        public string ExhibitImg { get; set; }
        /// <summary>Board page the question is shown on.</summary>
        public string PageId { get; set; }

        private ExamStatics statics = new ExamStatics();
        public ExamStatics Static
        {
            get { return statics; }
            set { statics = value; NotifyOfPropertyChange(); }
        }

        /// <summary>Tab name of the question: "第3题", or "Paper-第3题" with a paper name.</summary>
        public string GenerateTopicName(string paperName)
        {
            string name = "第" + TopicNumber + "题";
            return string.IsNullOrEmpty(paperName) ? name : paperName + "-" + name;
        }
    }

    /// <summary>A choice or subjective question.</summary>
    public class Examination : ClassQuestion
    {
        public Examination()
        {
            InfoType = WhiteboardType.Examination;
            WhiteboardType = WhiteboardType.Examination;
        }

        /// <summary>The question's image, which the preview shows (ExhibitImg).</summary>
        public string ContentImg
        {
            get { return ExhibitImg; }
            set { ExhibitImg = value; }
        }
        public string AnswerImg { get; set; }
        public string AnalysisImg { get; set; }
        public string SectionName { get; set; }
        public string StandardAnswer { get; set; }

        private bool isSubject;
        /// <summary>True for a subjective question, which has no standard answer to mark.</summary>
        public bool IsSubject
        {
            get { return isSubject; }
            set { if (isSubject != value) { isSubject = value; NotifyOfPropertyChange(); } }
        }

        private bool isMultiSelected;
        /// <summary>Checked for a multi-question quiz.</summary>
        public bool IsMultiSelected
        {
            get { return isMultiSelected; }
            set { if (isMultiSelected != value) { isMultiSelected = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Announces the multi-question check again, after the caller has set it.</summary>
        public void UpdateMultiSelected()
        {
            NotifyOfPropertyChange(nameof(IsMultiSelected));
        }

        /// <summary>Serial number of the quiz the question was published in.</summary>
        public string SerialNumber { get; set; }
        /// <summary>Board name of the question in a quiz ("type-n").</summary>
        public string TopicName { get; set; }
    }

    /// <summary>An oral (read-aloud) question.</summary>
    public class OralQuestion : ClassQuestion
    {
        public OralQuestion()
        {
            InfoType = WhiteboardType.Oral;
            WhiteboardType = WhiteboardType.Oral;
            ExamCategory = (int)Model.ExamCategory.Oral;
        }

        public string Text { get; set; }
        public string TextThubS { get; set; }
        public string TextThubmL { get; set; }
        public string TextThubM { get; set; }
        public string TextOriginalImg { get; set; }
        public int TextType { get; set; }
        public string StandardVideo { get; set; }
        public int OralType { get; set; }
        /// <summary>The standard recording, which PlayAudio plays for the question.</summary>
        public string AudioSource
        {
            get { return StandardVideo; }
            set { StandardVideo = value; }
        }

        private MediaPlayerStatus audioStatus;
        /// <summary>State of the standard recording's playback.</summary>
        public MediaPlayerStatus AudioStatus
        {
            get { return audioStatus; }
            set { if (audioStatus != value) { audioStatus = value; NotifyOfPropertyChange(); } }
        }
    }

    /// <summary>Answer figures of a published question.</summary>
    public class ExamStatics : PropertyChangedBase
    {
        public int MemberOnline { get; set; }
        public int MemberJoin { get; set; }
        public int SubmitedCount { get; set; }
        public int UnSubmitCount { get; set; }
        public int CorrectCount { get; set; }
        public string SubmitRateStr { get; set; } = "0%";
        private ObservableCollection<OralScore> oralScores = new ObservableCollection<OralScore>();
        /// <summary>The oral ranking; ending an oral question puts a new list here.</summary>
        public ObservableCollection<OralScore> OralScores
        {
            get { return oralScores; }
            set { oralScores = value; NotifyOfPropertyChange(); }
        }
        public List<AnswersheetStaticsItem> AnswersheetStaticsItems { get; set; } = new List<AnswersheetStaticsItem>();

        /// <summary>
        /// Works out the figures that follow from the counts: those who joined but did not submit,
        /// and the submit rate, e.g. 12 of 40 gives "30%"; then announces all the figures and the
        /// answer rows.
        /// </summary>
        public void SetStatics()
        {
            UnSubmitCount = MemberJoin - SubmitedCount;
            double rate = MemberJoin == 0 ? 0 : SubmitedCount * 1.0 / MemberJoin;
            SubmitRateStr = string.Format("{0:P0}", rate);
            NotifyOfPropertyChange(nameof(MemberOnline));
            NotifyOfPropertyChange(nameof(MemberJoin));
            NotifyOfPropertyChange(nameof(SubmitedCount));
            NotifyOfPropertyChange(nameof(CorrectCount));
            NotifyOfPropertyChange(nameof(UnSubmitCount));
            NotifyOfPropertyChange(nameof(SubmitRateStr));
            NotifyOfPropertyChange(nameof(AnswersheetStaticsItems));
        }
    }

    /// <summary>A student's score on an oral question.</summary>
    public class OralScore : PropertyChangedBase
    {
        public int Score { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string PaperId { get; set; }
        public string TopicId { get; set; }

        private MediaPlayerStatus audioStatus;
        public MediaPlayerStatus AudioStatus
        {
            get { return audioStatus; }
            set { if (audioStatus != value) { audioStatus = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Url of the student's recording.</summary>
        public string AudioSource { get; set; }
        public string EvaluationResultUrl { get; set; }
        public string VoiceRecordUrl { get; set; }
        public string AccuracyScore { get; set; }
        public string FluencyScore { get; set; }
        public string IntegrityScore { get; set; }
        public string StandardScore { get; set; }
    }

    /// <summary>A piece of the read text, coloured by how well it was read.</summary>
    public class OralParagraph
    {
        public string Content { get; set; }
        public string Color { get; set; }
    }

    /// <summary>A question paper or an oral package.</summary>
    public class ExamPackage
    {
        public string PaperId { get; set; }
        public string PaperName { get; set; }
        /// <summary>0 a question paper, 1 an oral package.</summary>
        public int Category { get; set; }
        public int PackgeType { get; set; }
    }

    /// <summary>A board saved for a courseware or a question (the board's resource).</summary>
    public class CoursewarePageRelation
    {
        public string resourceId { get; set; }
        public string whiteBoardId { get; set; }
        public string whiteboardName { get; set; }
    }

    /// <summary>A published test paper.</summary>
    public class TestPaper
    {
        public string SerialNumber { get; set; }
        /// <summary>Publish time in unix milliseconds.</summary>
        public long CreateTime { get; set; }
        public int RoomId { get; set; }
        public string Url { get; set; }
    }
}
