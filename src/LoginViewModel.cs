/*
 * Drives the login screen of a live classroom client: once the window loads it starts a progress
 * animation, initialises the SDK, asks the server for the room's status, logs into the SDK, and
 * then creates and/or joins the classroom before handing over to MainViewModel. The steps must run
 * in order: InitSDK, Submit, SDKLogin, CreateClassroom or JoinClassRoom, and finally
 * OnLoginSuccess. Each step continues from a callback and hops between background tasks and the UI
 * dispatcher through DispatcherManager.BeginInvoke. Shared state lives in RoomInfo and Const, and
 * IsLogining gates CanSubmit while a login is in flight. Most failures end in ShowHint, whose
 * alert shuts the application down when confirmed.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Sentry;
using Stylet;
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public class LoginViewModel : Screen
    {
        /// <summary>
        /// Placeholder text shown in the user name box; CanSubmit treats a UserName equal to it as
        /// not entered.
        /// </summary>
        public static string userNamePlaceHolderText { get; set; } = "请输入用户名";
        public DispatcherTimer LoginTimer
        {
            get => _loginTimer;
            set
            {
                if (Equals(_loginTimer, value)) return;
                _loginTimer = value;
                OnPropertyChanged(nameof(LoginTimer));
            }
        }
        /// <summary>
        /// Reads and writes RoomInfo.UserId directly, so the view model holds no copy. CanSubmit is
        /// notified as well because it depends on this value.
        /// </summary>
        public string UserName
        {
            get => RoomInfo.UserId;
            set
            {
                if (string.Equals(UserName, value, StringComparison.Ordinal))
                    return;
                RoomInfo.UserId = value;
                OnPropertyChanged(nameof(CanSubmit));
                OnPropertyChanged(nameof(UserName));
            }
        }
        /// <summary>
        /// Placeholder text for the room number box; CanSubmit rejects a RoomNo equal to it.
        /// </summary>
        public static string roomNoPlaceHolderText { get; set; } = "请输入房间编号";
        /// <summary>
        /// Stored in RoomInfo.RoomNo. CanSubmit is notified before RoomNo itself so the submit
        /// state follows every edit.
        /// </summary>
        public string RoomNo
        {
            get => RoomInfo.RoomNo;
            set
            {
                if (string.Equals(RoomNo, value, StringComparison.Ordinal))
                    return;
                RoomInfo.RoomNo = value;
                OnPropertyChanged(nameof(CanSubmit));
                OnPropertyChanged(nameof(RoomNo));
            }
        }


        /// <summary>
        /// Chooses a background image by Const.Role: a pack URI for "TEACHER" or "ASSISTANT", and
        /// an empty string for any other role.
        /// </summary>
        public string LoginBackPic
        {
            get
            {
                string pic = string.Empty;
                switch(Const.Role)
                {
                    case "TEACHER":
                        pic = "pack://application:,,,/CaltaTo;component/Styles/Images/LoginBackground.png";
                        break;
                    case "ASSISTANT":
                        pic = "pack://application:,,,/CaltaTo;component/Styles/Images/LoginBackgroundAsistant.png";
                        break;
                }
                return pic;
            }
        }
        private IWindowManager windowManager;
        private DispatcherTimer _loginTimer;
        /// <summary>
        /// Set while SdkManager.JoinClassroom is pending; DetectingEnterRoom reads it when its
        /// timeout fires to decide whether to warn.
        /// </summary>
        private bool _isJoinClassroom;
        /// <summary>
        /// Makes a failed join fall back to CreateClassroom only once. Nothing in this class resets
        /// it, so the fallback happens at most once per instance.
        /// </summary>
        private bool _joinRetried;
        private bool IsJoinClassroom
        {
            get => _isJoinClassroom;
            set
            {
                if (_isJoinClassroom == value)
                    return;
                _isJoinClassroom = value;
                OnPropertyChanged(nameof(IsJoinClassroom));
            }
        }


        bool _IsAutoLogin;
        public bool IsAutoLogin
        {
            get => _IsAutoLogin;
            set
            {
                if (_IsAutoLogin == value)
                    return;
                _IsAutoLogin = value;
                OnPropertyChanged(nameof(IsAutoLogin));
                NotifyOfPropertyChange(() => IsAutoLogin);
            }
        }

        bool _ActiveSatus1;
        public bool ActiveSatus1
        {
            get => _ActiveSatus1;
            set
            {
                if (_ActiveSatus1 == value)
                    return;
                _ActiveSatus1 = value;
                OnPropertyChanged(nameof(ActiveSatus1));
                NotifyOfPropertyChange(() => ActiveSatus1);
            }
        }

        bool _ActiveSatus2;
        public bool ActiveSatus2
        {
            get => _ActiveSatus2;
            set
            {
                if (_ActiveSatus2 == value)
                    return;
                _ActiveSatus2 = value;
                OnPropertyChanged(nameof(ActiveSatus2));
                NotifyOfPropertyChange(() => ActiveSatus2);
            }
        }

        bool _ActiveSatus3;

        public bool ActiveSatus3
        {
            get => _ActiveSatus3;
            set
            {
                if (_ActiveSatus3 == value)
                    return;
                _ActiveSatus3 = value;
                OnPropertyChanged(nameof(ActiveSatus3));
                NotifyOfPropertyChange(() => ActiveSatus3);
            }
        }

        bool _ActiveSatus4;
        public bool ActiveSatus4
        {
            get => _ActiveSatus4;
            set
            {
                if (_ActiveSatus4 == value)
                    return;
                _ActiveSatus4 = value;
                OnPropertyChanged(nameof(ActiveSatus4));
                NotifyOfPropertyChange(() => ActiveSatus4);
            }
        }
        double _LoginProgress;

        /// <summary>
        /// Bound to the login progress display. The tick handler in InitTimer writes it, and
        /// JoinClassRoom sets it to 100 on success.
        /// </summary>
        public double LoginProgress
        {
            get => _LoginProgress;
            set
            {
                if (_LoginProgress == value)
                    return;
                _LoginProgress = value;
                OnPropertyChanged(nameof(LoginProgress));
                NotifyOfPropertyChange(() => LoginProgress);
            }
        }

        bool _isLoginComplete;
        /// <summary>
        /// Private layer over _isLoginComplete. Its setter raises change notifications for both its
        /// own name and the public IsLoginComplete.
        /// </summary>
        bool _IsLoginComplete
        {
            get => _isLoginComplete;
            set
            {
                if (_isLoginComplete == value)
                    return;
                _isLoginComplete = value;
                OnPropertyChanged(nameof(IsLoginComplete));
                OnPropertyChanged(nameof(_IsLoginComplete));
            }
        }

        /// <summary>
        /// Set to true by JoinClassRoom only after the join succeeds and the post-join SDK setup
        /// has run.
        /// </summary>
        public bool IsLoginComplete
        {
            get => _IsLoginComplete;
            set
            {
                if (IsLoginComplete == value)
                    return;
                _IsLoginComplete = value;
                NotifyOfPropertyChange(() => IsLoginComplete);
                OnPropertyChanged(nameof(IsLoginComplete));
            }
        }

        string errorInfoValue;
        /// <summary>
        /// Private layer over errorInfoValue. It uses ordinal comparison, so a value differing only
        /// in case still counts as a change.
        /// </summary>
        string _errorInfo
        {
            get => errorInfoValue;
            set
            {
                if (string.Equals(errorInfoValue, value, StringComparison.Ordinal))
                    return;
                errorInfoValue = value;
                OnPropertyChanged(nameof(errorInfo));
                OnPropertyChanged(nameof(_errorInfo));
            }
        }

        /// <summary>
        /// Last message passed to ShowHint. It can be assigned from a background task, because
        /// ShowHint is called from Task.Run bodies.
        /// </summary>
        public string errorInfo
        {
            get => _errorInfo;
            set
            {
                if (string.Equals(errorInfo, value, StringComparison.Ordinal))
                    return;
                _errorInfo = value;
                NotifyOfPropertyChange(() => errorInfo);
                OnPropertyChanged(nameof(errorInfo));
            }
        }

        bool _isLogining;
        /// <summary>
        /// True from Submit until a failure clears it. It blocks CanSubmit so a second login cannot
        /// start while one is running.
        /// </summary>
        public bool IsLogining
        {
            get => _isLogining;
            set
            {
                if (_isLogining == value)
                    return;
                _isLogining = value;
                OnPropertyChanged(nameof(CanSubmit));
                OnPropertyChanged(nameof(IsLogining));
            }
        }
        /// <summary>
        /// Wraps Screen.AutoValidate. The constructor sets it to false, and change notification
        /// fires only when the value actually differs.
        /// </summary>
        public bool ShouldAutoValidate
        {
            get => base.AutoValidate;
            set
            {
                if (ShouldAutoValidate == value)
                    return;
                base.AutoValidate = value;
                NotifyOfPropertyChange("ShouldAutoValidate");
            }
        }
        public InvokeType InvokeType => Const.InvokeType;
        /// <summary>
        /// Example: UserName "abc" with RoomNo "" gives false, and UserName equal to
        /// userNamePlaceHolderText also gives false. Both fields must be non-blank and different
        /// from their placeholders, and no login may be running.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                return
                !string.IsNullOrWhiteSpace(UserName) && UserName != userNamePlaceHolderText
                && !string.IsNullOrWhiteSpace(RoomNo) && RoomNo != roomNoPlaceHolderText
                && !IsLogining;
            }
        }

        #region Singleton
        private static object _Lock = new object();
        /// <summary>
        /// Also assigned in the constructor, so an instance built directly, not through
        /// GetInstance, is the one that later GetInstance calls return.
        /// </summary>
        public static LoginViewModel instance = null;
        /// <summary>
        /// Creates an instance only when none exists; otherwise the windowManager argument is
        /// ignored and the existing instance is returned.
        /// </summary>
        public static LoginViewModel GetInstance(IWindowManager windowManager = null)
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new LoginViewModel(windowManager);
                }
            }
            return instance;
        }
        #endregion

        /// <summary>
        /// When Args["Operation"] is "login", the main window opens right away, and construction
        /// then carries on with the rest of the set-up below.
        /// </summary>
        public LoginViewModel(IWindowManager windowManager)
        {
            this.windowManager = windowManager;
            if (Argument.Args["Operation"] == "login")
            {
                OpenMainWindow();
            }

            // Marks the room as being entered until OnLoginSuccess clears the flag, and seeds
            // MemberOperation's earliest entering time from the room start time.
            RoomInfo.RoomState.IsEnteringRoom = true;
            MemberOperation.EarliestEnteringTime = RoomInfo.StartTime;
            instance = this;
            ShouldAutoValidate = false;

            //初始化崩溃模块
            Process p = Process.GetCurrentProcess();
            var pNo = p.Id;
            var tNo = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Passes the current process id, the process handle narrowed to an int, and the
            // managed id of the constructing thread to the dump set-up.
            SdkManager.InitDump(pNo, p.Handle.ToInt32(), tNo);
        }

        /// <summary>
        /// Uses the MainViewModel singleton, sets its title from RoomInfo.RoomName, shows it, and
        /// maximises MainView.
        /// </summary>
        public void OpenMainWindow()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance(windowManager);
            mainViewModel.displayTitle = RoomInfo.RoomName;
            windowManager.ShowWindow(mainViewModel);
            MainView.GetInstance().SetWindowState(System.Windows.WindowState.Maximized);

        }

        /// <summary>
        /// A "detectDevice" launch only runs the microphone check. The login view is hidden, the
        /// check dialog runs modally, and the process exits with code 0 once it closes.
        /// </summary>
        public void WindowsLoaded(object sender, EventArgs e)
        {
            if (Argument.Args["Operation"] == "detectDevice")
            {
                View.Visibility = Visibility.Hidden;
                windowManager.ShowDialog(MicDetectiveViewModel.GetInstance(windowManager));
                RequestClose();
                System.Environment.Exit(0);
                return;
            }

            else
            {
                // Starts the progress animation on the UI thread before any SDK work begins;
                // OnLoginSuccess later stops it.
                InitTimer();
                LogHelper.Info("登录流程：初始化登录界面完成");
                // Teacher-only set-up and SDK initialisation run on a background task. An
                // exception thrown synchronously inside it is logged, shown via ShowHint, and
                // clears IsLogining.
                var t = new Task(() =>
                {
                    try
                    {
                        // Only the TEACHER role gets the CommonBLL instance and starts the
                        // WebSocketManager before SDK initialisation.
                        if (Const.Role == "TEACHER")
                        {
                            CommonBLL commonBLL = CommonBLL.GetInstance();
                            WebSocketManager.Start();
                        }
                        InitSDK((ticModule, errCode, errMsg) =>
                        {
                            if (errCode == 0)
                            {
                                // On errCode 0 the log path is read from the "LogFilePathConfig"
                                // ini section and applied on the dispatcher, then Submit starts
                                // the server request. Any other code is shown via ShowHint.
                                DispatcherManager.BeginInvoke(new Action(() =>
                                {
                                    SdkManager.InitSetLog(IniHelper.Ini_Read("LogFilePathConfig", "LogFilePath"));
                                    Submit();
                                }), DispatcherPriority.Normal);
                            }
                            else
                            {
                                ShowHint(errMsg);
                            }

                        });

                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(string.Format("WindowsLoaded->Exception:{0}", ex.ToString()));
                        ShowHint(ex.Message.ToString());
                        IsLogining = false;
                    }

                });
                t.Start();
            }


        }

        /// <summary>
        /// Registers two forwarders with the SDK. Room events go to MainViewModel.ListenerCallBack
        /// and the init result goes to onInit. Group text messages are then forwarded to
        /// MainViewModel.OnTICRecvGroupTextMessage.
        /// </summary>
        private void InitSDK(Action<int, int, string> onInit)
        {
            LogHelper.Info("登录流程：初始化SDK");
            SdkManager.InitTicSdk((ret) =>
            {
                MainViewModel.GetInstance(windowManager).ListenerCallBack(ret);
            }, (ticModule, errCode, errMsg) =>
            {
                onInit(ticModule, errCode, errMsg);
            });
            LogHelper.Info("登录流程：初始化SDK成功");
            SdkManager.InitMessageCallback((fromUserId, msg, msgSeq, msgUniqueId) =>
            {
                MainViewModel.GetInstance(windowManager).OnTICRecvGroupTextMessage(fromUserId, msg, msgSeq, msgUniqueId);
            });
        }

        /// <summary>
        /// Replaces LoginTimer with a new 20 ms DispatcherTimer whose progress is derived from the
        /// wall clock, not from login steps.
        /// </summary>
        public void InitTimer()
        {
            LoginTimer = new DispatcherTimer();
            LoginTimer.Interval = TimeSpan.FromMilliseconds(20);
            LoginTimer.Tick += (s, e) =>
            {
                // Worked example: at second 30 and millisecond 700, value is 3000, plus (700 /
                // 1000) * 100, which is 0 because the division is between ints, and 3000 / 60
                // gives 50. Over a minute the result runs from 0 to about 98.3 and starts again at
                // the next minute.
                double value = DateTime.Now.Second * 100;
                int milSecond = DateTime.Now.Millisecond;
                value += (milSecond / 1000) * 100;
                value = value / 60;
                LoginProgress = value < 100 ? value : 100;
            };
            LoginTimer.Start();




        }

        /// <summary>
        /// Sets IsLogining and asks the server for the room status. The status callback decides
        /// whether to create or join the classroom, then loads the scale setting. A request failure
        /// only calls ShowHint.
        /// </summary>
        public void Submit()
        {
            IsLogining = true;



            HttpRequest.teacherInit((roomStatus) =>
            {
                // The status handling runs on a thread-pool task, so the SDK steps it starts
                // marshal themselves back to the dispatcher.
                Task.Run(() =>
                {

                    RoomInfo.RoomStatus = roomStatus;
                    switch (RoomInfo.RoomStatus)
                    {
                        // Status 0 or 3 logs into the SDK and then creates the classroom. Status 1
                        // or 2 logs in and joins directly. Statuses -2, 4 and any other value show
                        // a hint and clear IsLogining.
                        case 0:
                        case 3:

                            SDKLogin(new Action(() =>
                            {
                                CreateClassroom();
                            }));
                            break;
                        case 1:
                        case 2:
                            SDKLogin(() =>
                            {
                                JoinClassRoom();
                            });
                            break;
                        case -2:
                            ShowHint("主讲人不存在");
                            IsLogining = false;
                            break;
                        case 4:
                            ShowHint("下课临时同步数据,暂时无法进入");
                            IsLogining = false;
                            break;
                        default:
                            ShowHint("房间不存在");
                            IsLogining = false;
                            break;
                    }

                    // Runs for every room status, failures included. Only the exact string "true"
                    // enables scaling; any other text, or a missing or empty entry, sets
                    // RoomInfo.ScaleStatus to false.
                    string status = IniHelper.Ini_Read("ScaleStatusConfig", "ScaleStatus");
                    if (!string.IsNullOrEmpty(status))
                    {
                        RoomInfo.ScaleStatus = status == "true" ? true : false;
                    }
                    else
                    {
                        RoomInfo.ScaleStatus = false;
                    }
                });
            }, (errMsg) =>
            {
                ShowHint(errMsg);
            });

        }

        /// <summary>
        /// Fetches the assistant list on a background task and adds one userId to userName entry
        /// per item to Const.AssistantList. SDKLogin does not wait for it to finish.
        /// </summary>
        public void GetAssistantList()
        {
            Task.Run(() =>
            {
                dynamic assistantList = HttpRequest.getAssistantList();
                foreach (var assistant in assistantList)
                {
                    Const.AssistantList.Add(Convert.ToString(assistant["userId"]), Convert.ToString(assistant["userName"]));
                }

            });
        }

        /// <summary>
        /// Starts the assistant list fetch, then calls SdkManager.Login on the dispatcher. On
        /// errCode 0 voice detection is enabled with 300 and loginSuccess runs; otherwise the code
        /// and message are logged, shown, and IsLogining is cleared.
        /// </summary>
        public void SDKLogin(Action loginSuccess, string teacherId = "")
        {
            LogHelper.Info("登录流程：SDK登录开始");
            GetAssistantList();
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                SdkManager.Login((ticModule, errCode, errMsg) =>
                {
                    if (errCode == 0)
                    {
                        LogHelper.Info("登录流程：SDK登录成功");
                        SdkManager.enableVoice(300);
                        loginSuccess();
                    }
                    else
                    {
                        LogHelper.Info("登录流程：SDK登录失败：" + errCode + "-" + errMsg);
                        ShowHint(errCode + "-" + errMsg);
                        IsLogining = false;
                    }
                });
            }), DispatcherPriority.Normal);

        }

        /// <summary>
        /// Creates the classroom on the dispatcher. Code 0 reports "ACTIVATE" to the server before
        /// joining, while 10025 and 10021 only log the message and join.
        /// </summary>
        public void CreateClassroom()
        {
            LogHelper.Info("登录流程：开始创建教室");
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                SdkManager.CreateClassroom((ticModule, errCode, errMsg) =>
                {
                    string realMsg = string.Empty;
                    switch (errCode)
                    {
                        case 0:
                            LogHelper.Info("登录流程：创建教室成功!");
                            HttpRequest.SendClassStatus("ACTIVATE", null, null);
                            JoinClassRoom();
                            break;
                        case 10025:
                          //全是重复CreateRoom，实际上是加入教室成功了
                        case 10021:
                             LogHelper.Info(errMsg);
                             JoinClassRoom();
                             break;
                        // Other codes log, show a hint and clear IsLogining.
                        default:
                            LogHelper.Error("登录流程：教室创建失败：" + errCode + "-" + errMsg);
                            ShowHint(errCode + "-" + errMsg);
                            IsLogining = false;
                            break;

                    }

                });
            }), DispatcherPriority.Normal);

        }

        /// <summary>
        /// The continuation runs whatever errCode the logout reports; a non-zero code is only
        /// logged as an error.
        /// </summary>
        public void SDKLogout(Action action)
        {
            SdkManager.Logout((ticModule, errCode, errMsg) =>
            {
                if (errCode != 0)
                {
                    LogHelper.Error("登录流程：SDK登出异常:" + errCode + "-" + errMsg);
                }
                action();
            });

        }

        /// <summary>
        /// Logs the app and SDK versions, arms the slow-entry watch, and calls
        /// SdkManager.JoinClassroom. On success it finishes member and audio set-up and completes
        /// the login.
        /// </summary>
        public void JoinClassRoom()
        {
            LogHelper.Info("登录流程：开始加入教室中");
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                LogHelper.Info(string.Format("WindowsPC Version:{0} IMSDK Version:{1}  TRTC Version:{2}  Board Version:{3}"
                    , Const.AppVersion
                    , SdkManager.GetSDKVersion()
                    , SdkManager.GetTRTCVersion()
                    , SdkManager.GetBoardVersion()
                    ));

                // The flag is raised and the watch started before the join call, so the timeout
                // also covers a join whose callback never arrives.
                IsJoinClassroom = true;
                DetectingEnterRoom();

                SdkManager.JoinClassroom((ticModule, errCode, errMsg) =>
                {

                    if (errCode == 0)
                    {
                        // Clearing the flag first means a watch that fires after this point shows
                        // nothing.
                        IsJoinClassroom = false;
                        LogHelper.Info("登录流程：加入教室成功!");
                        // Const.InstanceName decides the nickname prefix. The assistant client
                        // also mutes the mic and stops local audio. An unrecognised name is logged
                        // and RoomInfo.NickName is left as it was.
                        switch (Const.InstanceName)
                        {
                            case "CaltaToTeacherClient":
                                RoomInfo.NickName = "[老师]" + Argument.Args["userName"];
                                break;
                            case "CaltaToAsistanceClient":
                                RoomInfo.NickName = "[助教]" + Argument.Args["userName"];
                                SdkManager.MuteMic();
                                SdkManager.StopLocalAudio();
                                break;
                            default:
                                LogHelper.Error("无法识别的实例名称");
                                break;

                        }
                        IMManager.ModifyMemberInfo(RoomInfo.NickName);

                        SdkManager.OpenMic(false);
                        SdkManager.CallExperimentalAPI();
                        // Mixed transcoding is configured only when RoomInfo.RoomPlayerType is 1.
                        if (RoomInfo.RoomPlayerType == 1)
                        {
                            //设置旁路组合直播
                            SdkManager.SetMixTranscodingConfig();
                        }

                        IsLoginComplete = true;
                        // OnLoginSuccess stops LoginTimer before LoginProgress is set to 100, so
                        // no later tick overwrites the full bar.
                        OnLoginSuccess();

                        LoginProgress = 100;
                    }
                    else
                    {
                        LogHelper.Error("登录流程：加入教室失败:" + errCode + "-" + errMsg);
                        // A first failed join goes back to CreateClassroom, which joins again on 0,
                        // 10021 or 10025. A second failed join shows a hint and stops.
                        if (!_joinRetried)
                        {
                            _joinRetried = true;
                            CreateClassroom();
                        }
                        else
                        {
                            ShowHint(errCode + "-" + errMsg);
                            IsLogining = false;
                        }
                    }

                });
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Ends the entering-room state, stops the progress timer, and queues
        /// MainViewModel.InitLive on the dispatcher.
        /// </summary>
        public void OnLoginSuccess()
        {
            RoomInfo.RoomState.IsEnteringRoom = false;
            LoginTimer.Stop();



            DispatcherManager.BeginInvoke(new Action(() =>
            {
                MainViewModel.GetInstance().InitLive();

            }), DispatcherPriority.Normal);





        }

        /// <summary>
        /// Arms a one-shot check through TimerHelper.SetTimeOut with 30. If the join is still
        /// pending when it fires, a timeout is recorded and a 420-wide confirm box appears. OK arms
        /// another identical check and cancel shuts the application down.
        /// </summary>
        public void DetectingEnterRoom()
        {
            TimerHelper.SetTimeOut(30, () =>
            {
                if (IsJoinClassroom)
                {
                    UserActionManager.EnterRoomTimeout();
                    ShowConfirm("提示!", () =>
                    {
                        //继续等待
                        DetectingEnterRoom();
                    }, () =>
                    {
                        Application.Current.Shutdown();

                    }, "进入直播间略缓慢，请耐心等待...", 420, "继续等待", "重新进入");
                }
            });
        }

        /// <summary>
        /// Stores and logs the text, then hides the login view and shows an alert on the
        /// dispatcher. Confirming the alert shuts the application down, so most failure paths end
        /// the session here.
        /// </summary>
        public void ShowHint(string text)
        {
            try
            {
                errorInfo = text;
                LogHelper.Error(text);
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    View.Visibility = Visibility.Hidden;
                    MessageBoxInfo msg = new MessageBoxInfo()
                    {
                        MessageType = MessageType.Alert,
                        ShowText = text,
                        Opcity = 0,
                        Width = 400,
                        Height = 200
                    };

                    windowManager.ShowWindow(new MessageViewModel(msg,
                        () =>
                        {
                            Application.Current.Shutdown();
                            // When started by the launcher, it is told to show its main window and
                            // hide its cover. These messages are sent from the same callback after
                            // Shutdown has been requested.
                            if (Const.InvokeType == InvokeType.CreateByLauncher)
                            {
                                PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize<PipeMessage>(new PipeMessage()
                                {
                                    Moudle = "MainWindow",
                                    Action = "ShowWindow"
                                }));
                                PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize<PipeMessage>(new PipeMessage()
                                {
                                    Moudle = "MainWindow",
                                    Action = "HideCover"
                                }));
                            }
                        }, null));
                }), DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a confirm box of the given width and a height of 200. Empty okText or cancelText
        /// keeps the button labels MessageBoxInfo starts with. isStop chooses a modal ShowDialog
        /// over a non-modal ShowWindow, and both run through the dispatcher.
        /// </summary>
        public void ShowConfirm(string txt, Action action, Action cancelAction = null, string subText = "", int Width = 300, string okText = "", string cancelText = "", bool isStop = false)
        {
            MessageBoxInfo msg = new MessageBoxInfo()
            {
                MessageType = MessageType.Confirm,
                ShowText = txt,
                Opcity = 0,
                Width = Width,
                Height = 200,
                SubText = subText
            };
            if (okText != "")
            {
                msg.OkText = okText;
            }
            if (cancelText != "")
            {
                msg.CancelText = cancelText;
            }
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                if (isStop)
                {
                    windowManager.ShowDialog(new MessageViewModel(msg, action, cancelAction));
                }
                else
                {
                    windowManager.ShowWindow(new MessageViewModel(msg, action, cancelAction));
                }
            }), DispatcherPriority.Normal);
        }

    }
}
