/*
 * Drives the exam controls for whiteboard tabs: a one-second countdown of the remaining answer
 * time, its formatted text and color, flags the view binds to, and one reused embedded browser
 * window for the answer, statistics and ranking pages. StartExamTimer seeds the remaining and
 * total seconds and enables the timer. Each tick subtracts one second, and at zero it calls
 * StopExam(false). StopExam acts on PublishingTab. A single-screen exam only enables CanOverExam.
 * A multi-screen exam asks the server to stop answering, and on success marks the items ended on
 * the dispatcher, sends an IM command and resets the countdown through StopExamTimer. The Show
 * methods ignore rapid repeats and build page URLs, which SetAdress completes with connection
 * parameters.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Shared through GetInstance. The constructor attaches the tick handler but leaves the timer
    /// disabled until StartExamTimer.
    /// </summary>
    public class CommonExamControlViewModel : Stylet.Screen
    {
        #region 变量

        private static CommonExamControlViewModel _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// 是否发布完成
        /// </summary>
        private bool _IsExamOver = false;
        private bool _CanOverExam = false;
        /// <summary>
        /// The tab whose exam StopExam ends. While it is null, StopExam does nothing.
        /// </summary>
        private TabPage _PublishingTab;
        /// <summary>
        /// Both counters are in seconds, since each one-second tick subtracts 1 and RemainTimeStr
        /// converts with TimeSpan.FromSeconds.
        /// </summary>
        private long _publishTotalTime;
        private long _publishRemainTime;

        #endregion

        #region 方法

        public static CommonExamControlViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new CommonExamControlViewModel();
                }
            }
            return _instance;
        }
        /// <summary>
        /// InitExamTimer replaces this object in the constructor, and the tick handler is attached
        /// only to the replacement.
        /// </summary>
        public System.Timers.Timer ExamTimer = new System.Timers.Timer();
        public CommonExamControlViewModel()
        {
            InitExamTimer();
        }

        public bool IsExamOver
        {
            get { return _IsExamOver; }
            set
            {
                if (_IsExamOver == value) return;
                _IsExamOver = value;
                // RemainTimeStr is notified too, because it returns empty once the exam is over.
                OnPropertyChanged(nameof(RemainTimeStr));
                OnPropertyChanged(nameof(IsExamOver));
            }
        }

        public bool CanOverExam
        {
            get { return _CanOverExam; }
            set
            {
                if (_CanOverExam == value) return;
                _CanOverExam = value;
                OnPropertyChanged(nameof(CanOverExam));
            }
        }

        public TabPage PublishingTab
        {
            get { return _PublishingTab; }
            set
            {
                if (Equals(_PublishingTab, value)) return;
                _PublishingTab = value;
                OnPropertyChanged(nameof(PublishingTab));
            }
        }

        #region 倒计时相关

        /// <summary>
        /// 测试作答总时长
        /// </summary>
        private long _PublishTotalTime
        {
            get { return _publishTotalTime; }
            set
            {
                if (_publishTotalTime == value) return;
                _publishTotalTime = value;
                OnPropertyChanged(nameof(PublishTotalTime));
                OnPropertyChanged(nameof(ExTimeColor));
                OnPropertyChanged(nameof(_PublishTotalTime));
            }
        }
        /// <summary>
        /// 测试作答总时长
        /// </summary>
        public long PublishTotalTime
        {
            get { return _PublishTotalTime; }
            set
            {
                if (PublishTotalTime == value) return;
                _PublishTotalTime = value;
                NotifyOfPropertyChange(() => PublishTotalTime);
                OnPropertyChanged(nameof(ExTimeColor));
                OnPropertyChanged(nameof(PublishTotalTime));
            }
        }

        /// <summary>
        /// 测试剩余时间
        /// </summary>
        public string RemainTimeStr
        {
            get
            {
                // Hours show only when non-zero, and days are dropped. For example, 3725 s gives
                // "01:02:05", 125 s gives "02:05", and 90000 s (1 day 1 hour) gives "01:00:00". A
                // zero span, or an exam marked over, yields "".
                TimeSpan span = TimeSpan.FromSeconds(PublishRemainTime);
                var hourStr = string.Empty;
                if (span.Hours != 0)
                {
                    hourStr = span.Hours.ToString().PadLeft(2, '0') + ":";
                }
                var formatTime = string.Empty;
                if (!IsExamOver)
                {
                    formatTime = hourStr + span.Minutes.ToString().PadLeft(2, '0') + ":" + span.Seconds.ToString().PadLeft(2, '0');
                }
                ///当发布时间为0时，不显示时间
                if (span.Hours == 0 && span.Minutes == 0 && span.Seconds == 0)
                {
                    formatTime = "";
                }
                return formatTime;
            }
        }

        /// <summary>
        /// 测试剩余时间
        /// </summary>
        private long _PublishRemainTime
        {
            get { return _publishRemainTime; }
            set
            {
                if (_publishRemainTime == value) return;
                _publishRemainTime = value;
                OnPropertyChanged(nameof(PublishRemainTime));
                OnPropertyChanged(nameof(RemainTimeStr));
                OnPropertyChanged(nameof(ExTimeColor));
                OnPropertyChanged(nameof(_PublishRemainTime));
            }
        }
        /// <summary>
        /// 测试剩余时间
        /// </summary>
        public long PublishRemainTime
        {
            get { return _PublishRemainTime; }
            set
            {
                if (PublishRemainTime == value) return;
                _PublishRemainTime = value;
                NotifyOfPropertyChange(() => PublishRemainTime);
                NotifyOfPropertyChange(() => ExTimeColor);
                NotifyOfPropertyChange(() => RemainTimeStr);
                OnPropertyChanged(nameof(RemainTimeStr));
                OnPropertyChanged(nameof(ExTimeColor));
                OnPropertyChanged(nameof(PublishRemainTime));
            }
        }

        public string ExTimeColor
        {
            get
            {
                // Red is used only when the remaining time is positive and below one sixth of the
                // total. With a total of 600, 99 is red while 100 and 0 stay grey.
                if (_PublishRemainTime == 0)
                {
                    return "#FF555555";
                }
                if (PublishRemainTime < (PublishTotalTime * 1.0 / 6) && PublishRemainTime > 0)
                {
                    return "#FFF04864";
                }
                return "#FF555555";
            }
        }

        /// <summary>
        /// 刷新测试倒计时
        /// </summary>
        public void InitExamTimer()
        {
            // Only the interval is set here. StartExamTimer enables the timer, and it keeps firing
            // until a tick or StopExamTimer disables it.
            ExamTimer = new Timer();
            ExamTimer.Interval = 1000;
            ExamTimer.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                try
                {
                    // Disabling the timer before calling StopExam means expiry triggers
                    // StopExam(false) once. Errors from a tick are only logged with their message.
                    if (PublishRemainTime <= 0)
                    {
                        ExamTimer.Enabled = false;
                        ExamTimer.Stop();
                        StopExam(false);
                    }
                    else
                    {
                        PublishRemainTime = PublishRemainTime - 1;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("测试题计时器发生错误 信息：" + ex.Message);
                }
            });
        }

        /// <summary>
        /// The time is in seconds. A total of 0 makes the first tick call StopExam(false)
        /// immediately.
        /// </summary>
        public void StartExamTimer(long totalTime)
        {
            //发布等待测试题进入作答状态后，倒计时
            PublishRemainTime = totalTime;
            PublishTotalTime = totalTime;
            ExamTimer.Enabled = true;
        }

        /// <summary>
        /// Zeroing both counters and setting IsExamOver makes RemainTimeStr empty and ExTimeColor
        /// grey. PublishingTab is left unchanged.
        /// </summary>
        public void StopExamTimer()
        {
            ExamTimer.Enabled = false;
            ExamTimer.Stop();
            PublishTotalTime = 0;
            PublishRemainTime = 0;
            IsExamOver = true;
        }
        #endregion

        /// <summary>
        /// 手动结束随堂测试
        /// </summary>
        public void ManualStopExam()
        {
            // Nothing happens unless the teacher confirms. On confirm, the exam is stopped as
            // manual and the action is recorded with the courseId and lessonId taken from the
            // launch arguments.
            MainViewModel.GetInstance().ShowConfirm("确认要结束作答吗？", () =>
            {
                StopExam(true);
                UserActionManager.StopAnswerQuestionTwiceDisplay(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
            }, null, "结束作答后，所有学生停止作答。", 300, "结束作答", "", false);
        }

        /// <summary>
        /// 随堂测试到期
        /// </summary>    
        public void StopExam(bool isManual)
        {
            if (PublishingTab == null)
            {
                return;
            }
            switch (PublishingTab.Whiteboard.Type)
            {
                case WhiteboardType.CourseExam://随堂测试
                    {
                        // This branch makes no server call and does not reset the countdown. It
                        // only enables the end-exam control.
                        CanOverExam = true;
                        NotifyOfPropertyChange(() => CanOverExam);
                        break;
                    }
                case WhiteboardType.WhiteboardMultiExam://多屏随堂测试
                    {
                        var multiExamSerialNumber = PublishingTab.BaseInfo.ToExamCourseware().SerialNumber;
                        // The exam is identified by the courseware serial number. A failure shows
                        // an alert, and the success callback does all the following work.
                        HttpRequest.stopAnswer(multiExamSerialNumber, (string errMsg) =>
                        {
                            MainViewModel.GetInstance().ShowAlert("结束答题失败:" + errMsg, null);
                        }, TriggerType.INTERFACE, () =>
                        {
                            // The history entry matching the serial number supplies the courseware
                            // whose items get marked as ended.
                            var history = RoomInfo.MultiExamHistory.FirstOrDefault(w => w.BaseInfo.ToExamCourseware().SerialNumber == multiExamSerialNumber);
                            var courseware = history.BaseInfo.ToExamCourseware();
                            // BeginInvoke queues these updates on the dispatcher without waiting,
                            // so the IM command and timer reset below can run before them.
                            DispatcherManager.BeginInvoke(() =>
                            {
                                foreach (var item in courseware.ExamList)
                                {
                                    item.PublishStatus = ExamPublishStatus.End;
                                    item.SerialNumber = multiExamSerialNumber;
                                    // The same question in ExamViewModel's list is matched by
                                    // TopicId and PaperId and marked ended, so both lists agree.
                                    var existItem = ExamViewModel.GetInstance().ExaminationList.Where(w => w.TopicId == item.TopicId && w.PaperId == item.PaperId).FirstOrDefault();
                                    if (existItem != null)
                                    {
                                        existItem.PublishStatus = ExamPublishStatus.End;
                                    }
                                }
                                courseware.PublishStatus = ExamPublishStatus.End;
                            }, DispatcherPriority.Normal);
                            // 5 is sent for a manual stop and 0 when time ran out.
                            var overType = isManual ? 5 : 0;
                            IMManager.SendMultiExamCmd(false, multiExamSerialNumber, courseware.ExamType, overType);
                            StopExamTimer();
                        });
                        break;
                    }
            }
        }
        /// <summary>
        /// Each Show method keeps its own static timestamp. It starts at DateTime.MinValue, so the
        /// first call always proceeds.
        /// </summary>
        private static DateTime showAnswerLastExecTime { get; set; }
        /// <summary>
        /// 弹出当前测试题的答题情况
        /// </summary>
        public void ShowAnswer()
        {
            var space = DateTime.Now - showAnswerLastExecTime;
            // The gap is measured from the last accepted call, because the timestamp changes only
            // when a call passes. Clicks at 10.0 s, 11.2 s and 11.6 s give accepted, dropped,
            // accepted.
            if (space.TotalSeconds < 1.5)
            {
                return;
            }
            showAnswerLastExecTime = DateTime.Now;
            //页码信息
            var courseware = WhiteBoardListViewModel.GetInstance().selectedItem.BaseInfo.ToExamCourseware();
            // CurrentIndex is zero-based, while pageNo is one-based, so index 2 is sent as
            // pageNo=3.
            var current = courseware.ExamList[courseware.CurrentIndex];
            var allNum = courseware.MaxPage;
            var url = H5Resources.MultiExamAnswer
                + "?title=" + courseware.Descript
                + "&pageNo=" + (courseware.CurrentIndex + 1).ToString()
                + "&allNum=" + allNum.ToString()
                + "&paperId=" + current.PaperId
                + "&topicId=" + current.TopicId;
            SetAdress(url);
        }
        private static DateTime showStaticsLastExecTime { get; set; }
        /// <summary>
        /// 弹出当前测试题的得分分析
        /// </summary>
        public void ShowStatics()
        {
            var space = DateTime.Now - showStaticsLastExecTime;
            if (space.TotalSeconds < 1.5)
            {
                return;
            }
            showStaticsLastExecTime = DateTime.Now;
            var courseware = WhiteBoardListViewModel.GetInstance().selectedItem.BaseInfo.ToExamCourseware();
            var current = courseware.ExamList[courseware.CurrentIndex];
            // The publish status is sent as the enum's integer value.
            var url = $"{H5Resources.MultiExamStatic}?serialNumber={courseware.SerialNumber}&paperId={current.PaperId}&publishStatus={(int)(courseware.PublishStatus)}";
            SetAdress(url);
        }

        private static DateTime showRankLastExecTime { get; set; }
        /// <summary>
        /// 弹出当前测试题的排行榜
        /// </summary>
        public void ShowRank()
        {
            var space = DateTime.Now - showRankLastExecTime;
            if (space.TotalSeconds < 1.5)
            {
                return;
            }
            showRankLastExecTime = DateTime.Now;
            var courseware = WhiteBoardListViewModel.GetInstance().selectedItem.BaseInfo.ToExamCourseware();
            var current = courseware.ExamList[courseware.CurrentIndex];
            string url = string.Empty;
            // Only the type "exam" uses the multi-exam ranking page. Any other type gets the
            // original page with role=TEACHER.
            if (courseware.ExamType == "exam")
            {
                url = H5Resources.MultiRank + "?serialNumber=" + courseware.SerialNumber;
            }
            else
            {
                url = H5Resources.OriginRank + "?serialNumber=" + courseware.SerialNumber + "&role=TEACHER";
            }
            SetAdress(url);
        }

        /// <summary>
        /// 刷新显示信息
        /// </summary>
        public void RefreshDisplayInfo()
        {
            var tab = WhiteBoardListViewModel.GetInstance().selectedItem;
            if (tab == null)
            {
                return;
            }
            // A single-screen exam always shows the browser window. A multi-screen exam shows it
            // only if it already exists, and counts as over unless its courseware is Published.
            // Other types leave the flags unchanged.
            switch (tab.Whiteboard.Type)
            {
                case WhiteboardType.CourseExam://随堂测试
                    CanOverExam = true;
                    BrowserClientManager.ShowBrowser("daldenix-测试", false, false);
                    break;
                case WhiteboardType.WhiteboardMultiExam://多屏随堂测试
                    IsExamOver = !(tab.BaseInfo.ToExamCourseware().PublishStatus == ExamPublishStatus.Published);
                    CanOverExam = true;
                    if (BrowserClientManager.IsBrowserWindowExist("daldenix-测试"))
                    {
                        BrowserClientManager.ShowBrowser("daldenix-测试", false, false);
                    }
                    break;
                case WhiteboardType.Bullet://电子板书
                    break;
                case WhiteboardType.OriginalBullet://原生电子板书
                    break;
                case WhiteboardType.WindowsBullet://Windows原生电子板书
                    break;
                case WhiteboardType.File://上传文件
                    break;
                case WhiteboardType.ServerFile://绑定文件服务器到电子白板的文件直播
                    break;
                case WhiteboardType.AlvotecMockExam://模拟考试
                    break;
                case WhiteboardType.AnswerCard://答题卡
                    break;
                default:
                    break;
            }
            NotifyOfPropertyChange(() => CanOverExam);
        }

        /// <summary>
        /// url拼上token、port、roomId、userId
        /// </summary>
        public void SetAdress(string url)
        {
            // The connection parameters are joined with "&" when the URL already has a query and
            // with "?" otherwise. For example, "x.html?a=1" becomes "x.html?a=1&port=…", and
            // isProduction is sent as 1 or 0.
            url = EnvironmentHelper.GetRootDir() + url;
            var tokenString = "port=" + WebSocketManager.Port + "&token=" + RoomInfo.Token + "&roomId=" + RoomInfo.RoomNo + "&userId=" + RoomInfo.UserId + "&isProduction=" + (RoomInfo.IsProduction ? 1 : 0);
            if (url.Contains("?"))
            {
                url = url + "&" + tokenString;
            }
            else
            {
                url = url + "?" + tokenString;
            }
            // One browser window named "daldenix-测试" is reused for every page. It is navigated when
            // it exists, and otherwise created as an 867×650 child of the main window.
            if (BrowserClientManager.IsBrowserWindowExist("daldenix-测试"))
            {
                BrowserClientManager.ChangeAdress("daldenix-测试", url);
                BrowserClientManager.ShowBrowser("daldenix-测试", true, false);
            }
            else
            {
                WhiteBoardView.GetInstance().GetWhiteboardInfo();
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo()
                {
                    ParentHandle = new System.Windows.Interop.WindowInteropHelper(MainView.GetInstance()).Handle,
                    Height = 650,
                    Width = 867,
                    Name = "daldenix-测试",
                    Url = url
                });
            }
        }

        #endregion
    }
}
