/*
 * Runs the test-paper session of this client, with the singleton registered for WebSocket messages
 * under the key "TestPaper". OnMessage uses reflection to call the public method whose name
 * matches the message's action. StartTest opens the test page in a named browser window, tells
 * other members over IM, stores the paper in RoomInfo, starts a one-second elapsed-time timer and
 * saves a record. EndTest reverses these steps and updates the record. The elapsed seconds, their
 * "mm:ss" text and the answering flag all live on InteractionViewModel, which this class and the
 * constructor's resume path share.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using System.Timers;

namespace CaltaTo.Pages
{
    public class TestPaperViewModel : Stylet.Screen
    {
        /// <summary>
        /// Backing field for SerialNumber, filled from the "serialNumber" parameter of a StartTest
        /// message.
        /// </summary>
        string serialNumber;
        /// <summary>
        /// Returns the cached instance and creates one only if none exists; because the constructor
        /// also assigns _instance, an instance built directly becomes the one returned here too.
        /// </summary>
        public static new TestPaperViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new TestPaperViewModel();
                }
            }
            return _instance;
        }
        public string SerialNumber { 
            get {
                return serialNumber;
            }
            set {
                // Ordinal comparison, so setting the same text again raises no change
                // notification.
                if (string.Equals(serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            } 
        }
        /// <summary>
        /// Starts out as the shared StandardCoursewareInfoViewModel instance.
        /// </summary>
        StandardCoursewareInfoViewModel standardCoursewareExamInfo = StandardCoursewareInfoViewModel.GetInstance();
        public StandardCoursewareInfoViewModel StandardCoursewareExamInfo
        {
            get
            {
                return standardCoursewareExamInfo;
            }
            set
            {
                if (Equals(standardCoursewareExamInfo, value))
                {
                    return;
                }
                standardCoursewareExamInfo = value;
                OnPropertyChanged(nameof(StandardCoursewareExamInfo));
            }
        }
        /// <summary>
        /// Replaced by StartTestPaperTimer on each start; EndTest stops whichever timer is current.
        /// </summary>
        public Timer timer = new Timer();
        #region 构造函数
        
        public TestPaperViewModel()
        {
            _instance = this;
            //注册WebSocket事件
            WebSocketManager.ActionList.Add("TestPaper", OnMessage);
            // A test paper already in RoomInfo means a test is running, so answering resumes and
            // the elapsed time is rebuilt from its CreateTime; e.g. a paper created 90 seconds ago
            // gives TestPaperPublishedTime 90, and the timer counts on from there.
            if (RoomInfo.TestPaper != null)
            {
                InteractionViewModel.GetInstance().IsTestPaperAnswering = true;
                InteractionViewModel.GetInstance().TestPaperPublishedTime = Convert.ToInt32((DateTime.Now - TimeConversion.ToDateTime(RoomInfo.TestPaper.CreateTime)).TotalSeconds);
                StartTestPaperTimer();
            }
            
        }
        #endregion
        /// <summary>
        /// WebSocket消息处理函数分发
        /// </summary>
        /// <param name="socketData"></param>
        public void OnMessage(SocketData socketData)
        {
            // GetMethod returns null when no public method with this name takes one SocketData;
            // the Invoke then throws inside the try, so unknown actions and handler exceptions are
            // both logged as warnings and not rethrown.
            string functionName = socketData.action;
            System.Reflection.MethodInfo mi = typeof(TestPaperViewModel).GetMethod(functionName,
                new Type[] { typeof(SocketData) });
            object[] parms = new object[] { socketData };
            try
            {
                // Handlers run on the singleton from GetInstance, not necessarily on this
                // instance.
                mi.Invoke(GetInstance(), parms);
            }
            catch (Exception e)
            {
                LogHelper.Warn("未处理的Websocket消息 信息：" + JsonConverter.Serialize(socketData) + "异常信息：" + e.ToString());
            }
        }
        /// <summary>
        /// 设置地址
        /// </summary>
        /// <param name="url"></param>
        public void SetAdress(string url)
        {
            // The page path is made absolute under the root directory, and the port, token, room
            // id, user id and isProduction (1 or 0) are appended.
            url = EnvironmentHelper.GetRootDir() + url;
            string token = "port=" + WebSocketManager.Port + "&token=" + RoomInfo.Token + "&roomId=" + RoomInfo.RoomNo + "&userId=" + RoomInfo.UserId + "&isProduction=" + (RoomInfo.IsProduction ? 1 : 0);
            // The separator depends on whether a query already exists; e.g. "page?serialNumber=7"
            // gets "&port=…" while "page" gets "?port=…".
            if (url.Contains("?"))
            {
                url = url + "&" + token;
            }
            else
            {
                url = url + "?" + token;
            }
            // Windows are found by name, so an open test window is reused and shown; otherwise one
            // is created as a 659×542 child of the main window.
            if (BrowserClientManager.IsBrowserWindowExist("智学网校-试卷"))
            {
                BrowserClientManager.ChangeAdress("智学网校-试卷", url);
                BrowserClientManager.ShowBrowser("智学网校-试卷", true);
            }
            else
            {
                WhiteBoardView.GetInstance().GetWhiteboardInfo();
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo()
                {
                    //主窗口句柄
                    ParentHandle = new System.Windows.Interop.WindowInteropHelper(MainView.GetInstance()).Handle,
                    Height = 542,
                    Width = 659,
                    Name = "智学网校-试卷",
                    Url = url
                });
            }
        }
        /// <summary>
        /// 开始答题
        /// </summary>
        /// <param name="socketData"></param>
        public void StartTest(SocketData socketData)
        {
            UserActionManager.StartExam(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
            SerialNumber = socketData.GetParam("serialNumber");
            // The time parameter is the elapsed-seconds value as it stands before the timer below
            // is restarted.
            var url = H5Resources.TestPaperStatics + @"?serialNumber=" + SerialNumber + "&time=" + InteractionViewModel.GetInstance().TestPaperPublishedTime.ToString();
            SetAdress(url);
            InteractionViewModel.GetInstance().IsTestPaperAnswering = true;
            IMManager.SendTestPaperCmd(true, SerialNumber);
            // CreateTime is stored as Unix time, which the constructor converts back to resume the
            // elapsed count.
            RoomInfo.TestPaper = new TestPaper()
            {
                SerialNumber = SerialNumber,
                CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now)
            };
            StartTestPaperTimer();

            // The saved URL has no time parameter; EndTest later sends the final time. A save
            // failure is only logged through the callback.
            TestPaperAccesser.AddTestPaper(new TestPaper() { RoomId = RoomInfo.RoomNo.ToInt32(), Url = H5Resources.TestPaperStatics + @"?serialNumber=" + SerialNumber }, errMsg=>
            {
                LogHelper.Error("保存答题详细信息失败 " + errMsg);
            });
        }
        /// <summary>
        /// 答题结束
        /// </summary>
        /// <param name="socketData"></param>
        public void EndTest(SocketData socketData)
        {
            try
            {
                // Read before the reset so the update carries the final count; e.g. 125 seconds
                // gives a Url of "&time=125".
                int timeCount = InteractionViewModel.GetInstance().TestPaperPublishedTime;
                InteractionViewModel.GetInstance().TestPaperPublishedTime = 0;
                InteractionViewModel.GetInstance().IsTestPaperAnswering = false;
                timer.Stop();
                timer.Enabled = false;
                IMManager.SendTestPaperCmd(false, socketData.GetParam("serialNumber"));
                RoomInfo.TestPaper = null;
                TestPaperAccesser.UpdateTestPaper(new TestPaper() { RoomId = RoomInfo.RoomNo.ToInt32(), Url = "&time=" + timeCount.ToString()}, errMsg=>
                {
                    LogHelper.Error("更新答题详细信息失败 " + errMsg);
                });
            }
            catch
            {
                InteractionViewModel.GetInstance().TestPaperPublishedTime = 0;
                InteractionViewModel.GetInstance().IsTestPaperAnswering = false;
                timer.Stop();
                timer.Enabled = false;
            }
        }
        /// <summary>
        /// 结束答题，关闭浏览器窗口
        /// </summary>
        /// <param name="socketData"></param>
        public void CloseWindow(SocketData socketData)
        {
            // Only hides the window; SetAdress shows it again when the next test starts.
            BrowserClientManager.ShowBrowser("智学网校-试卷", false);
        }

        public void StartTestPaperTimer()
        {
            // Stops the timer in the field and replaces it with a fresh one, so only one runs
            // and EndTest stops it.
            timer.Stop();
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, once per second.
            timer.Elapsed += new ElapsedEventHandler((s, e) =>
            {
                var time = InteractionViewModel.GetInstance().TestPaperPublishedTime++;
                // The text is formatted from the incremented value, using only the Minutes and
                // Seconds parts; e.g. 125 seconds gives "02:05".
                TimeSpan timeSpan = TimeSpan.FromSeconds(InteractionViewModel.GetInstance().TestPaperPublishedTime);
                InteractionViewModel.GetInstance().TestPaperPublishedTimeStr = string.Format("{0}:{1}", timeSpan.Minutes.ToString().PadLeft(2, '0'), timeSpan.Seconds.ToString().PadLeft(2, '0'));
            });
            timer.Start();
        }

        private static TestPaperViewModel _instance = null;
        private static object _Lock = new object();
    }
}
