/*
 * Drives the standard courseware and exam page that is shown in an embedded H5 view, and serves AI
 * exercise pages through the same methods. WebSocket messages arrive in OnMessage, which uses
 * reflection to call the public method named by the message's action. The constructor hands this
 * class's methods to StandardCoursewareManager and AiExerciseManager as callbacks, so building the
 * instance also wires those managers. Publishing a quiz starts a one-second countdown that lowers
 * PublishRemainTime, and RemainTimeStr and ExTimeColor are derived from it. When the countdown
 * reaches zero, or a stop message arrives, pages are marked ended, stopAnswer is called and an IM
 * end command is sent. IsManulEnd is set by a confirmed Alert and read when that end command is
 * sent.
 */
using Stylet;
using System;
using System.Linq;
using System.Reflection;
using CaltaTo;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System.Windows.Threading;
using System.Web;
using System.Windows.Controls;
using System.Windows;
using static CaltaTo.Utils.BrowserClientManager;
using System.Threading;
using System.Text.RegularExpressions;

namespace CaltaTo.Pages
{
    public class StandardCoursewareInfoViewModel : Screen
    {
        /// <summary>
        /// The constructor also writes this field, so the instance built most recently is the one
        /// GetInstance returns and OnMessage invokes on.
        /// </summary>
        private static StandardCoursewareInfoViewModel _instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Creates an instance only while none exists. Because the constructor registers the
        /// manager callbacks and the WebSocket route, the first call here also does that wiring.
        /// </summary>
        public static StandardCoursewareInfoViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new StandardCoursewareInfoViewModel();

                }
            }

            return _instance;
        }

        private int _publishTotalTime;

        /// <summary>
        /// Raises change notices for the public name and for ExTimeColor as well, because the
        /// colour threshold depends on the total.
        /// </summary>
        private int _PublishTotalTime
        {
            get { return _publishTotalTime; }
            set
            {
                if (_publishTotalTime == value) return;
                _publishTotalTime = value;
                OnPropertyChanged("PublishTotalTime");

                OnPropertyChanged("ExTimeColor");
                OnPropertyChanged("_PublishTotalTime");
            }
        }

        /// <summary>
        /// Total quiz time in seconds. It goes through the private setter, so one assignment raises
        /// several notices for the same names.
        /// </summary>
        public int PublishTotalTime
        {
            get { return _PublishTotalTime; }
            set
            {

                if (PublishTotalTime == value) return;
                _PublishTotalTime = value;
                NotifyOfPropertyChange(() => PublishTotalTime);
                OnPropertyChanged("ExTimeColor");
                OnPropertyChanged("PublishTotalTime");
            }
        }

        /// <summary>
        /// Formats PublishRemainTime, read as seconds, and adds the hours part only when it is
        /// non-zero. For example, 3725 gives "01:02:05" and 125 gives "02:05". TimeSpan.Hours is
        /// only the hours component, so any whole days are not shown.
        /// </summary>
        public string RemainTimeStr
        {
            get
            {
                TimeSpan span = TimeSpan.FromSeconds(PublishRemainTime);

                string result = string.Empty;

                if (span.Hours != 0)
                {
                    result = span.Hours.ToString().PadLeft(2, '0') + ":";
                }

                return result + span.Minutes.ToString().PadLeft(2, '0') + ":" + span.Seconds.ToString().PadLeft(2, '0');
            }
        }



        private int _publishRemainTime;

        /// <summary>
        /// Notifies RemainTimeStr and ExTimeColor along with the value, because both are computed
        /// from it.
        /// </summary>
        private int _PublishRemainTime
        {
            get { return _publishRemainTime; }
            set
            {
                if (_publishRemainTime == value) return;
                _publishRemainTime = value;
                OnPropertyChanged("PublishRemainTime");
                OnPropertyChanged("RemainTimeStr");
                OnPropertyChanged("ExTimeColor");
                OnPropertyChanged("_PublishRemainTime");
            }
        }

        /// <summary>
        /// Decremented once per tick from the timer's Elapsed handler, so these notifications are
        /// raised on a timer thread rather than the UI thread.
        /// </summary>
        public int PublishRemainTime
        {
            get { return _PublishRemainTime; }
            set
            {
                if (PublishRemainTime == value) return;
                _PublishRemainTime = value;
                NotifyOfPropertyChange(() => ExTimeColor);
                NotifyOfPropertyChange(() => RemainTimeStr);
                NotifyOfPropertyChange(() => PublishRemainTime);
                OnPropertyChanged("RemainTimeStr");
                OnPropertyChanged("ExTimeColor");
                OnPropertyChanged("PublishRemainTime");

            }
        }

        /// <summary>
        /// Returns the highlight colour only while the remaining time is positive and below one
        /// sixth of the total. For example, with a total of 600 the threshold is 100: 99 is
        /// highlighted, while 100 and 0 get the default colour.
        /// </summary>
        public string ExTimeColor
        {
            get
            {
                if (_PublishRemainTime == 0)
                {
                    return "#FF555555";
                }
                else if (PublishRemainTime < PublishTotalTime * 1.0 / 6 && PublishRemainTime > 0)
                {
                    return "#FFF04864";
                }
                else
                {
                    return "#FF555555";
                }
            }
        }

        /// <summary>
        /// Inverse of the main view's scale, which counters it: a main scale of 1.25 gives 0.8
        /// here.
        /// </summary>
        public double ScaleValue
        {
            get
            {
                return 1 / MainView.GetInstance().ScaleValue;
            }
        }

        private bool _IsTopBarDisplay;

        public bool IsTopBarDisplay
        {
            get { return _IsTopBarDisplay; }
            set
            {
                if (_IsTopBarDisplay == value) return;
                _IsTopBarDisplay = value;
                OnPropertyChanged("IsTopBarDisplay");
            }
        }

        /// <summary>
        /// PublishQuestionnaire replaces this timer each time it runs. StopQuestionnaire and the
        /// tick handler stop whichever timer is current.
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Set when a confirmed Alert text contains the end-answer phrase. The stopAnswer success
        /// callbacks then report 5 instead of 0 and clear it.
        /// </summary>
        private bool _IsManulEnd;

        public bool IsManulEnd
        {
            get { return _IsManulEnd; }
            set
            {
                if (_IsManulEnd == value) return;
                _IsManulEnd = value;
                OnPropertyChanged("IsManulEnd");
            }
        }

        /// <summary>
        /// Both managers receive the same cover, address and animation callbacks. The two SetAdress
        /// overloads are told apart by the delegate type each manager expects. Page count and index
        /// callbacks are separate, because each one reads its own list and active page.
        /// </summary>
        public StandardCoursewareInfoViewModel()
        {

            _instance = this;

            WebSocketManager.ActionList.Add("StandardCourseware", OnMessage);
            StandardCoursewareManager.ShowExamInfoCover = ShowExamInfoCover;
            StandardCoursewareManager.SetAdress = SetAdress;
            StandardCoursewareManager.UpdateTotalPageCount = UpdateTotalPageCount;
            StandardCoursewareManager.UpdateCurrentIndex = UpdateCurrentIndex;

            AiExerciseManager.ShowExamInfoCover = ShowExamInfoCover;
            AiExerciseManager.SetAdress = SetAdress;
            AiExerciseManager.UpdateTotalPageCount = UpdateAiExerciseTotalPageCount;
            AiExerciseManager.UpdateCurrentIndex = UpdateAiExerciseCurrentIndex;

            StandardCoursewareManager.UpdateAnimationDisplay = UpdateAnimationDisplay;
            AiExerciseManager.UpdateAnimationDisplay = UpdateAnimationDisplay;
        }

        /// <summary>
        /// Looks up a public instance method whose name equals the action and that takes exactly
        /// one SocketData. For example, the action "StopQuestionnaire" calls
        /// StopQuestionnaire(socketData). If nothing matches, GetMethod returns null and the Invoke
        /// throws inside the try, so it is only logged. Exceptions from the called method arrive
        /// wrapped in TargetInvocationException and are logged the same way.
        /// </summary>
        public void OnMessage(SocketData socketData)
        {
            var action = socketData.action;

            var methodInfo = typeof(StandardCoursewareInfoViewModel).GetMethod(action, new Type[] { typeof(SocketData) });

            var param = new object[] { socketData };

            try
            {
                methodInfo.Invoke(GetInstance(), param);

            }
            catch (Exception ex)
            {
                Utils.Logger.LogHelper.Warn("WebSocket消息处理异常 信息：" + JsonConverter.Serialize(socketData) + "异常信息：" + ex.ToString());
            }
        }

        public void ShowExamInfoCover(string isDisplay)
        {
            // "true" shows the cover's exam area, "false" hides it; its page window follows it.
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = isDisplay.ToBool();
        }

        /// <summary>
        /// Accepts a plain identifier or a dotted path such as "app.onTime". It rejects null, empty
        /// text, parentheses, quotes, spaces and segments that start with a digit, such as "a.1b".
        /// Callers check the name with this before splicing it into script text.
        /// </summary>
        private static bool IsJsFunctionName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }

        /// <summary>
        /// Always includes publishStatus and paperId. serialNumber is added only when present, and
        /// publishTime only when the status is "1". limitTime is converted from seconds to
        /// milliseconds: 300 becomes 300000.
        /// </summary>
        public void SetAdress(StandardCoursewarePage page)
        {

            var paperId = StandardCoursewareManager.ToExamPageData(page.PageData).PaperId;

            string queryUrl = $"{H5Resources.EnterRoomTest}?publishStatus={page.PublishStatus}&paperId={paperId}";

            if (!string.IsNullOrEmpty(page.SerialNumber))
            {
                queryUrl += $"&serialNumber={page.SerialNumber}";
            }

            if (page.PublishStatus == "1")
            {
                queryUrl += $"&publishTime={page.PublishTime}";
            }

            if (page.LimitTime != 0)
            {
                queryUrl += $"&limitTime={page.LimitTime * 1000}";
            }

            StandardCoursewareInfoView.GetInstance().SetAdress(queryUrl);
        }

        /// <summary>
        /// Same query rules as the courseware overload, but it targets the work test page, sends
        /// the status enum as its integer value, and adds publishTime only for the Publish status.
        /// </summary>
        public void SetAdress(AiExercise page)
        {

            var paperId = page.PaperId;

            string queryUrl = $"{H5Resources.WorkTest}?publishStatus={(int)page.PublishStatus}&paperId={paperId}";

            if (!string.IsNullOrEmpty(page.SerialNumber))
            {
                queryUrl += $"&serialNumber={page.SerialNumber}";
            }

            if (page.PublishStatus == AiExerisePublishStatus.Publish)
            {
                queryUrl += $"&publishTime={page.PublishTime}";
            }

            if (page.LimitTime != 0)
            {
                queryUrl += $"&limitTime={page.LimitTime * 1000}";
            }

            StandardCoursewareInfoView.GetInstance().SetAdress(queryUrl);
        }

        /// <summary>
        /// Shows the publish dialog. Nothing changes until OK is pressed, and then the chosen
        /// duration becomes the quiz time.
        /// </summary>
        public void SetExamTime(SocketData socketData)
        {
            var msgConfig = new MessageBoxInfo()
            {
                Opcity = 0,
                Width = 382,
                Height = 190,
                OkText = "发布"
            };

            msgConfig.MessageType = MessageType.ExamPublish;

            // This later assignment overrides the 190 set in the initializer.
            msgConfig.Height = 140;

            var msg = new MessageViewModel(msgConfig);

            msg.OkEvent = new Action(
                () =>
                {
                    // A TimeType of 0 means the entry is in minutes, so "15" becomes 900 seconds;
                    // any other TimeType takes the entry as seconds. The remaining time then
                    // restarts at the full total.
                    PublishTotalTime = msg.TimeType == 0 ? msg.ExamTotalTime.ToInt32() * 60 : msg.ExamTotalTime.ToInt32();
                    PublishRemainTime = PublishTotalTime;

                    StandardCoursewareManager.ActivePage.LimitTime = PublishTotalTime;

                    // The page passes the name of its own callback, which then receives the total
                    // in seconds.
                    var callback = socketData.GetParam("action");
                    if (IsJsFunctionName(callback))
                    {
                        StandardCoursewareInfoView.GetInstance().ExecuteJavascript($"{callback}({PublishTotalTime})");
                    }
                }
            );

            MainViewModel.GetInstance(null).ShowExamConfirm(msg);

        }

        /// <summary>
        /// Marks every non-h5Doc page whose paperId matches as published, giving each the message's
        /// serial number and the current Unix time.
        /// </summary>
        public void PublishQuestionnaire(SocketData socketData)
        {
            var pages = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.Where(w => w.Type != "h5Doc" && StandardCoursewareManager.ToExamPageData(w.PageData).PaperId == socketData.GetParam("paperId")).
                ToList();

            foreach (var item in pages)
            {
                item.PublishStatus = "1";
                item.SerialNumber = socketData.GetParam("serialNumber");
                item.PublishTime = DateTime.Now.ToUnixDateTime();
            }
            // The old timer is stopped and disposed so that its handler cannot run a second
            // countdown next to the new one.
            timer.Stop();
            timer.Dispose();
            timer = new System.Timers.Timer(PublishTotalTime);
            // This assignment replaces the value passed to the constructor, so ticks arrive every
            // second.
            timer.Interval = 1000;
            // Each tick subtracts one second. With a total of 60, sixty ticks bring the count to
            // zero and the next tick runs the end branch.
            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                try
                {

                    // The end branch collects every page still published (status "1"), not only
                    // this paper's pages, and uses the first one's type and serial number.
                    if (PublishRemainTime <= 0)
                    {
                        timer.Enabled = false;
                        timer.Stop();

                        var publishPages = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.Where(w => w.Type != "h5Doc" && w.PublishStatus == "1").
                        ToList();

                        string eventType = "";
                        if (publishPages.Count > 0)
                        {
                            new UserAction();
                            if (publishPages[0].Type.Equals("entry_test"))
                            {
                                eventType = "xpt_wintea_intest";
                            }
                            else if (publishPages[0].Type.Equals("class_in_test"))
                            {
                                eventType = "xpt_wintea_midtest";
                            }
                            else if (publishPages[0].Type.Equals("last_test"))
                            {
                                eventType = "xpt_wintea_outtest";
                            }

                            // The first page's type selects the event name. A type outside the
                            // three listed leaves the event name empty.
                            UserActionManager.StartAutoStopAnswerQuestionTimer(eventType
                                 , RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
                        }
                        foreach (var item in publishPages)
                        {
                            item.PublishStatus = "2";
                        }
                        // On success the IM end command carries 5 after a manual end and 0 for a
                        // timeout, and then the manual flag is cleared.
                        HttpRequest.stopAnswer(publishPages[0].SerialNumber, (errMsg) =>
                         {
                             MainViewModel.GetInstance(null).ShowAlert("结束答题失败");
                         }, 1, () =>
                         {
                             var isOperaterManual = IsManulEnd ? 5 : 0;
                             IMManager.SendStandardCoursewareExamCmd(false, publishPages[0].SerialNumber, publishPages[0].Type, isOperaterManual);
                             IsManulEnd = false;
                         });

                        // Returning here keeps the count from dropping below zero.
                        return;
                    }
                    PublishRemainTime -= 1;
                }
                catch (Exception ex)
                {

                    Utils.Logger.LogHelper.Error("测试题计时器发生错误 信息：" + ex.Message);
                }
            };
            timer.Enabled = true;

            // Announces the start with the total seconds, using the type of the first matching
            // page.
            IMManager.SendStandardCoursewareExamCmd(true, socketData.GetParam("serialNumber"), pages.FirstOrDefault().Type, PublishTotalTime);
        }

        /// <summary>
        /// Handles the stop message: it uses the same type-to-event mapping, but records a stop
        /// instead of starting the auto-stop timer, and takes the serial number from the message.
        /// </summary>
        public void StopQuestionnaire(SocketData socketData)
        {
            var pages = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.Where(w => w.Type != "h5Doc" && StandardCoursewareManager.ToExamPageData(w.PageData).PaperId == socketData.GetParam("paperId")).
                ToList();
            if (pages.Count > 0)
            {
                string eventType = "";
                if (pages[0].Type.Equals("entry_test"))
                {
                    eventType = "xpt_wintea_intest";
                }
                else if (pages[0].Type.Equals("class_in_test"))
                {
                    eventType = "xpt_wintea_midtest";
                }
                else if (pages[0].Type.Equals("last_test"))
                {
                    eventType = "xpt_wintea_outtest";
                }

                UserActionManager.StopAnswerQuestion(eventType
                                , RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
            }

            foreach (var item in pages)
            {
                item.PublishStatus = "2";
                item.SerialNumber = socketData.GetParam("serialNumber");
            }
            HttpRequest.stopAnswer(socketData.GetParam("serialNumber"), (errMsg) =>
            {
                MainViewModel.GetInstance(null).ShowAlert("结束答题失败");
            }, 1, () =>
            {
                var isOperaterManual = IsManulEnd ? 5 : 0;
                IMManager.SendStandardCoursewareExamCmd(false, socketData.GetParam("serialNumber"), pages.FirstOrDefault().Type, isOperaterManual);
                IsManulEnd = false;
            });

            // Stopping the countdown keeps the tick handler from running its own end branch on top
            // of this one.
            timer.Enabled = false;
            timer.Stop();
        }

        /// <summary>
        /// Counts the pages that share the active page's paperId and sends them to the page as
        /// JSON: for three such pages Total is "3". The JSON is escaped with JavaScriptStringEncode
        /// so that it fits inside the single-quoted script argument.
        /// </summary>
        public void ShowQuestionnaireAnswer(SocketData socketData)
        {
            var activePage = StandardCoursewareManager.ActivePage;

            var pages = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.Where(w => w.Type != "h5Doc" && StandardCoursewareManager.ToExamPageData(w.PageData).PaperId == StandardCoursewareManager.ToExamPageData(activePage.PageData).PaperId).ToList();


            var totalNum = pages.Count;


            var message = JsonConverter.Serialize(new { Title = pages.FirstOrDefault().Title, Index = StandardCoursewareManager.ToExamPageData(activePage.PageData).Index.ToString(), Total = totalNum.ToString(), PaperId = StandardCoursewareManager.ToExamPageData(activePage.PageData).PaperId, TopicId = StandardCoursewareManager.ToExamPageData(activePage.PageData).TopicId });

            var callback = socketData.GetParam("action");
            if (IsJsFunctionName(callback))
            {
                StandardCoursewareInfoView.GetInstance().ExecuteJavascript($"{callback}('{HttpUtility.JavaScriptStringEncode(message)}')");
            }
        }

        public void NextQuestionnaireAnswer(SocketData socketData)
        {
            // After moving forward, the list selection is refreshed and the answer info is sent
            // again for the page that is now active.
            StandardCoursewareManager.GoToNext(StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages, false, page =>
            {
                StandardCoursewareManager.SetSelected(StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages);

                ShowQuestionnaireAnswer(socketData);
            });
        }

        public void PreviousQuestionnaireAnswer(SocketData socketData)
        {
            // Same as NextQuestionnaireAnswer, but it moves backward.
            StandardCoursewareManager.GoToPreview(StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages, false, page =>
            {
                StandardCoursewareManager.SetSelected(StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages);

                ShowQuestionnaireAnswer(socketData);
            });
        }

        public void Alert(SocketData socketData)
        {

            // Cancel does nothing. Confirm runs the page callback and may mark the end as manual.
            MainViewModel.GetInstance(null).ShowConfirm(socketData.GetParam("text"), () =>
            {

                var serverName = StandardCoursewareInfoView.BrowserName;
                var callback = socketData.GetParam("action");
                if (IsJsFunctionName(callback))
                {
                    JavascriptInfo info = new JavascriptInfo();

                    // The method name already ends in "()", and true goes along as a separate
                    // argument for ExecJavascript.
                    info.Arguments = new object[] { true };
                    info.MethodName = $"{callback}()";
                    ExecJavascript(serverName, info);
                }

                // Setting the flag here makes the next stopAnswer success report a manual end.
                if (socketData.GetParam("text").Contains("结束作答"))
                {
                    IsManulEnd = true;
                }
            }, () =>
            {
            }, socketData.GetParam("subText"), 300);


        }

        public void UpdateTotalPageCount()
        {
            // The page-info bar is switched on only when the selected whiteboard is standard
            // courseware, or when nothing is selected, since the ?. then gives false. The total is
            // written in every case.
            if (WhiteBoardListViewModel.GetInstance().selectedItem?.Whiteboard.Type == WhiteboardType.StandardCourseware)
            {
                WhiteBoardViewModel.GetInstance(null).CoursewarePageInfoDisplay = true;
            }
            WhiteBoardViewModel.GetInstance(null).CoursewarePageTotal = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.Count;
        }

        /// <summary>
        /// AI exercise counterpart of UpdateTotalPageCount: it checks for the AiExercise whiteboard
        /// type and counts AiExerciseList.
        /// </summary>
        public void UpdateAiExerciseTotalPageCount()
        {
            if (WhiteBoardListViewModel.GetInstance().selectedItem?.Whiteboard.Type == WhiteboardType.AiExercise)
            {
                WhiteBoardViewModel.GetInstance(null).CoursewarePageInfoDisplay = true;
            }

            WhiteBoardViewModel.GetInstance(null).CoursewarePageTotal = AiExeriseListViewModel.GetInstance().AiExerciseList.Count;
        }

        public void UpdateCurrentIndex()
        {
            if (WhiteBoardListViewModel.GetInstance().selectedItem?.Whiteboard.Type == WhiteboardType.StandardCourseware)
            {
                WhiteBoardViewModel.GetInstance(null).CoursewarePageInfoDisplay = true;
            }

            // The index shown is the active page's PageNo as stored on the page.
            WhiteBoardViewModel.GetInstance(null).CoursewarePageIndex = StandardCoursewareManager.ActivePage.PageNo;
        }

        public void UpdateAiExerciseCurrentIndex()
        {
            if (WhiteBoardListViewModel.GetInstance().selectedItem?.Whiteboard.Type == WhiteboardType.AiExercise)
            {
                WhiteBoardViewModel.GetInstance(null).CoursewarePageInfoDisplay = true;
            }

            // Reads PageNo from the AI exercise manager's active page.
            WhiteBoardViewModel.GetInstance(null).CoursewarePageIndex = AiExerciseManager.ActivePage.PageNo;
        }

        public void UpdateAnimationDisplay(bool isDisplay)
        {
            // Shared by both managers, so the most recent caller decides whether the animation
            // controls are visible.
            WhiteBoardViewModel.GetInstance(null).AnimationControlDisplay = isDisplay;
        }

        public void ActiveStandardCoursewareTab()
        {
            // The area is switched and the cover is set for the active page's type before the
            // count and index are refreshed. The page switch runs last, and its callback syncs the
            // list selection.
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);

            CoverViewModel.GetInstance(null).SetStandardCoursewareExamCoverDisplay(StandardCoursewareManager.ActivePage.Type);

            UpdateTotalPageCount();

            UpdateCurrentIndex();

            StandardCoursewareManager.SwitchToPage(StandardCoursewareManager.ActivePage, true, (page) =>
            {
                StandardCoursewareManager.SetSelected(StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages);
            });
        }
    }
}
