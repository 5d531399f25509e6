/*
 * Main window view model for a live classroom, built on Stylet's Conductor and used as a
 * process-wide singleton through GetInstance. Its bindable properties follow one pattern: the
 * setter returns early when the value is unchanged, otherwise it stores the value and raises
 * change notification. Window operations are not done directly but through delegates assigned from
 * outside (GetMainWnd, CloseWindow, HideWindow and the like). The constructor wires up the
 * whiteboard and callbacks, MainViewLoaded shows the cover window, and InitLive then drives the
 * long room start-up sequence across many other singletons. WindowResize keeps cover, whiteboard
 * and scale in step with the window size.
 */
namespace CaltaTo.Pages
{
    using CaltaTo.BLL;
    using CaltaTo.Model;
    using CaltaTo.Utils;
    using Microsoft.Win32;
    using Stylet;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public partial class MainViewModel : Conductor<Stylet.IScreen>
    {
        /// <summary>
        /// Public field rather than a property, so assigning it raises no notification; GetInstance
        /// replaces it whenever it is given a non-null manager.
        /// </summary>
        public IWindowManager windowManager;
        private object voiceLocker = new object();
        private string _timerLable = "00:00:00";
        /// <summary>
        /// Held as an int rather than as MainWindowSizeStatus; the enum's four members map to 0
        /// through 3, and the start value 4 is none of them.
        /// </summary>
        private int _mainWindowSizeStatus = 4;
        private bool _vedioPanelVisible;
        private bool _WhiteboardDisplay = true;
        private bool _isShowMaskValue = true;
        private bool _RefreshButtonDisplay = false;
        private bool _LockScreenStatusDisplay = false;
        private bool _LivingStatusDisplay = false;
        private System.Timers.Timer videoCaptureTimer;
        /// <summary>
        /// Win32 keyboard-event flags and the Print Screen virtual-key code (0x2C), in the form
        /// keybd_event takes them.
        /// </summary>
        private const uint KEYEVENTF_EXTENDEDKEY = 1u;
        private const uint KEYEVENTF_KEYUP = 2u;
        private const byte VK_SNAPSHOT = 44;
        public string timerLable
        {
            get { return _timerLable; }
            set
            {
                // Ordinal comparison, so only an exact character match counts as unchanged and
                // skips notification.
                if (string.Equals(_timerLable, value, StringComparison.Ordinal))
                    return;
                _timerLable = value;
                this.OnPropertyChanged(nameof(timerLable));
                this.NotifyOfPropertyChange(() => this.timerLable);
            }
        }
        public string AppTitle
        {
            get
            {
                return Const.AppTtile;
            }
        }

        public string RoomNameInfo
        {
            get
            {
                return RoomInfo.RoomName;
            }
        }

        public enum MainWindowSizeStatus { NormalMouseLeave, MaxMouseLeave, NormalMouseEnter, MaxMouseEnter }

        public int mainWindowSizeStatus
        {
            get { return _mainWindowSizeStatus; }
            set
            {
                if (_mainWindowSizeStatus == value)
                    return;
                _mainWindowSizeStatus = value;
                this.OnPropertyChanged(nameof(mainWindowSizeStatus));
                this.NotifyOfPropertyChange(() => this.mainWindowSizeStatus);
            }
        }

        /// <summary>
        /// 遮罩显示/隐藏
        /// </summary>
        public bool vedioPanelVisible
        {
            get { return _vedioPanelVisible; }
            set
            {
                if (_vedioPanelVisible == value)
                    return;
                _vedioPanelVisible = value;
                this.OnPropertyChanged(nameof(vedioPanelVisible));
                this.NotifyOfPropertyChange(() => this.vedioPanelVisible);
            }
        }
        public bool WhiteboardDisplay
        {
            get { return _WhiteboardDisplay; }
            set
            {
                if (_WhiteboardDisplay == value)
                    return;
                _WhiteboardDisplay = value;
                this.OnPropertyChanged(nameof(WhiteboardDisplay));
                this.NotifyOfPropertyChange(() => this.WhiteboardDisplay);
            }
        }

        /// <summary>
        /// Private backing property: raising notification for both names lets bindings to either
        /// the field-style name or IsShowMask refresh.
        /// </summary>
        private bool _IsShowMask
        {
            get
            {
                return _isShowMaskValue;
            }
            set
            {
                if (_isShowMaskValue == value)
                    return;
                _isShowMaskValue = value;
                this.OnPropertyChanged(nameof(IsShowMask));
                this.OnPropertyChanged(nameof(_IsShowMask));
            }
        }

        public bool IsShowMask
        {
            get
            {
                return _IsShowMask;
            }
            set
            {

                // Reads through the getter, which returns _isShowMaskValue, so an unchanged value
                // stops here before the cover window is touched.
                if (IsShowMask == value)
                    return;
                _IsShowMask = value;
                // Pushes the value to the CoverViewModel singleton, so the separate cover window
                // shows or hides its mask in step with this one.
                CoverViewModel.GetInstance().IsShowMask = value;
                this.NotifyOfPropertyChange(() => this.IsShowMask);
                this.OnPropertyChanged(nameof(IsShowMask));

            }
        }

        /// <summary>
        /// 刷新按钮显示/隐藏
        /// </summary>
        public bool RefreshButtonDisplay
        {
            get { return _RefreshButtonDisplay; }
            set
            {
                if (_RefreshButtonDisplay == value)
                    return;
                _RefreshButtonDisplay = value;
                this.OnPropertyChanged(nameof(RefreshButtonDisplay));
                this.NotifyOfPropertyChange(() => this.RefreshButtonDisplay);
            }
        }

        /// <summary>
        /// 锁屏提示显示/隐藏
        /// </summary>
        public bool LockScreenStatusDisplay
        {
            get { return _LockScreenStatusDisplay; }
            set
            {
                if (_LockScreenStatusDisplay == value)
                    return;
                _LockScreenStatusDisplay = value;
                this.OnPropertyChanged(nameof(LockScreenStatusDisplay));
                this.NotifyOfPropertyChange(() => this.LockScreenStatusDisplay);
            }
        }

        /// <summary>
        /// 推流状态提示显示/隐藏
        /// </summary>
        public bool LivingStatusDisplay
        {
            get { return _LivingStatusDisplay; }
            set
            {
                if (_LivingStatusDisplay == value)
                    return;
                _LivingStatusDisplay = value;
                this.OnPropertyChanged(nameof(LivingStatusDisplay));
                this.NotifyOfPropertyChange(() => this.LivingStatusDisplay);
            }
        }


        /// <summary>
        /// Starts true and is cleared by InitLive once class recovery has run, so bindings can show
        /// an initialising state until then.
        /// </summary>
        private bool _IsInit = true;

        /// <summary>
        /// 初始化中
        /// </summary>
        public bool IsInit
        {
            get
            {
                return _IsInit;
            }
            set
            {
                if (_IsInit == value)
                    return;
                _IsInit = value;
                this.OnPropertyChanged(nameof(IsInit));
            }
        }


        /// <summary>
        /// When true, WindowResize returns at once and does no layout work.
        /// </summary>
        private bool _IsStopResize = false;

        /// <summary>
        /// 窗口缩放停止
        /// </summary>
        public bool IsStopResize
        {
            get
            {
                return _IsStopResize;
            }
            set
            {
                if (_IsStopResize == value)
                    return;
                _IsStopResize = value;
                this.OnPropertyChanged(nameof(IsStopResize));
            }
        }

        private string _displayTitle;
        public string displayTitle
        {
            get
            {
                return _displayTitle;
            }
            set
            {
                if (string.Equals(_displayTitle, value, StringComparison.Ordinal))
                    return;
                _displayTitle = value;
                this.OnPropertyChanged(nameof(displayTitle));
                this.NotifyOfPropertyChange(() => this.displayTitle);
            }
        }

        /// <summary>
        /// 调用类型
        /// </summary>
        public InvokeType InvokeType
        {
            // Read-only passthrough to a global in Const; nothing here raises a change for it, so
            // bindings read it once.
            get { return Const.InvokeType; }
        }
        private System.Timers.Timer _timer = new System.Timers.Timer();
        public System.Timers.Timer timer { get => _timer; set { if (Equals(_timer, value)) return; _timer = value; OnPropertyChanged(nameof(timer)); } }

        private WhiteBoardViewModel _WhiteBoard;
        public WhiteBoardViewModel WhiteBoard { get => _WhiteBoard; private set { if (Equals(_WhiteBoard, value)) return; _WhiteBoard = value; OnPropertyChanged(nameof(WhiteBoard)); } }

        private WhiteBoardListViewModel _WhiteBoardList;
        public WhiteBoardListViewModel WhiteBoardList { get => _WhiteBoardList; private set { if (Equals(_WhiteBoardList, value)) return; _WhiteBoardList = value; OnPropertyChanged(nameof(WhiteBoardList)); } }

        /// <summary>
        /// Taken from the MediaControlViewModel singleton, so this property and other users of
        /// GetInstance share one object until the setter replaces it.
        /// </summary>
        private MediaControlViewModel _MediaControl = MediaControlViewModel.GetInstance();
        public MediaControlViewModel MediaControl { get => _MediaControl; set { if (Equals(_MediaControl, value)) return; _MediaControl = value; OnPropertyChanged(nameof(MediaControl)); } }

        /// <summary>
        /// A new CommunicateViewModel is made here; the constructor and InitClass instead call
        /// CommunicateViewModel.GetInstance().
        /// </summary>
        private CommunicateViewModel _CommunicateViewControl = new CommunicateViewModel();
        public CommunicateViewModel CommunicateViewControl { get => _CommunicateViewControl; set { if (Equals(_CommunicateViewControl, value)) return; _CommunicateViewControl = value; OnPropertyChanged(nameof(CommunicateViewControl)); } }

        /// <summary>
        /// The constructor replaces this with an empty list, so it is non-null after construction.
        /// </summary>
        private List<Message> _msgData;
        public List<Message> msgData { get => _msgData; set { if (Equals(msgData, value)) return; _msgData = value; OnPropertyChanged(nameof(msgData)); } }

        /// <summary>
        /// Window operations reach this view model as delegates assigned from outside; each stays
        /// null until set, and invoking an unset one, as InitLive does with CloseWindow, throws
        /// NullReferenceException.
        /// </summary>
        private Func<IntPtr> _GetRecordWnd;
        public Func<IntPtr> GetRecordWnd { get => _GetRecordWnd; set { if (Equals(GetRecordWnd, value)) return; _GetRecordWnd = value; OnPropertyChanged(nameof(GetRecordWnd)); } }

        private Func<IntPtr> _GetMainWnd;
        public Func<IntPtr> GetMainWnd { get => _GetMainWnd; set { if (Equals(GetMainWnd, value)) return; _GetMainWnd = value; OnPropertyChanged(nameof(GetMainWnd)); } }

        private Action<WindowState> _SetWindowState;
        public Action<WindowState> SetWindowState { get => _SetWindowState; set { if (Equals(SetWindowState, value)) return; _SetWindowState = value; OnPropertyChanged(nameof(SetWindowState)); } }

        private Action _CalculateScale;
        public Action CalculateScale { get => _CalculateScale; set { if (Equals(_CalculateScale, value)) return; _CalculateScale = value; OnPropertyChanged(nameof(CalculateScale)); } }

        private Action<string> _CloseWindow;
        public Action<string> CloseWindow { get => _CloseWindow; set { if (Equals(CloseWindow, value)) return; _CloseWindow = value; OnPropertyChanged(nameof(CloseWindow)); } }

        private Action<string> _HideWindow;
        public Action<string> HideWindow { get => _HideWindow; set { if (Equals(HideWindow, value)) return; _HideWindow = value; OnPropertyChanged(nameof(HideWindow)); } }

        private Action _ActiveWindow;
        public Action ActiveWindow { get => _ActiveWindow; set { if (Equals(_ActiveWindow, value)) return; _ActiveWindow = value; OnPropertyChanged(nameof(ActiveWindow)); } }

        #region 定义单例对象和构造
        /// <summary>
        /// 获取单例
        /// </summary>
        public static MainViewModel GetInstance(IWindowManager windowManager = null)
        {
            // On the first call the instance is built inside the lock with the given manager and
            // returned at once, so the later replacement of windowManager only runs on subsequent
            // calls.
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new MainViewModel(windowManager);
                    return instance;
                }
            }
            // A null argument leaves the stored manager alone, so callers may call GetInstance()
            // without losing the one set earlier.
            if (windowManager != null)
            {
                instance.windowManager = windowManager;
            }
            return instance;
        }

        /// <summary>
        /// 构造
        /// </summary>
        public MainViewModel(IWindowManager windowManager = null)
        {
            // The manager is stored before InitUserControl runs, because that method hands
            // windowManager to WhiteBoardViewModel.GetInstance.
            if (windowManager != null)
            {
                this.windowManager = windowManager;
            }
            CommunicateViewModel.GetInstance().InitUserList();
            msgData = new List<Message>();
            InitUserControl();
        }

        /// <summary>
        /// The whiteboard view model is always created, but the whiteboard list only when the
        /// WebInvoke permission is present; without it WhiteBoardList stays null.
        /// </summary>
        public void InitUserControl()
        {
            WhiteBoard = WhiteBoardViewModel.GetInstance(windowManager);

            if (PermissionExtend.HasPermission(Const.PermissionList, PermissionType.WebInvoke))
            {
                WhiteBoardList = WhiteBoardListViewModel.GetInstance();
            }

            // Registers this view model's StopTopicAnswer and StopVote as the handlers CommonBLL
            // invokes, replacing any handlers set before.
            CommonBLL.GetInstance().StopTopicAnswerAction = new Action<string,string>(this.StopTopicAnswer);
            CommonBLL.GetInstance().StopVoteAction = new Action<string, string>(this.StopVote);

        }

        /// <summary>
        /// Positions the cover window before showing it, then rescales the main view; windowManager
        /// must already be set or ShowWindow throws.
        /// </summary>
        public void MainViewLoaded()
        {
            CoverView.GetInstance().SetWindowPosition();
            windowManager.ShowWindow(CoverViewModel.GetInstance(windowManager));
            MainView.GetInstance().CalculateScale();
            // The oral package list is fetched on a thread-pool thread so loading the view does
            // not wait for it.
            Task.Run(() =>
            {
                ExamViewModel.GetInstance().GetOralPackageList();
            });
        }

        /// <summary>
        /// Start-up order matters: the whiteboard is initialised before its video handle is passed
        /// to PocketPlayerManager, and CloseWindow needs its delegate already assigned.
        /// </summary>
        public void InitLive()
        {
            WhiteBoardViewModel.GetInstance().InitWhiteBoard();
            PocketPlayerManager.Init(WhiteBoardView.GetInstance().GetVideoInfo().Handle);
            CloseWindow("MessageWindow");
            InitClass();
            // Only the client whose instance name is "CaltaToAsistanceClient" queries living-room
            // status and shows the refresh button.
            if (Const.InstanceName == "CaltaToAsistanceClient")
            {
                InitLivingRoomStatus();
                RefreshButtonDisplay = true;
            }
            RecoverCallOver();
            RecoveryLightMSC();
            // Cleared only after call-over and light state are recovered, so anything bound to
            // IsInit still sees initialisation during those steps.
            IsInit = false;
            WhiteBoardViewModel.GetInstance().InitClassInfoByStatus();
            InteractionViewModel.GetInstance().RefreshStatus();
            WhiteBoardViewModel.GetInstance().SetRecordStatus(AppStatus.RecordStatus);
            MainView.GetInstance().Title = RoomInfo.RoomName;

            MediaListViewModel.GetInstance().UpdateMediaListFromCache();

            HideLauncherWindow();
            HideLauncherCover();
            openSystemHardCheck();
            EnterRoom();
            CoverViewModel.GetInstance().InitBrowser();

            // WhiteBoard is set in InitUserControl, so this block normally runs; it sizes the
            // whiteboard before showing it.
            if (WhiteBoard != null)
            {
                WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                WhiteBoardView.GetInstance().ShowWhiteBoard();
            }
            // Marks live start-up done; the login window is closed and the mask hidden here only
            // when the board list has already finished, otherwise the mask stays shown.
            RoomInfo.RoomState.IsLiveInit = true;
            if (RoomInfo.RoomState.IsBoardListInit)
            {
                LoginViewModel.GetInstance().RequestClose();
                IsShowMask = false;
            }
            // Player type 1 starts screen capture of the whiteboard window and warns that H5
            // listeners cannot use answer cards, quizzes, mic linking or sign-in.
            if (RoomInfo.RoomPlayerType == 1)
            {
                SdkManager.StartScreenCapture(WhiteBoardView.GetInstance().GetWhiteboardInfo().Handle);
                ShowAlert("本节课已开启H5听课模式，H5听课的学生将无法使用答题卡、测验题、连麦、签到等互动功能", null);
            }
            LessionInfoViewModel.GetInstance().RoomNameInfo = RoomInfo.RoomName;
            AiStudyPanelViewModel.GetInstance().InitAiStudyPanel();
            // Voting is shown as in progress only when the room's vote status is exactly "doing".
            InteractionViewModel.GetInstance().IsVoting = (RoomInfo.voteStatus == "doing");
            InteractionViewModel.GetInstance().NotifyConnectStatus();
            IMManager.SendCloseAllConnectMsg();
            RedPacketViewModel.GetInstance().InitSmallClassList();
            UserActionManager.EnterRoomSuccess();
            WhiteBoardViewModel.GetInstance().SetBottomPanel();

            #region 资源预警监控
            // Registers one callback: a warning shows a closeable toast keyed by the "资源预警" title,
            // and a cleared warning closes that same toast by the same key.
            ResourceMonitor.RegistWarning((isShowWarning, errMsg) =>
            {
                if (isShowWarning)
                {
                    MainViewModel.GetInstance().ShowCloseableToast(errMsg, "资源预警");
                }
                else
                {
                    MainViewModel.GetInstance().CloseCloseableToast("资源预警");
                }
            });
            #endregion
        }
        /// <summary>
        /// Runs on the dispatcher because it opens windows; the key is written before the prompt is
        /// shown, so the prompt appears once even if the user picks the cancel button.
        /// </summary>
        public void openSystemHardCheck()
        {
            DispatcherManager.BeginInvoke(delegate
            {
                if (string.IsNullOrEmpty(IniHelper.Ini_Read("AppisFirstOpen", "Open")))
                {
                    IniHelper.Ini_Write("AppisFirstOpen", "Open", "true");
                    Action okevent = new Action(() =>
                    {
                        MicDetectiveViewModel _deviceCheckViewModel = MicDetectiveViewModel.GetInstance();
                        // Falls back to the singleton's manager, which the same instance may
                        // already hold.
                        if (windowManager == null)
                        {
                            windowManager = MainViewModel.GetInstance().windowManager;
                        }
                        windowManager.ShowWindow(_deviceCheckViewModel);
                    });
                    var msgy = new MessageViewModel(new MessageBoxInfo
                    {
                        MessageType = MessageType.Confirm,
                        ShowText = "为保障稳定良好的授课体验，请花一分钟的时间，检测一下设备是否正常运行",
                        OkText = "立即检测",
                        CancelText = "暂不检测",
                        Opcity = 0,
                        Width = 400,
                        Height = 200
                    });
                    // Appends to any existing OkEvent handlers, so confirming opens the
                    // MicDetectiveViewModel device check window.
                    msgy.OkEvent = msgy.OkEvent + okevent;
                    windowManager.ShowWindow(msgy);
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// 初始化直播间显示状态
        /// </summary>
        public void InitLivingRoomStatus()
        {
            // Results arrive in a callback; for each key present, an exact match (101 under "1",
            // 1101 under "11") sets its flag and any other value clears it, while a missing key
            // leaves the flag as it was.
            HttpRequest.getLivingRoomStatus((livingStatus) =>
            {
                if(livingStatus.ContainsKey("1"))
                {
                    if(livingStatus["1"] == 101)
                    {
                        LivingStatusDisplay = true;
                    }
                    else
                    {
                        LivingStatusDisplay = false;
                    }
                }
                if (livingStatus.ContainsKey("11"))
                {
                    if (livingStatus["11"] == 1101)
                    {
                        LockScreenStatusDisplay = true;
                    }
                    else
                    {
                        LockScreenStatusDisplay = false;
                    }
                }
            });
        }

        public void InitClass()
        {
            // Role setup, the "STREAM" status report, heartbeat, user list and message history run
            // on a background task; nothing here waits for it, so the interaction setup below may
            // finish first.
            Task task = new Task(() =>
            {
                InitSettingByRole();
                HttpRequest.SendClassStatus("STREAM", null, null);
                LiveHeartbeat();
                /// 用户列表
                CommunicateViewModel.GetInstance().SetUserList();
                /// 初始化聊天记录
                CommunicateViewModel.GetInstance().InitMessageList();
            });
            task.Start();

            // The room's setting is no click: the switch's 3-s throttle from its creation lets it through.
            InteractionViewModel.GetInstance().LastSwitchMicTime = DateTime.MinValue;
            // Mic and lock-screen state are copied from RoomInfo; LockScreen gets the text for
            // "lock screen on" or "lock screen off" before the UI is refreshed.
            InteractionViewModel.GetInstance().IsAllowMic = RoomInfo.IsAllowLinkMic;
            InteractionViewModel.GetInstance().LockScreen = RoomInfo.IsLockScreen ? "开启锁屏" : "关闭锁屏";
            InteractionViewModel.GetInstance().UpdateLockScreenUI();
            // The record window handle is passed to the SDK as a 32-bit integer via
            // IntPtr.ToInt32.
            SdkManager.SetVideoParam(MainView.GetInstance().GetRecordWnd().ToInt32());
        }
        public void InitSettingByRole()
        {
            // Only TEACHER and ASSISTANT have actions; any other role value does nothing.
            switch (Const.Role)
            {
                case "TEACHER":
                    EnableCustomVideoCapture(true);
                    ReportRuntimeInfo();
                    break;
                case "ASSISTANT":
                    // The small-class request is asynchronous; a null result is ignored, and
                    // small-class mode starts only when the flag is true and at least one class
                    // exists, the first one becoming active and naming the discussion tab.
                    HttpRequest.getSmallClassInfo(
                    retData =>
                    {
                        if (retData == null)
                            return;
                        if (retData["smallClass"] && ClassInfo.SmallClassList.Count > 0)
                        {
                            CommunicateViewModel.GetInstance().DiscussTabTitle = string.Format("讨论({0})", ClassInfo.SmallClassList.FirstOrDefault().ClassName);
                            CommunicateViewModel.GetInstance().SmallClassMode = true;
                            CommunicateViewModel.GetInstance().SmallClassList = ClassInfo.SmallClassList;
                            CommunicateViewModel.GetInstance().ActiveSmallClass = ClassInfo.SmallClassList.FirstOrDefault();
                        }
                    });
                    break;
            }
        }

        #endregion

        #region 系统事件
        /// <summary>
        /// async void event handler: each size change starts its own run, so several quick resizes
        /// each call SetTabWith about one second after their own event.
        /// </summary>
        public async void WindowResize(object sender, SizeChangedEventArgs e)
        {
            /// 进入房间流程时不执行
            if (IsStopResize || RoomInfo.RoomState.IsEnteringRoom)
                return;
            /// 设置摄像头位置
            CoverView.GetInstance().SetWindowPosition();
            // The whiteboard is resized before the scale is recalculated, the same order InitLive
            // uses.
            if (WhiteBoard != null)
            {
                WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
            }
            MainView.GetInstance().CalculateScale();
            await Task.Delay(1000);
            // Calls WhiteBoardListViewModel.GetInstance() directly, even though InitUserControl
            // sets WhiteBoardList only when the WebInvoke permission is present.
            WhiteBoardListViewModel.GetInstance().SetTabWith();
        }
        #endregion

    }
}
