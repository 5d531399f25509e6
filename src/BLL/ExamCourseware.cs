using System.Collections.Generic;
using System.Linq;
using CaltaTo.Model;

namespace CaltaTo.BLL
{
    /// <summary>
    /// A multi-question quiz shown as a courseware: one board page per question.
    /// </summary>
    public class ExamCourseware : BaseInfo
    {
        public ExamCourseware()
        {
            InfoType = WhiteboardType.WhiteboardMultiExam;
        }

        public string SerialNumber { get; set; }
        public List<Examination> ExamList { get; set; } = new List<Examination>();

        private ExamPublishStatus publishStatus;
        public ExamPublishStatus PublishStatus
        {
            get { return publishStatus; }
            set { if (publishStatus != value) { publishStatus = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>class_in_test, entry_test, last_test or exam.</summary>
        public string ExamType { get; set; }
        public int CurrentIndex { get; set; }
        public int MaxPage { get; set; }
        public string Descript { get; set; }
        public CoursewareFileType coursewareType { get; set; }
        /// <summary>Publish time in unix milliseconds.</summary>
        public long PublishTime { get; set; }
        /// <summary>Answer time in seconds.</summary>
        public int LimitTime { get; set; }

        /// <summary>The board page of the current question.</summary>
        public Whiteboard CurrentWhiteBoard
        {
            get { return new Whiteboard(GetPageId(CurrentIndex), WhiteboardType.WhiteboardMultiExam) { Name = Descript }; }
        }

        /// <summary>
        /// Board page of the question at the index. The questions without one get a board of
        /// their own from the whiteboard, with the question's page as its background, so each
        /// question keeps its page and all are known once the first is asked for.
        /// </summary>
        public string GetPageId(int index)
        {
            if (index < 0 || index >= ExamList.Count)
            {
                return null;
            }
            foreach (var exam in ExamList.Where(e => string.IsNullOrEmpty(e.PageId)))
            {
                exam.PageId = WhiteboardManager.AddWhiteboard(exam.H5imgstr);
            }
            return ExamList[index].PageId;
        }

        /// <summary>Index of the question (same paper and topic), or -1.</summary>
        public int GetIndex(Examination examination)
        {
            return ExamList.FindIndex(w => w.PaperId == examination.PaperId && w.TopicId == examination.TopicId);
        }

        /// <summary>Goes to the next question; false on the last one.</summary>
        public bool NextPage()
        {
            return SwitchPage(CurrentIndex + 1);
        }

        /// <summary>Goes to the previous question; false on the first one.</summary>
        public bool PrevPage()
        {
            return SwitchPage(CurrentIndex - 1);
        }

        /// <summary>Goes to the question; false when it doesn't exist or is the current one.</summary>
        public bool SwitchPage(int index)
        {
            if (index < 0 || index >= ExamList.Count || index >= MaxPage || index == CurrentIndex)
            {
                return false;
            }
            CurrentIndex = index;
            return true;
        }

        /// <summary>State of a quiz record from the server's publishStatus: 1 running, 2 ended.</summary>
        public static ExamPublishStatus ExamPublishStatusCouvert(int status)
        {
            switch (status)
            {
                case 1:
                    return ExamPublishStatus.Publishing;
                case 2:
                    return ExamPublishStatus.PERIOD;
                default:
                    return ExamPublishStatus.UnPublish;
            }
        }

        /// <summary>Display name of a quiz type, which its tab and board names start with.</summary>
        public static string ExamTypeNameConvert(string examType)
        {
            switch (examType)
            {
                case "entry_test":
                    return "课前测";
                case "class_in_test":
                    return "随堂测";
                case "last_test":
                    return "课后测";
                case "exam":
                    return "考试";
                default:
                    return "测验";
            }
        }
    }

    /// <summary>Merges fresh oral scores into the bound score list.</summary>
    public static class OralScoreExtend
    {
        /// <summary>
        /// Makes the list hold the new scores in their order. A student already listed keeps the
        /// row object (and its playback state); only the figures are taken from the new score.
        /// </summary>
        public static void Update(this System.Collections.ObjectModel.ObservableCollection<OralScore> list, List<OralScore> scores)
        {
            if (scores == null)
            {
                return;
            }
            var rows = new List<OralScore>();
            foreach (var score in scores)
            {
                OralScore row = null;
                foreach (var listed in list)
                {
                    if (listed.UserId == score.UserId)
                    {
                        row = listed;
                        break;
                    }
                }
                if (row == null)
                {
                    rows.Add(score);
                    continue;
                }
                row.Score = score.Score;
                row.UserName = score.UserName;
                row.AudioSource = score.AudioSource;
                row.PaperId = score.PaperId;
                row.TopicId = score.TopicId;
                rows.Add(row);
            }
            list.Clear();
            foreach (var row in rows)
            {
                list.Add(row);
            }
        }
    }

    /// <summary>Marks the playing file of the media list.</summary>
    public static class MediaFileExtend
    {
        /// <summary>Makes the file the only active one of the list.</summary>
        public static void Active(this IEnumerable<MediaFile> files, MediaFile active)
        {
            foreach (var file in files)
            {
                file.IsActive = file == active;
            }
        }
    }
}
