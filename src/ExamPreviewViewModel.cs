/*
 * Backs a preview screen for one question. GetInstance keeps a single shared instance, stores the
 * given question on it, and copies the publish status, images and title from that question through
 * InitInfo. The button handlers pass the question to the shared ExamViewModel to publish it,
 * republish it or build courseware, and then hide the preview window. InitInfo writes through the
 * static _instance rather than this, so GetInstance or the constructor must have set that field
 * first.
 */
using System;
using System.Linq;
using System.Windows;
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;
using System.Windows.Threading;
using CaltaTo.DAL;
using CaltaTo.Utils;
using System.Drawing.Imaging;

namespace CaltaTo.Pages
{
    public class ExamPreviewViewModel : Screen
    {
        /// <summary>
        /// This default is replaced on construction: with no argument, the setter stores null,
        /// because Equals(default, null) is false.
        /// </summary>
        private ClassQuestion _examination = new Examination();

        /// <summary>
        /// InitInfo reads members of the argument directly, so callers must pass a question even
        /// though the parameter defaults to null.
        /// </summary>
        public static ExamPreviewViewModel GetInstance(ClassQuestion examination=null)
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExamPreviewViewModel(examination);
                }
            }
            else
            {
                // Reusing the instance swaps in the new question; the setter raises a change only
                // when the new question is not Equals to the old one.
                _instance.examination = examination;
            }
            _instance.InitInfo(examination);
            return _instance;
        }

        private static ExamPreviewViewModel _instance = null;
        private static readonly object _Lock = new object();

        public ExamPreviewViewModel(ClassQuestion examination = null)
        {
            this.examination = examination;
            // Constructing directly also replaces the shared instance, so a later GetInstance
            // returns this object.
            _instance = this;
        }

        /// <summary>
        /// 插图
        /// </summary>
        private string _exhibitImg;

        /// <summary>
        /// 答案
        /// </summary>
        private string _answerImg;

        /// <summary>
        /// 解析
        /// </summary>
        private string _analysisImg;

        /// <summary>
        /// 是否已发布
        /// </summary>
        private ExamPublishStatus _publishStatus;

        /// <summary>
        /// 题号
        /// </summary>
        private int _topicNumber;

        /// <summary>
        /// 标题
        /// </summary>
        private string _title;

        public ClassQuestion examination
        {
            get { return _examination; }
            set
            {
                if (Equals(_examination, value)) return;
                _examination = value;
                OnPropertyChanged(nameof(examination));
            }
        }

        public string ExhibitImg
        {
            get => _exhibitImg;
            set
            {
                if (string.Equals(_exhibitImg, value, StringComparison.Ordinal)) return;
                _exhibitImg = value;
                OnPropertyChanged(nameof(ExhibitImg));
            }
        }

        public string AnswerImg
        {
            get => _answerImg;
            set
            {
                if (string.Equals(_answerImg, value, StringComparison.Ordinal)) return;
                _answerImg = value;
                OnPropertyChanged(nameof(AnswerImg));
            }
        }

        public string AnalysisImg
        {
            get => _analysisImg;
            set
            {
                if (string.Equals(_analysisImg, value, StringComparison.Ordinal)) return;
                _analysisImg = value;
                OnPropertyChanged(nameof(AnalysisImg));
            }
        }

        public ExamPublishStatus PublishStatus
        {
            get => _publishStatus;
            set
            {
                if (_publishStatus == value) return;
                _publishStatus = value;
                OnPropertyChanged(nameof(PublishStatus));
            }
        }

        public int TopicNumber
        {
            get => _topicNumber;
            set
            {
                if (_topicNumber == value) return;
                _topicNumber = value;
                OnPropertyChanged(nameof(TopicNumber));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }


        public void InitInfo(ClassQuestion examination)
        {
            _instance.PublishStatus = examination.PublishStatus;
            _instance.ExhibitImg = examination.ExhibitImg;
            // Category 0 is cast to Examination to show its answer and analysis images. Category 1
            // builds its title with GenerateTopicName and clears both images. Any other value
            // leaves the previous title and images in place.
            switch (examination.ExamCategory)
            {
                case 0:
                    _instance.AnswerImg = ((Examination)examination).AnswerImg;
                    _instance.AnalysisImg = ((Examination)examination).AnalysisImg;
                    // For example, a paper named "Unit" with topic number 3 gives "Unit-03", and
                    // topic number 12 stays "12". If no package matches the PaperId, the name part
                    // is null and the title is "-03".
                    _instance.Title = ExamViewModel.GetInstance().ExamPackageList.FirstOrDefault(w => w.PaperId == examination.PaperId)?.PaperName + "-" + examination.TopicNumber.ToString().PadLeft(2, '0');
                    break;
                case 1:
                    _instance.Title = examination.GenerateTopicName("");
                    _instance.AnswerImg = "";
                    _instance.AnalysisImg = "";
                    break;
            }

            // Raises a change for the member name ExamCategory, taken from the lambda.
            NotifyOfPropertyChange(() => examination.ExamCategory);
        }

        public void Cancel()
        {
            // 关闭当前窗口
            ClosePreviewViewPage("PreviewPage");
        }

        public void OkClick()
        {
            // Publishing is handed off before the hide is queued, so the window stays visible
            // until this call returns.
            ExamViewModel.GetInstance().ExamPublish(examination);
            // 关闭当前窗口
            ClosePreviewViewPage("PreviewPage");
        }

        public void AlreadyPublishedClick()
        {
            // 关闭当前窗口
            ClosePreviewViewPage("PreviewPage");
        }

        /// <summary>
        /// 重新推送题目
        /// </summary>
        public void RePush()
        {
            // Questionnaire whiteboards are republished with the whole question; the others are
            // republished by TopicId only.
            if (examination.WhiteboardType == WhiteboardType.Questionnaire)
            {
                ExamViewModel.GetInstance().RePublishMultiExam(examination);
            }
            else
            {
                ExamViewModel.GetInstance().RePublish(examination.TopicId);
            }

            // 关闭当前窗口
            ClosePreviewViewPage("PreviewPage");
        }

        /// <summary>
        /// 关闭预览
        /// </summary>
        public void Close()
        {
            // 关闭当前窗口
            ClosePreviewViewPage("PreviewPage");
        }


        /// <summary>
        /// 生成口算课件
        /// </summary>
        public void GenerateOralTest()
        {
            // Courseware generation gets the full question; the preview is then hidden like the
            // other actions.
            ExamViewModel.GetInstance().GenerateCourseware(examination);
            ClosePreviewViewPage("PreviewPage");
        }

        /// <summary>
        /// 关闭当前窗口
        /// </summary>
        /// <param name="windowName"></param>
        public void ClosePreviewViewPage(string windowName)
        {
            // The window loop is passed as a delegate to DispatcherManager.BeginInvoke at Normal
            // priority instead of running inline.
            DispatcherManager.BeginInvoke(() =>
            {
                foreach (Window window in Application.Current.Windows)
                {
                    // Every window with a matching Name is hidden, not just the first. Hide keeps
                    // the window alive, so the shared view model and its window can be shown
                    // again.
                    if (window.Name == windowName)
                    {
                        window.Hide();
                    }
                }

            }, DispatcherPriority.Normal);
        }
    }
}
