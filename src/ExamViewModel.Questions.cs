/*
 * Handles the exam side of a live lesson. It applies real-time join and submit events to the exam
 * being published, re-opens a published question in a whiteboard tab, and asks the server to
 * generate courseware for a question. It also switches the whiteboard to an exam page, reloads the
 * paged exam list and backs the multi-select bindings. Const.ExaminationPublishedList holds the
 * published questions and is read and extended here. The IsGenerateCourseware flag limits
 * generation to one request at a time, and ExamListSelected maps each PaperId to its selected
 * TopicIds.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel : Screen
    {
        #region 实时统计

        /// <summary>
        /// "Join" adds one member and "Submit" adds one submission. A submit also adds one correct
        /// answer when the exam is Common and the first answer's status is 1. Any other type
        /// changes no counter but still recomputes the statistics and refreshes the dialog. Nothing
        /// happens when the IsUseIMStatics setting is false.
        /// </summary>
        public void OnReciveExamStatics(string type, dynamic msgData = null)
        {
            if (ConfigHelper.GetAppConfig("IsUseIMStatics").ToBool() == false)
            {
                return;
            }
            // The mutex key is built from the constant Guid.Empty string, so every call passes the
            // same key input.
            MutexLock.MutexExec(MutexLock.GetFilePathMutexKey(Guid.Empty.ToString()), () =>
            {
                // Only the first entry in Publishing status is used; with none publishing, the
                // message is dropped.
                var examination = Const.ExaminationPublishedList.Find(w => w.BaseInfo.ToClassQuestion().PublishStatus == ExamPublishStatus.Publishing)?.BaseInfo.ToClassQuestion();
                if (examination == null) return;
                // Counters change on the dispatcher at Send priority, so the bound statistics and
                // the dialog update on the UI thread.
                DispatcherManager.BeginInvoke(() =>
                {
                    switch (type)
                    {
                        case "Join":
                            examination.Static.MemberJoin++;
                            break;
                        case "Submit":
                            examination.Static.SubmitedCount++;
                            // msgData is dynamic, so the path actionData.answers[0].status is
                            // resolved at runtime and a submit payload needs at least one answer.
                            // Example: status 1 on a Common exam raises CorrectCount by 1; an Oral
                            // exam never does.
                            if (msgData["actionData"]["answers"][0]["status"] == 1 && examination.ExamCategory == (int)ExamCategory.Common)
                            {
                                examination.Static.CorrectCount++;
                            }
                            break;
                    }
                    // SetStatics runs after the counter change, so the figures it derives include
                    // this event.
                    examination.Static.SetStatics();
                    ExamInfoDialogViewModel.GetInstance().UpdateWindow();
                }, System.Windows.Threading.DispatcherPriority.Send);
            });

        }

        #endregion

        #region 课件题目重讲

        /// <summary>
        /// Logs the action and refuses when the topic is already open in an Examination or Oral
        /// tab. Otherwise it selects the published question, fills in a missing topic number, and
        /// adds a tab with the package whose PaperId matches.
        /// </summary>
        public void RePublish(string topicId)
        {
            UserActionManager.ExamRepublish(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
            if (WhiteBoardListViewModel.GetInstance().tabList.Find(new List<WhiteboardType>() { WhiteboardType.Examination, WhiteboardType.Oral }).Where(w => w.BaseInfo != null && w.BaseInfo.ToClassQuestion().TopicId == topicId).Count() > 0)
            {
                MainViewModel.GetInstance().ShowAlert("当前题目正在讲解中");
                return;
            }
            var examination = Const.ExaminationPublishedList.Where(w => w.BaseInfo.ToClassQuestion().TopicId == topicId).FirstOrDefault().BaseInfo.ToClassQuestion();
            SelectExam(examination);
            // A TopicNumber of 0 counts as unset. It is copied from ExaminationList or OralList by
            // category; any other category keeps 0.
            if (examination.TopicNumber == 0)
            {
                switch (examination.ExamCategory)
                {
                    case (int)ExamCategory.Common:
                        examination.TopicNumber = ExaminationList.Where(w => w.TopicId == examination.TopicId).FirstOrDefault().TopicNumber;
                        break;
                    case (int)ExamCategory.Oral:
                        examination.TopicNumber = OralList.Where(w => w.TopicId == examination.TopicId).FirstOrDefault().TopicNumber;
                        break;
                }
            }
            // When no package has this PaperId, the package is null and is passed on as such.
            var package = PackageList.Where(w => w.PaperId == examination.PaperId).FirstOrDefault();
            WhiteBoardListViewModel.GetInstance().AddExamItem(examination, package);
        }

        #endregion

        #region 课堂练习生成和展示

        /// <summary>
        /// The flag is set before the request and cleared in both the success and the failure
        /// callback. A call made while a request is pending only shows a toast.
        /// </summary>
        public void GenerateCourseware(ClassQuestion classQuestion)
        {
            if (IsGenerateCourseware)
            {
                MainViewModel.GetInstance().ShowToast("已有题目正在生成");
                return;
            }
            IsGenerateCourseware = true;
            // Oral questions use generateCourseware, whose success callback takes no value. Other
            // questions use generateTopicCourseware, which hands back an H5 URL that is stored on
            // the question before its tab is added.
            if (classQuestion.InfoType == WhiteboardType.Oral)
            {
                var examination = classQuestion as OralQuestion;
                var package = PackageList.Where(w => w.PaperId == examination.PaperId).FirstOrDefault();
                HttpRequest.generateCourseware(examination.PaperId, examination.TopicId,
                () =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        WhiteBoardListViewModel.GetInstance().AddExamItem(examination, package);
                        classQuestion.PublishStatus = ExamPublishStatus.Published;
                        // The tab is added first so that FindExamPage can locate the new page and
                        // record it as published.
                        Const.ExaminationPublishedList.Add(WhiteBoardListViewModel.GetInstance().tabList.FindExamPage(examination));
                        IsGenerateCourseware = false;
                    }, System.Windows.Threading.DispatcherPriority.Send);
                },
                (errMsg) =>
                {
                    // The failure callbacks change state without going through the dispatcher.
                    MainViewModel.GetInstance().ShowAlert("生成课件失败，请重试");
                    IsGenerateCourseware = false;
                });
            }
            else
            {
                var package = PackageList.Where(w => w.PaperId == classQuestion.PaperId).FirstOrDefault();
                HttpRequest.generateTopicCourseware(classQuestion.PaperId, classQuestion.TopicId, (h5url) =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        classQuestion.H5imgstr = h5url;
                        WhiteBoardListViewModel.GetInstance().AddExamItem(classQuestion, package);
                        classQuestion.PublishStatus = ExamPublishStatus.Published;
                        Const.ExaminationPublishedList.Add(WhiteBoardListViewModel.GetInstance().tabList.FindExamPage(classQuestion));
                        IsGenerateCourseware = false;
                    }, System.Windows.Threading.DispatcherPriority.Send);
                },
                (errMsg) =>
                {
                    MainViewModel.GetInstance().ShowAlert("生成课件失败，请重试");
                    IsGenerateCourseware = false;
                });
            }
        }

        #endregion

        #region 题目展示切换

        /// <summary>
        /// Hides the courseware page info, animation controls, upload indicator and video and exam
        /// covers, and closes the statistics window. It then logs the switch, moves the whiteboard
        /// to the tab's page and loads that question's statistics into the dialog before the cover
        /// is reapplied.
        /// </summary>
        public void ActiveExamTab(TabPage activePage)
        {
            ExamInfoDialogView.GetInstance().CloseWindow();
            WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = false;
            WhiteBoardViewModel.GetInstance().AnimationControlDisplay = false;
            WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            CoverViewModel.GetInstance().VideoCoverDisplay = false;
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
            Utils.Logger.LogHelper.Info("白板操作：切换到试题 名称：" + activePage.PageName);
            WhiteboardManager.SwitchPage(activePage.Whiteboard.PageId, 1);
            ExamInfoDialogViewModel.GetInstance().UpdateExamStatics(activePage.BaseInfo.ToClassQuestion());
            WhiteBoardListViewModel.GetInstance().SetCover();
        }

        #endregion

        #region 题目列表刷新
        /// <summary>
        /// The pre-increment requests the next page, so repeated calls walk through pages 2, 3 and
        /// so on.
        /// </summary>
        public void RefreshExamList()
        {
            GetExamList(++pages);
        }

        /// <summary>
        /// Full reload: the page returns to 1 and topPaperListCount to 0. IsRefreshExamPackage
        /// stays true until the one-unit timeout resets it.
        /// </summary>
        public void UpdateExamPackageList()
        {
            IsRefreshExamPackage = true;
            TimerHelper.SetTimeOut(1, () => { IsRefreshExamPackage = false; });
            pages = 1;
            topPaperListCount = 0;
            GetExamList(pages);
        }
        #endregion

        #region Bindings
        /// <summary>
        /// Equal values are ignored. A change raises both OnPropertyChanged and Stylet's
        /// NotifyOfPropertyChange.
        /// </summary>
        public bool IsShowRefreshBtn
        {
            get { return _IsShowRefreshBtn; }
            set
            {
                if (_IsShowRefreshBtn == value) return;
                _IsShowRefreshBtn = value;
                OnPropertyChanged(nameof(IsShowRefreshBtn));
                NotifyOfPropertyChange(() => IsShowRefreshBtn);
            }
        }

        public bool IsRefreshExamPackage
        {
            get { return _IsRefreshExamPackage; }
            set
            {
                if (_IsRefreshExamPackage == value) return;
                _IsRefreshExamPackage = value;
                OnPropertyChanged(nameof(IsRefreshExamPackage));
                NotifyOfPropertyChange(() => IsRefreshExamPackage);
            }
        }

        /// <summary>
        /// Computed with no backing field, so MultiExamChecked raises its change notice by hand
        /// after each toggle.
        /// </summary>
        public bool CanPushMultiExam
        {
            get { return ExaminationList.Any(w => w.IsMultiSelected); }
        }

        private bool isManulEnd;
        public bool IsManulEnd
        {
            get { return isManulEnd; }
            set
            {
                if (isManulEnd == value) return;
                isManulEnd = value;
                OnPropertyChanged(nameof(IsManulEnd));
            }
        }

        private long publishTotalTime;
        public long PublishTotalTime
        {
            get { return publishTotalTime; }
            set
            {
                if (publishTotalTime == value) return;
                publishTotalTime = value;
                OnPropertyChanged(nameof(PublishTotalTime));
            }
        }

        private bool isMultiSelectedAll;
        /// <summary>
        /// Setting this private property also raises IsMultiSelectedAll, so the public binding
        /// refreshes whichever property was assigned.
        /// </summary>
        private bool _IsMultiSelectedAll
        {
            get { return isMultiSelectedAll; }
            set
            {
                if (isMultiSelectedAll == value) return;
                isMultiSelectedAll = value;
                OnPropertyChanged(nameof(IsMultiSelectedAll));
                OnPropertyChanged(nameof(_IsMultiSelectedAll));
            }
        }

        public bool IsMultiSelectedAll
        {
            get { return _IsMultiSelectedAll; }
            set
            {
                if (IsMultiSelectedAll == value) return;
                _IsMultiSelectedAll = value;
                NotifyOfPropertyChange(() => IsMultiSelectedAll);
                OnPropertyChanged(nameof(IsMultiSelectedAll));
            }
        }

        /// <summary>
        /// Checkbox handler whose sender must carry an Examination as DataContext. It keeps
        /// ExamListSelected in step with the question's IsMultiSelected state.
        /// </summary>
        public void MultiExamChecked(object sender, RoutedEventArgs e)
        {
            var exam = (sender as CheckBox).DataContext as Examination;
            if (exam.IsMultiSelected)
            {
                if (ExamListSelected.ContainsKey(exam.PaperId))
                {
                    // The TopicId is appended without checking whether the list already holds it.
                    ExamListSelected[exam.PaperId].Add(exam.TopicId);
                }
                else
                {
                    ExamListSelected.Add(exam.PaperId, new List<string>() { exam.TopicId });
                }
                // With a limit of 50, selecting a 51st question sets the sender back to unchecked.
                if (ExaminationList.Where(w => w.IsMultiSelected).Count() > 50)
                {
                    (sender as CheckBox).IsChecked = false;
                }
                // Select-all turns on when the selected count equals the number of unpublished,
                // non-subject questions. For example, 10 such questions with 10 selected gives
                // true.
                if (ExaminationList.Where(w => w.PublishStatus == ExamPublishStatus.None && !w.IsSubject).Count() == ExaminationList.Where(w => w.IsMultiSelected).Count())
                {
                    IsMultiSelectedAll = true;
                }
            }
            else
            {
                // Any uncheck clears select-all before the TopicId is removed from its paper's
                // list.
                IsMultiSelectedAll = false;
                if (ExamListSelected.ContainsKey(exam.PaperId))
                {
                    ExamListSelected[exam.PaperId].Remove(exam.TopicId);
                }
            }
            // Raised on both branches, so push-button availability follows every toggle.
            NotifyOfPropertyChange(() => CanPushMultiExam);
        } 
        #endregion
    }
}
