/*
 * Drives the teacher's answer-sheet window. The teacher picks a question type and option set,
 * marks the correct answers and publishes the sheet, then watches live statistics, a rank list and
 * per-option student lists until stopping it. The constructor and GetInstance both fill a static
 * instance, so other view models and the view reach the same object. A successful publish sets the
 * status to Active and calls StartAnswersheetTimer. That starts a one-second counter plus a
 * background loop that polls results every three seconds while the status is neither Prepare nor
 * Finish. StopAnswersheet sets Finish, which ends that loop, and stops the counter.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    public class AnswersheetViewModel : Screen
    {
        #region 单例模式

        /// <summary>
        /// Self-reference set to this by the constructor, so bindings can reach the view model
        /// through the answersheetViewModel property.
        /// </summary>
        private AnswersheetViewModel _answersheetViewModel = null;

        public AnswersheetViewModel answersheetViewModel
        {
            get
            {
                return _answersheetViewModel;
            }
            set
            {
                if (object.Equals(this._answersheetViewModel, value)) return;
                _answersheetViewModel = value;

                this.OnPropertyChanged("answersheetViewModel");
            }
        }

        /// <summary>
        /// Every constructor call overwrites this with the new object, so the most recently
        /// constructed view model is the one GetInstance returns.
        /// </summary>
        public static AnswersheetViewModel instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// Creates an instance only when none exists yet; the constructor itself stores into
        /// instance, so both assignments refer to the same object.
        /// </summary>
        public static AnswersheetViewModel GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new AnswersheetViewModel();
                }
            }
            return instance;
        }
        #endregion

        private bool _CanStopAnswersheet = true;
        private bool _CanPublishAnswersheet = true;
        private bool _isRefreshingList = false;
        private List<string> _CorrectAnswer = new List<string>();
        private AnswerButtonList _AnswerButtonList = new AnswerButtonList();
        private Answersheet _AnswersheetInfo;
        private string _PublishErrMsg;
        private AnswersheetType _AnswersheetType = AnswersheetType.Singel;
        private SelectType _SelectType;
        /// <summary>
        /// Starts at Prepare; the polling loop in StartAnswersheetTimer runs only while the status
        /// is neither Prepare nor Finish.
        /// </summary>
        private AnswersheetStatus _AnswersheetStatus = AnswersheetStatus.Prepare;
        private AnswersheetStaticsItem _CurrentAnswer = new AnswersheetStaticsItem();
        private ObservableCollection<Member> selectUserList = new ObservableCollection<Member>();
        private bool isShowRank = false;

        /// <summary>
        /// When RoomInfo carries an already running sheet, the view model resumes it: it takes the
        /// sheet, marks it Active, derives the elapsed seconds from the server timestamp and starts
        /// counting.
        /// </summary>
        public AnswersheetViewModel()
        {
            instance = this;
            answersheetViewModel = this;

            if (RoomInfo.Answersheet != null)
            {
                // Must be set before StartAnswersheetTimer, otherwise the polling loop's condition
                // fails at once and no results are fetched.
                AnswersheetStatus = AnswersheetStatus.Active; //教师端答题卡状态设置为进行中
                AnswersheetInfo = RoomInfo.Answersheet; //现在robotCache里只有AnswersheetInfo里的信息,且其他地方不会用到了所以将内容放过来给AnswersheetInfo
                RoomInfo.Answersheet = null; //将robotcache里的答题卡信息清空,避免其他地方使用到错误的过时数据,以及下次进来this.IsProcessed还为True
                DateTime httpRetrieveTimestampTime = TimeConversion.ToDateTime(HttpRequest.RetrieveTimestamp());
                // Example: server time 10:05:30 and CreateTime 10:03:00 give 150; after the first
                // one-second tick the text reads 02:31. Assigning here also copies the value into
                // InteractionViewModel.
                PublishedTime = Convert.ToInt32((httpRetrieveTimestampTime - TimeConversion.ToDateTime(AnswersheetInfo.CreateTime)).TotalSeconds); //计算显示发布时间距离此刻的秒数
                StartAnswersheetTimer();
            }
        }

        /// <summary>
        /// Besides its own name, the setter raises change for AnswersheetStatics,
        /// AnswersheetStaticsItems and RankList, because those getters read through this object.
        /// </summary>
        public Answersheet AnswersheetInfo
        {
            get { return _AnswersheetInfo; }
            set
            {
                if (object.Equals(this._AnswersheetInfo, value)) return;
                if (this._AnswersheetInfo != value)
                {
                    this._AnswersheetInfo = value;
                    this.OnPropertyChanged("AnswersheetStatics");
                    this.OnPropertyChanged("AnswersheetStaticsItems");
                    this.OnPropertyChanged("RankList");
                }

                this.OnPropertyChanged("AnswersheetInfo");
            }
        }

        /// <summary>
        /// Set by the publish validation in PublishAnswersheet and cleared whenever SetAnswer
        /// changes the selection.
        /// </summary>
        public string PublishErrMsg
        {
            get
            {
                return _PublishErrMsg;
            }
            set
            {
                if (string.Equals(this._PublishErrMsg, value, StringComparison.Ordinal)) return;
                this._PublishErrMsg = value;

                this.OnPropertyChanged("PublishErrMsg");
            }
        }

        public AnswersheetType AnswersheetType
        {
            get { return _AnswersheetType; }
            set
            {
                if (this._AnswersheetType == value) return;
                this._AnswersheetType = value;
                this.OnPropertyChanged("AnswersheetType");
            }
        }

        public SelectType SelectType
        {
            get { return _SelectType; }
            set
            {
                if (this._SelectType == value) return;
                this._SelectType = value;
                this.OnPropertyChanged("SelectType");
            }
        }

        public bool CanStopAnswersheet
        {
            get { return _CanStopAnswersheet; }
            set
            {
                if (this._CanStopAnswersheet == value) return;
                this._CanStopAnswersheet = value;
                this.OnPropertyChanged("CanStopAnswersheet");
            }
        }

        public bool CanPublishAnswersheet
        {
            get { return _CanPublishAnswersheet; }
            set
            {
                if (this._CanPublishAnswersheet == value) return;
                this._CanPublishAnswersheet = value;
                this.OnPropertyChanged("CanPublishAnswersheet");
            }
        }

        /// <summary>
        /// True while AnswerSheetRankRefresh runs; a TimerHelper timeout resets it whether or not
        /// the rank request has finished.
        /// </summary>
        public bool IsRefreshingList
        {
            get { return _isRefreshingList; }
            set
            {
                if (this._isRefreshingList == value) return;
                this._isRefreshingList = value;
                this.OnPropertyChanged("IsRefreshingList");
            }
        }

        /// <summary>
        /// Holds the selected option tags. Clear, Add and Remove change the list in place and raise
        /// no CorrectAnswer change; only assigning a new list does.
        /// </summary>
        public List<string> CorrectAnswer
        {
            get { return _CorrectAnswer; }
            set
            {
                if (object.Equals(this._CorrectAnswer, value)) return;
                this._CorrectAnswer = value;
                this.OnPropertyChanged("CorrectAnswer");
            }
        }


        public AnswerButtonList AnswerButtonList
        {
            get { return _AnswerButtonList; }
            set
            {
                if (object.Equals(this._AnswerButtonList, value)) return;
                this._AnswerButtonList = value;
                this.OnPropertyChanged("AnswerButtonList");
            }
        }

        public AnswersheetStatus AnswersheetStatus
        {
            get { return _AnswersheetStatus; }
            set
            {
                if (this._AnswersheetStatus == value) return;
                this._AnswersheetStatus = value;
                this.OnPropertyChanged("AnswersheetStatus");
            }
        }

        /// <summary>
        /// Reads through AnswersheetInfo without checks, so AnswersheetInfo must be set before a
        /// binding reads this.
        /// </summary>
        public AnswersheetStatics AnswersheetStatics
        {
            get
            {
                return AnswersheetInfo.AnswersheetStatics;
            }
        }

        /// <summary>
        /// Builds a new collection copy on every read. The UI therefore only updates when
        /// AnswersheetStaticsItems change is raised, as the polling loop does after
        /// CalculateStatics.
        /// </summary>
        public ObservableCollection<AnswersheetStaticsItem> AnswersheetStaticsItems
        {
            get
            {
                return new ObservableCollection<AnswersheetStaticsItem>(AnswersheetInfo.AnswersheetStatics.AnswersheetStaticsItems);
            }
        }

        public AnswersheetStaticsItem CurrentAnswer
        {
            get
            {
                return _CurrentAnswer;
            }
            set
            {
                if (object.Equals(this._CurrentAnswer, value)) return;
                this._CurrentAnswer = value;
                this.OnPropertyChanged("CurrentAnswer");
            }
        }

        /// <summary>
        /// Backing property for SelectUserList; a new assignment raises change under both property
        /// names.
        /// </summary>
        private ObservableCollection<Member> _SelectUserList
        {
            get { return selectUserList; }
            set
            {
                if (object.Equals(this._SelectUserList, value)) return;
                this.selectUserList = value;

                this.OnPropertyChanged("SelectUserList");
                this.OnPropertyChanged("_SelectUserList");
            }
        }

        /// <summary>
        /// Compares against the current list by object.Equals and stores through _SelectUserList,
        /// which raises the notifications.
        /// </summary>
        public ObservableCollection<Member> SelectUserList
        {
            get
            {
                return _SelectUserList;
            }
            set
            {
                if (object.Equals(this.SelectUserList, value)) return;
                _SelectUserList = value;
                this.NotifyOfPropertyChange(() => this.SelectUserList);

                this.OnPropertyChanged("SelectUserList");
            }
        }

        /// <summary>
        /// A fresh copy of AnswersheetInfo.RankInfo.RankList on each read; the rank requests raise
        /// RankList change in their success callbacks so the copy is rebuilt.
        /// </summary>
        public ObservableCollection<RankStatic> RankList
        {
            get
            {
                return new ObservableCollection<RankStatic>(AnswersheetInfo.RankInfo.RankList);
            }
        }

        public bool IsShowRank
        {
            get { return isShowRank; }
            set
            {
                if (this.isShowRank == value) return;
                this.isShowRank = value;
                this.OnPropertyChanged("IsShowRank");
            }
        }

        #region 操作方法

        /// <summary>
        /// Parses the string with ToInt32 and casts it to the enum. Singel and Multi get ABC
        /// options, and Judge gets YESNO. A value outside the switch leaves SelectType unchanged.
        /// The selected buttons and correct answers are then reset for the new option set.
        /// </summary>
        public void SetAnswersheetType(string type)
        {
            AnswersheetType = (AnswersheetType)type.ToInt32();
            switch (AnswersheetType)
            {
                case AnswersheetType.Singel:
                    SelectType = SelectType.ABC;
                    break;
                case AnswersheetType.Multi:
                    SelectType = SelectType.ABC;
                    break;
                case AnswersheetType.Judge:
                    SelectType = SelectType.YESNO;
                    break;
            }

            AnswerButtonList.ClearSelection();
            AnswerButtonList.UpdateButtonVisiblity(SelectType);
            CorrectAnswer.Clear();
        }

        /// <summary>
        /// Same reset as SetAnswersheetType, but only the option set changes and the question type
        /// stays.
        /// </summary>
        public void SetSelectType(string type)
        {
            SelectType = (SelectType)type.ToInt32();

            AnswerButtonList.ClearSelection();
            AnswerButtonList.UpdateButtonVisiblity(SelectType);
            CorrectAnswer.Clear();
        }

        /// <summary>
        /// The sender must be a Button whose Tag is the option key.
        /// </summary>
        public void SetAnswer(object sender, EventArgs e)
        {
            string selection = (sender as Button).Tag.ToString();
            switch (AnswersheetType)
            {
                // Single and judge questions keep one answer, so the previous one is dropped
                // first.
                case AnswersheetType.Singel:
                case AnswersheetType.Judge:
                    CorrectAnswer.Clear();
                    AnswerButtonList.ClearSelection();
                    AnswerButtonList.Select(selection, true);
                    // The button is selected by the full tag, but the stored answer has every "J"
                    // removed; for example a tag "J1" is stored as "1".
                    selection = selection.Replace("J", "");
                    CorrectAnswer.Add(selection);
                    break;

                // Multi-choice toggles: a tag already present is removed and deselected, otherwise
                // it is added and selected.
                case AnswersheetType.Multi:
                    if (CorrectAnswer.Contains(selection))
                    {
                        CorrectAnswer.Remove(selection);
                        AnswerButtonList.Select(selection, false);
                    }
                    else
                    {
                        CorrectAnswer.Add(selection);
                        AnswerButtonList.Select(selection, true);
                    }
                    break;
            }
            // Clears any earlier validation message once the teacher changes the answer.
            PublishErrMsg = "";
        }

        private int _publishedTime;
        private string _publishedTimeText;

        /// <summary>
        /// Backing property for PublishedTime; raises change under both names.
        /// </summary>
        private int _PublishedTime {
            get { return _publishedTime; }
            set
            {
                if (this._publishedTime == value) return;
                this._publishedTime = value;
                this.OnPropertyChanged("PublishedTime");
                this.OnPropertyChanged("_PublishedTime");
            }
        }

        /// <summary>
        /// The setter copies the value into InteractionViewModel.AnswersheetPublishedTime, so
        /// counting can go on when the answer-sheet window is closed. The timer's Elapsed handler
        /// calls it once per second.
        /// </summary>
        public int PublishedTime
        {
            get
            {
                return _PublishedTime;
            }
            set
            {
                if (PublishedTime == value) return;
                _PublishedTime = value;
                InteractionViewModel.GetInstance().AnswersheetPublishedTime = _PublishedTime; //修改以后将修改的内容赋值给协作区的vm,让其一样修改值,以方便关闭答题卡窗口可以继续计时
                this.NotifyOfPropertyChange(() => this.PublishedTime);

                this.OnPropertyChanged("PublishedTime");
            }
        }

        public string PublishedTimeText
        {
            get { return _publishedTimeText; }
            set
            {
                if (this._publishedTimeText == value) return;
                this._publishedTimeText = value;

                this.OnPropertyChanged("PublishedTimeText");
            }
        }

        /// <summary>
        /// Replaced by each StartAnswersheetTimer call; StopAnswersheet stops whichever instance is
        /// current.
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Starts the display counter and the background polling loop; the caller must set the
        /// status to Active first.
        /// </summary>
        public void StartAnswersheetTimer()
        {
            PublishedTimeText = "00:00";
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            // Each tick adds one second and then formats it as minutes:seconds. TimeSpan.Minutes
            // wraps at 60, so 3725 seconds shows as 02:05.
            timer.Elapsed += (s, e) => {
                TimeSpan _time = TimeSpan.FromSeconds(PublishedTime += 1);
                PublishedTimeText = string.Format("{0}:{1}", _time.Minutes.ToString().PadLeft(2, '0'), _time.Seconds.ToString().PadLeft(2, '0'));
            };
            timer.Start();
            // Polls on a pool thread so the HTTP calls and the three-second sleep do not hold up
            // the UI.
            System.Threading.Tasks.Task.Run(() => {
                while (AnswersheetStatus != AnswersheetStatus.Finish && AnswersheetStatus != AnswersheetStatus.Prepare)
                {
                    try
                    {
                        AnswersheetStatics answersheetStatics = HttpRequest.getQuestionnaireResult(
                            AnswersheetInfo.QuestionId,
                            () => { DispatcherManager.BeginInvoke(() => { LogHelper.Error("获取答题卡信息失败"); }); }
                        );
                        // Copies the fields into the existing AnswersheetStatics object instead of
                        // replacing it, so bindings on that object stay attached. The empty
                        // property name signals that all of its properties changed.
                        DispatcherManager.BeginInvoke(() => {
                            AnswersheetInfo.AnswersheetStatics.answer = answersheetStatics.answer;
                            AnswersheetInfo.AnswersheetStatics.options = answersheetStatics.options;
                            AnswersheetInfo.AnswersheetStatics.submitRate = answersheetStatics.submitRate;
                            AnswersheetInfo.AnswersheetStatics.submits = answersheetStatics.submits;
                            AnswersheetInfo.AnswersheetStatics.totals = answersheetStatics.totals;
                            AnswersheetInfo.AnswersheetStatics.type = answersheetStatics.type;
                            AnswersheetInfo.AnswersheetStatics.unSubmits = answersheetStatics.unSubmits;
                            AnswersheetInfo.AnswersheetStatics.options = answersheetStatics.options;
                            AnswersheetInfo.AnswersheetStatics.NotifyOfPropertyChange(string.Empty);
                            // The per-option items are recalculated and re-announced only when the
                            // server returned options.
                            if (AnswersheetInfo.AnswersheetStatics.options != null)
                            {
                                AnswersheetInfo.CalculateStatics();
                                this.NotifyOfPropertyChange(() => AnswersheetStaticsItems);
                                this.NotifyOfPropertyChange(() => AnswersheetStatics);
                            }
                        });

                        // Ranks are fetched only while fewer than 10 entries are held; ShowRank
                        // uses the same limit.
                        if (AnswersheetInfo.RankInfo.RankList.Count < 10)
                        {
                            HttpRequest.getQuestionnaireRank(
                            AnswersheetInfo.QuestionId,
                            AnswersheetInfo,
                            () =>
                            {
                                this.NotifyOfPropertyChange(() => RankList);
                            },
                            () =>
                            {
                                LogHelper.Error("获取答题卡排行榜失败");
                            }
                            );
                        }
                        Thread.Sleep(3000);
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception and lets the loop go on, so one failed poll does not
                        // end the polling.
                        LogHelper.Error("轮询答题卡答题数据异常StartAnswersheetTimer->Exception:" + ex.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Sorting orders the answer string whatever order the buttons were clicked in; tags C then
        /// A are published as "AC".
        /// </summary>
        public void PublishAnswersheet()
        {
            CorrectAnswer.Sort();
            AnswersheetInfo = new Answersheet
            {
                Answers = string.Join("", CorrectAnswer),
                Options = AnswersheetOptions.GetOptions(SelectType),
                QuestionDesc = "",
                Type = Convert.ToInt32(AnswersheetType)
            };

            // Validation runs on the built sheet, so the error message shows and nothing is sent
            // when no answer is chosen.
            if (string.IsNullOrEmpty(AnswersheetInfo.Answers))
            {
                PublishErrMsg = "请先选择正确答案再发布哟";
                return;
            }
            // Answers.Length counts characters, so a multi-choice sheet with only one
            // single-letter answer is rejected.
            if (AnswersheetType == AnswersheetType.Multi && AnswersheetInfo.Answers.Length == 1)
            {
                PublishErrMsg = "请至少选择两个正确答案哟";
                return;
            }
            PublishErrMsg = "";
            // Disables publishing until one of the pushQuestionnaire callbacks re-enables it.
            CanPublishAnswersheet = false;
            HttpRequest.pushQuestionnaire(AnswersheetInfo, (long questionId) => {
                TimerHelper.SetTimeOut(1, () => {
                    CanPublishAnswersheet = true; //很蛋疼但是没办法,后端发布以后要等一段时间才能结束,等待时间不固定,10秒以内
                    DispatcherManager.Invoke(() => {
                        CanPublishAnswersheet = true; //很蛋疼但是没办法,后端发布以后要等一段时间才能结束,等待时间不固定,10秒以内
                        // On success the server's questionId is stored, the status becomes Active
                        // and the start message is sent. StartAnswersheetTimer is called last
                        // because its polling loop needs both the Active status and the
                        // QuestionId.
                        DispatcherManager.BeginInvoke(() => {
                            AnswersheetInfo.QuestionId = questionId;
                            AnswersheetStatus = AnswersheetStatus.Active; //发布成功设置成进行中
                            InteractionViewModel.GetInstance().IsAnswering = true; //发布成功立即设置协作区的IsAnswering变量为true,然后answersheetview的closewindow方法里会检查协作区此变量,然后设置this.IsAnswering为true,以方便用户关闭答题卡窗口却能正确显示答题按钮
                            IMManager.SendAnsersheetSurveyStartMsg(AnswersheetInfo.QuestionId);
                            StartAnswersheetTimer();
                        });
                    });
                });                
            },
            (Dictionary<string, string> errMsg) => {
                // A failure re-enables publishing. When errorCode is 7509, serialNumber and
                // errorInfo go to MainViewModel.StopTopicAnswer instead of a plain alert.
                CanPublishAnswersheet = true;
                if (errMsg["errorCode"].Equals("7509"))
                {
                    MainViewModel.GetInstance().StopTopicAnswer(errMsg["serialNumber"], errMsg["errorInfo"]);
                    return;
                }
                MainViewModel.GetInstance().ShowAlert(errMsg["errorInfo"]);
            }
            );

            // The question type is mapped to a numeric code for UserActionManager. This runs after
            // pushQuestionnaire is called, whichever callback fires.
            int questionType = 0;
            if (AnswersheetType == AnswersheetType.Singel)
                questionType = 0;
            if (AnswersheetType == AnswersheetType.Multi)
                questionType = 1;
            if (AnswersheetType == AnswersheetType.Judge)
                questionType = 2;

            // Maps ABC, ABCD, RA and TF to 0 through 3; any other SelectType, such as YESNO, stays
            // 0.
            int optionsType = 0;
            if (SelectType == SelectType.ABC)
                optionsType = 0;
            if (SelectType == SelectType.ABCD)
                optionsType = 1;
            if (SelectType == SelectType.RA)
                optionsType = 2;
            if (SelectType == SelectType.TF)
                optionsType = 3;

            UserActionManager.StartAnswerSheet(
                RoomInfo.UserId,
                Argument.Args["courseId"],
                Argument.Args["lessonId"],
                questionType,
                optionsType
            );
        }
        /// <summary>
        /// Runs on a pool thread and disables stopping until a callback re-enables it.
        /// </summary>
        public void StopAnswersheet()
        {
            System.Threading.Tasks.Task.Run(() => {
                CanStopAnswersheet = false;
                HttpRequest.stopQuestionnaire(
                    AnswersheetInfo.QuestionId,
                    () =>
                    {
                        // After the TimerHelper timeout the status becomes Finish, which ends the
                        // polling loop. The interaction area is told answering has ended and the
                        // end message is sent. Resetting PublishedTime to 0 also zeroes
                        // InteractionViewModel's copy.
                        TimerHelper.SetTimeOut(1, () => {
                            CanStopAnswersheet = true; //很蛋疼但是没办法,后端结束以后要等一段时间才能发布新的答题卡,等待时间不固定,10秒以内
                            AnswersheetStatus = AnswersheetStatus.Finish;
                            InteractionViewModel.GetInstance().IsAnswering = false; //结束答题卡以后设置协作区的变量以让答题卡在关闭以后能正常显示发布按钮
                            IMManager.SendAnsersheetSurveyEndMsg(AnswersheetInfo.QuestionId);
                            timer.Stop();
                            PublishedTime = 0;
                        });
                    },
                    () =>
                    {
                        CanStopAnswersheet = true;
                        MainViewModel.GetInstance().ShowAlert("结束答题卡失败，请重试");
                    }
                );
            });
        }

        /// <summary>
        /// Resets the editing state to a single-choice sheet with ABCD options and an empty answer
        /// list; AnswersheetStatus and the timer are left as they are.
        /// </summary>
        public void ClearAnswersheet()
        {
            AnswersheetInfo = new Answersheet();
            CorrectAnswer = new List<string>();
            AnswerButtonList.ClearSelection();

            AnswersheetType = AnswersheetType.Singel;
            SelectType = SelectType.ABCD;
            AnswerButtonList.UpdateButtonVisiblity(SelectType);
            IsShowRank = false;
        }

        /// <summary>
        /// Shows the cached students for the option at once. It asks the server only while fewer
        /// than 40 are cached, and switches the view's user-list display either way.
        /// </summary>
        public void ViewSelectUserList(AnswersheetStaticsItem selectionItemInfo)
        {
            CurrentAnswer = selectionItemInfo;
            SelectUserList = new ObservableCollection<Member>(CurrentAnswer.SelectUserList);
            if (SelectUserList.Count < 40)
            {
                HttpRequest.getQuestionnaireStudentList(
                    AnswersheetInfo.QuestionId,
                    selectionItemInfo,
                    false,
                    () =>
                    {
                        // An empty result is shown as one placeholder Member, so the list never
                        // appears blank.
                        if (CurrentAnswer.SelectUserList.Count > 0)
                        {
                            SelectUserList = new ObservableCollection<Member>(CurrentAnswer.SelectUserList);
                            this.NotifyOfPropertyChange(() => SelectUserList);
                        }
                        else
                        {
                            SelectUserList = new ObservableCollection<Member>();
                            SelectUserList.Add(new Member { Name = "还没有学生选择此选项哦~" });
                            this.NotifyOfPropertyChange(() => SelectUserList);
                        }
                    },
                    () =>
                    {
                        LogHelper.Error("获取选项学生列表失败");
                    }
                );
            }
            AnswersheetView.GetInstance().SwitchUserListDisplay();
        }

        /// <summary>
        /// Toggles the rank panel and fetches ranks only when it is being shown with fewer than 10
        /// entries.
        /// </summary>
        public void ShowRank()
        {
            IsShowRank = !IsShowRank;
            if (IsShowRank && RankList.Count < 10)
            {
                HttpRequest.getQuestionnaireRank(
                    AnswersheetInfo.QuestionId,
                    AnswersheetInfo,
                    () => { this.NotifyOfPropertyChange(() => RankList); },
                    () => { LogHelper.Error("获取排行榜失败"); }
                );
            }
        }

        /// <summary>
        /// Fetches ranks without the size check used by ShowRank and the polling loop.
        /// </summary>
        public void GetRankList()
        {
            HttpRequest.getQuestionnaireRank(
                    AnswersheetInfo.QuestionId,
                    AnswersheetInfo,
                    () => { this.NotifyOfPropertyChange(() => RankList); },
                    () => { LogHelper.Error("获取排行榜失败"); }
            );
        }

        /// <summary>
        /// Sets the refresh flag for the UI, asks for ranks, and clears the flag after the
        /// TimerHelper timeout.
        /// </summary>
        public void AnswerSheetRankRefresh()
        {
            IsRefreshingList = true;
            HttpRequest.getQuestionnaireRank(
                    AnswersheetInfo.QuestionId,
                    AnswersheetInfo,
                    () => { this.NotifyOfPropertyChange(() => RankList); },
                    () => { LogHelper.Error("获取排行榜失败"); }
            );
            TimerHelper.SetTimeOut(1, () => {
                IsRefreshingList = false;
            });
        }

        /// <summary>
        /// Re-fetches the students of CurrentAnswer; unlike ViewSelectUserList, it adds no
        /// placeholder when the result is empty.
        /// </summary>
        public void GetUserList()
        {
            HttpRequest.getQuestionnaireStudentList(
                    AnswersheetInfo.QuestionId,
                    CurrentAnswer,
                    false,
                    () =>
                    {
                        SelectUserList = new ObservableCollection<Member>(CurrentAnswer.SelectUserList);
                        this.NotifyOfPropertyChange(() => SelectUserList);
                    },
                    () =>
                    {
                        LogHelper.Error("获取选项学生列表失败");
                    }
            );
        }

        /// <summary>
        /// Records in InteractionViewModel whether a sheet is still running before closing, so the
        /// interaction area shows the right button. Only Active counts as answering.
        /// </summary>
        public void CloseWindow()
        {
            switch (AnswersheetStatus)
            {
                case AnswersheetStatus.Prepare:
                case AnswersheetStatus.Finish:
                    InteractionViewModel.GetInstance().IsAnswering = false;
                    break;

                case AnswersheetStatus.Active:
                    InteractionViewModel.GetInstance().IsAnswering = true;
                    break;

                default:
                    LogHelper.Error("答题卡状态异常" + AnswersheetStatus.ToString());
                    break;
            }
            AnswersheetView.GetInstance().CloseWindow();
        }
        #endregion

    }
}
