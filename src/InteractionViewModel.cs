/*
 * Backs the classroom interaction toolbar. Each toggle keeps its state in RoomInfo or ConnectInfo,
 * forwards the change to SdkManager, HttpRequest or IMManager, and raises change notifications so
 * bound controls follow. Click handlers open other view models' windows or point their H5 views at
 * addresses built from room data. Many properties come in pairs, where the public setter writes
 * through a private one that notifies under both names. Timed steps wait on TimerHelper and then
 * run through DispatcherManager.BeginInvoke, and the paper, vote and mic actions ignore repeats
 * within three seconds.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using static CaltaTo.Model.Const;
using CaltaTo.Utils.Logger;
using Sentry;
using Stylet;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace CaltaTo.Pages
{
    public class InteractionViewModel : Screen
    {
        /// <summary>
        /// Holds the shared instance. Both GetInstance and the constructor write it, so GetInstance
        /// returns whichever instance was constructed last.
        /// </summary>
        private static InteractionViewModel _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// Creates an instance under _Lock only while none exists; once one is set, later calls
        /// return it without taking the lock.
        /// </summary>
        public static InteractionViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new InteractionViewModel();
                }

            }
            return _instance;
        }

        public InteractionViewModel()
        {     
            // Assigning here makes an instance built by any caller the shared one, replacing any
            // earlier instance.
            _instance = this;
            // A stop of sharing raised by the SDK ends sharing as the tool's close does; the stop
            // that CloseScreenCapture itself asks for arrives when IsScreenCapture is already off.
            SdkManager.OnStopScreenCaptureStoped = () =>
            {
                if (IsScreenCapture)
                {
                    CloseScreenCapture();
                }
            };
        }

        public void Loaded(object sender, EventArgs e)
        {

            #region 如果有考卷，初始化考卷
            // A room that already holds an answer sheet starts in answering mode; SetTestPaper
            // reads IsAnswering and refuses to publish a paper while it is set.
            if (RoomInfo.Answersheet != null)
            {
                IsAnswering = true;
                AnswersheetViewModel answersheetViewmodel = AnswersheetViewModel.GetInstance();
                
            }
            #endregion

            #region 如果有试卷，初始化试卷
            // A loaded test paper sets IsTestPaperAnswering, which makes SetAnswersheet refuse and
            // makes SetTestPaper add isFinish=0.
            if (RoomInfo.TestPaper != null)
            {
                //初始化当前的试卷
                IsTestPaperAnswering = true;
                TestPaperViewModel testPaperViewModel = TestPaperViewModel.GetInstance();
            }
            #endregion
        }


        /// <summary>
        /// 当前摄像头名字
        /// </summary>
        private string _CurrentCameraName;
        public string CurrentCameraName
        {
            get { return _CurrentCameraName; }
            set
            {              if (string.Equals(_CurrentCameraName, value))
                {
                    return;
                }
              // An unchanged name returns early and raises nothing; a new one calls both
              // OnPropertyChanged and NotifyOfPropertyChange, as most setters here do.
              _CurrentCameraName = value; OnPropertyChanged("CurrentCameraName"); NotifyOfPropertyChange(() => CurrentCameraName);
            }
        }

        /// <summary>
        /// 互动声音的状态
        /// </summary>
        private string _interactVoiceStatus = "";
        /// <summary>
        /// Stores the text and notifies under both the public and the private name; an equal value
        /// returns before any notification.
        /// </summary>
        private string _InteractVoiceStatus
        {
            get { return _interactVoiceStatus; }
            set
            {
                if (string.Equals(_interactVoiceStatus, value))
                {
                    return;
                }

                _interactVoiceStatus = value; OnPropertyChanged("InteractVoiceStatus"); OnPropertyChanged("_InteractVoiceStatus");
            }
        }


        public string InteractVoiceStatus
        {
            get { return _InteractVoiceStatus; }
            set
            {
                if (_InteractVoiceStatus != value)
                {
                    _InteractVoiceStatus = value; NotifyOfPropertyChange(() => InteractVoiceStatus);
                }

                // Runs even when the value is unchanged, so a second click of the same tool, which
                // writes the same status again, still calls OnPropertyChanged for
                // InteractVoiceStatus.
                OnPropertyChanged("InteractVoiceStatus");
            }
        }


        /// <summary>
        /// 点击上黑板的事件
        /// </summary>
        public void ClickBlackBoard()
        {
            // Reports the click first, then sets the status text to the enum name "Blackboard",
            // then plays the sound.
            UserActionManager.ClickInteractTools(InteractType.Blackboard);
            InteractVoiceStatus = InteractType.Blackboard.ToString();

            // 播放上黑板的音频
            PlayInteractAudio("Resources\\ClickBlackBoard.wav");
        }

        /// <summary>
        /// 点击掌声的事件
        /// </summary>
        public void ClickApplause()
        {
            // Same order as ClickBlackBoard: report, status "Applause", then audio.
            UserActionManager.ClickInteractTools(InteractType.Applause);
            InteractVoiceStatus = InteractType.Applause.ToString();

            // 播放掌声的音频
            PlayInteractAudio("Resources\\Applause.wav");
        }

        /// <summary>
        /// 播放程序目录下的互动音频
        /// </summary>
        private void PlayInteractAudio(string relativePath)
        {
            // With a base directory of C:\App\ and "Resources\Applause.wav", this gives
            // C:\App\Resources\Applause.wav, whose directory is C:\App\Resources.
            string audioPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
            string audioDirectory = Path.GetDirectoryName(audioPath);
            // Name starts as the path with the directory text removed, which leaves a separator in
            // front: "\Applause.wav". Id and Type are passed as fixed values.
            var mediaFile = new MediaFile
            {
                Name = audioPath.Replace(audioDirectory, string.Empty),
                Id = 100,
                Path = audioPath,
                Type = 1,
                RoomId = RoomInfo.RoomNo.ToInt32()
            };
            // Extension is the text after the last dot: "\Applause.wav" splits into "\Applause"
            // and "wav". A name without a dot yields the whole name.
            mediaFile.Extension = mediaFile.Name.Split('.').LastOrDefault();
            mediaFile.Extension = mediaFile.Extension.ToLower();
            // Strips the separator left by the Replace above, so "\Applause.wav" becomes
            // "Applause.wav". Substring(0, 1) needs Name to be non-empty.
            if (mediaFile.Name.Substring(0, 1) == "\\")
            {
                mediaFile.Name = mediaFile.Name.Substring(1, mediaFile.Name.Length - 1);
            }

            // The status callback is empty, so playback results are not acted on here.
            PocketPlayerManager.PlayAudio(mediaFile, status => { });
        }

        private bool _isCallOver;
        /// <summary>
        /// True while a roll call runs; SettingCallOver and CallOver both branch on it.
        /// </summary>
        public bool isCallOver
        {
            get { return _isCallOver; }
            set
            {              
                    if (_isCallOver == value)
                    {
                        return;
                    }
                    _isCallOver = value; OnPropertyChanged("isCallOver"); NotifyOfPropertyChange(() => isCallOver);
               
            }
        }
        /// <summary>
        /// 锁屏的状态
        /// </summary>
        private string _lockScreen = "关闭锁屏";
        /// <summary>
        /// Lock-screen label, starting at the closed text. IsLockScreen rewrites it on each change.
        /// </summary>
        private string _LockScreen
        {
            get { return _lockScreen; }
            set
            {
                if (string.Equals(_lockScreen, value))
                {
                    return;
                }

                _lockScreen = value; OnPropertyChanged("LockScreen"); OnPropertyChanged("_LockScreen");
            }
        }


        public string LockScreen
        {
            get { return _LockScreen; }
            set
            {
                // Compares through the getter, so a value equal to the current label returns
                // before either notification.
                if (string.Equals(LockScreen, value))
                {
                    return;
                }

                _LockScreen = value; NotifyOfPropertyChange(() => LockScreen);
                OnPropertyChanged("LockScreen");
            }
        }

        /// <summary>
        /// 开启系统声音状态
        /// </summary>
        private string _openSystemLoopBack = "关闭系统声音";
        private string _OpenSystemLoopBack
        {
            get { return _openSystemLoopBack; }
            set
            {
                if (string.Equals(_openSystemLoopBack, value))
                {
                    return;
                }

                _openSystemLoopBack = value; OnPropertyChanged("OpenSystemLoopBack"); OnPropertyChanged("_OpenSystemLoopBack");
            }
        }

        public string OpenSystemLoopBack
        {
            get { return _OpenSystemLoopBack; }
            set
            {
                if (string.Equals(OpenSystemLoopBack, value))
                {
                    return;
                }

                _OpenSystemLoopBack = value; NotifyOfPropertyChange(() => OpenSystemLoopBack);
                OnPropertyChanged("OpenSystemLoopBack");
            }
        }
        /// <summary>
        /// The flag lives in RoomInfo rather than this instance. A change stores it, updates the
        /// label, then asks SdkManager to switch system-audio loopback to match.
        /// </summary>
        public bool IsOpenSystemLoopBack
        {
            get { return RoomInfo.IsOpenSystemLoopBack; }
            set
            {
                if (IsOpenSystemLoopBack == value)
                {
                    return;
                }
                RoomInfo.IsOpenSystemLoopBack = value;
                OpenSystemLoopBack = value ? "开启系统声音" : "关闭系统声音";
                SdkManager.ToggleSystemAudioLoopback(value);
                OnPropertyChanged("IsOpenSystemLoopBack");
            }
        }

        /// <summary>
        /// During a roll call the button acts as CallOver, which expands the running roll call;
        /// otherwise it opens the roll-call settings window first.
        /// </summary>
        public void SettingCallOver()
        {
            if (isCallOver)
            {
                CallOver();
            }
            else
            {
                MainViewModel.GetInstance().windowManager.ShowWindow(SettingCalloverViewModel.GetInstance());
            }
        }
        /// <summary>  
        /// 开启关闭点名
        /// </summary>  
        public void CallOver()
        {
            // A running roll call is expanded and re-applied, not restarted.
            if (isCallOver)
            {
                CalloverPopViewModel.GetInstance().ExpandCallOverInfo();
                CallOverViewModel.GetInstance().SetCallOver();
            }
            else
            {
                // For RoomPlayerType 1 the teacher must confirm first, since the prompt warns that
                // H5 students cannot take part. The roll call starts only from the confirm
                // callback.
                if(RoomInfo.RoomPlayerType == 1)
                {
                    MainViewModel.GetInstance().ShowConfirm("当前课堂有H5听课学生，将不能参与点名，是否继续", () =>
                    {
                        // More than 60 seconds after the previous roll call, the old detail window
                        // is closed and the full not-signed-up list is hidden. For example, 45 s
                        // after keeps them and 90 s after clears them.
                        if((DateTime.Now - CalloverPopViewModel.GetInstance().callOverBtn.PrevCallOverTime).TotalSeconds > 60)
                        {
                            CalloverDetailViewModel.GetInstance().CloseWindow();
                            CallOverViewModel.GetInstance().isShowAllNotSignupList = false;
                        }
                                               
                        CalloverPopViewModel.GetInstance().CallOver();                       
                    }, null, "", 300, "是", "否", true);
                }
                else
                {
                    // The same 60-second rule as the confirmed path, run directly when no
                    // confirmation is needed.
                    if ((DateTime.Now - CalloverPopViewModel.GetInstance().callOverBtn.PrevCallOverTime).TotalSeconds > 60)
                    {
                        CalloverDetailViewModel.GetInstance().CloseWindow();
                        CallOverViewModel.GetInstance().isShowAllNotSignupList = false;
                    }
                    CalloverPopViewModel.GetInstance().CallOver();
                }               
            }
        }
        /// <summary>
        /// 摄像头翻转
        /// </summary>
        public void SwitchCamera()
        {
        }

        /// <summary>
        /// Backed by RoomInfo.IsLockScreen. A change stores the flag, updates the label, and then
        /// calls HttpRequest.LockScreenAll with the new value.
        /// </summary>
        public bool IsLockScreen
        {
            get { return RoomInfo.IsLockScreen; }
            set
            {
                if (IsLockScreen == value)
                {
                    return;
                } 
                    
                RoomInfo.IsLockScreen = value;
                LockScreen = value ? "开启锁屏" : "关闭锁屏";
                HttpRequest.LockScreenAll(value);
                OnPropertyChanged("IsLockScreen");
            }
        }
        /// <summary>
        /// 解决菜单选中时重复执行IsScreenCapture方法问题,通知UI更新
        /// </summary>
        public void UpdateLockScreenUI()
        {
            //解决右键菜单执行2次，IsChecked属性搞的鬼，无需再处理，保证同时只能执行一次。
            NotifyOfPropertyChange(() => IsLockScreen);
        }

        /// <summary>
        /// Answer-sheet running flag. SetAnswersheet uses it to decide whether to reset the sheet,
        /// and SetTestPaper refuses to publish while it is set.
        /// </summary>
        private bool _IsAnswering;
        public bool IsAnswering
        {
            get { return _IsAnswering; }
            set
            {
                if (_IsAnswering == value)
                {
                    return;
                }

                _IsAnswering = value;
                OnPropertyChanged("IsAnswering");
            }
        }

        /// <summary>
        /// mm:ss text derived from AnswersheetPublishedTime; it is empty when that time is zero.
        /// </summary>
        private string _AnswersheetPublishedTimeStr;
        public string AnswersheetPublishedTimeStr
        {
            get { return _AnswersheetPublishedTimeStr; }
            set
            {
                if (string.Equals(_AnswersheetPublishedTimeStr, value))
                {
                    return;
                }

                _AnswersheetPublishedTimeStr = value; OnPropertyChanged("AnswersheetPublishedTimeStr");
            }
        }


        private int __AnswersheetPublishedTime;
        /// <summary>
        /// Notifies under both the public and the private name, like the other private wrappers.
        /// </summary>
        private int _AnswersheetPublishedTime
        {
            get { return __AnswersheetPublishedTime; }
            set
            {
                if (__AnswersheetPublishedTime == value)
                {
                    return;
                }

                __AnswersheetPublishedTime = value;
                OnPropertyChanged("AnswersheetPublishedTime");
                OnPropertyChanged("_AnswersheetPublishedTime");
            }
        }

        public int AnswersheetPublishedTime
        {
            get { return _AnswersheetPublishedTime; }
            set
            {
                if (AnswersheetPublishedTime == value)
                {
                    return;
                }
                //发布了才有时间进度
                if (value != 0)
                {
                    _AnswersheetPublishedTime = value;
                    // Value is seconds, and Minutes and Seconds are each padded to two digits: 125
                    // gives "02:05". Hours are not part of the text, so 3725 also gives "02:05".
                    TimeSpan remaining = TimeSpan.FromSeconds(value);
                    AnswersheetPublishedTimeStr = $"{remaining.Minutes.ToString().PadLeft(2, '0')}:{remaining.Seconds.ToString().PadLeft(2, '0')}";
                }
                else
                {
                    // Zero means the sheet is not published, so the countdown text is cleared.
                    AnswersheetPublishedTimeStr = "";
                }



                OnPropertyChanged("AnswersheetPublishedTime");

            }
        }
        public void SetAnswersheet()
        {
            // An answer sheet cannot be opened while a test paper is being answered; the alert
            // tells the teacher to end the paper first.
            if (IsTestPaperAnswering)
            {
                MainViewModel.GetInstance().ShowAlert("当前有试卷正在答题中，请先结束试卷再发布答题卡");
                return;
            }
            var answersheetViewmodel = AnswersheetViewModel.GetInstance();
            if (!IsAnswering)
            {
                //避免修改时间后未发布，下一次发布时时间直接写入的问题
                AnswersheetViewModel.GetInstance().AnswersheetStatus = AnswersheetStatus.InEditing;
                AnswersheetViewModel.GetInstance().ClearAnswersheet();
                //修改Z-Index为其他的窗口允许在此窗口之上显示
                AnswersheetView.GetInstance().Topmost = true;
                AnswersheetView.GetInstance().Topmost = false;
            }

            // Opens the window whether or not answering runs, so a running sheet is shown as it
            // is. Setting Topmost and then clearing it brings the window forward without leaving
            // it pinned above others.
            MainViewModel.GetInstance().windowManager.ShowWindow(answersheetViewmodel);
            AnswersheetView.GetInstance().Topmost = true;
            AnswersheetView.GetInstance().Topmost = false;
        }

        /// <summary>
        /// 是否有考卷在答题中
        /// </summary>
        private bool _isTestPaperAnswering;

        /// <summary>
        /// Public despite the underscore. It stores the flag and notifies under both names, while
        /// IsTestPaperAnswering is the wrapper the other code uses.
        /// </summary>
        public bool _IsTestPaperAnswering
        {
            get { return _isTestPaperAnswering; }
            set
            {
                if (_isTestPaperAnswering == value)
                {
                    return;
                }

                _isTestPaperAnswering = value;
                OnPropertyChanged("IsTestPaperAnswering");
                OnPropertyChanged("_IsTestPaperAnswering");
            }
        }
        public bool IsTestPaperAnswering
        {
            get { return _IsTestPaperAnswering; }
            set
            {
                if (IsTestPaperAnswering == value)
                {
                    return;
                }

                _IsTestPaperAnswering = value; NotifyOfPropertyChange(() => IsTestPaperAnswering);
                OnPropertyChanged("IsTestPaperAnswering");
            }
        }
        private string _TestPaperPublishedTimeStr;
        public string TestPaperPublishedTimeStr
        {
            get { return _TestPaperPublishedTimeStr; }
            set
            {
                if (string.Equals(_TestPaperPublishedTimeStr, value))
                {
                    return;
                }

                _TestPaperPublishedTimeStr = value; OnPropertyChanged("TestPaperPublishedTimeStr");
            }
        }

        private int __TestPaperPublishedTime;
        private int _TestPaperPublishedTime
        {
            get { return __TestPaperPublishedTime; }
            set
            {
                if (__TestPaperPublishedTime == value)
                {
                    return;
                }

                __TestPaperPublishedTime = value;
                OnPropertyChanged("TestPaperPublishedTime");
                OnPropertyChanged("_TestPaperPublishedTime");
            }
        }

        /// <summary>
        /// The mm:ss text is built from value before it is stored. Zero clears the text and is
        /// stored too, so the getter reads 0 afterwards.
        /// </summary>
        public int TestPaperPublishedTime
        {
            get { return _TestPaperPublishedTime; }
            set
            {
                if (TestPaperPublishedTime == value)
                {
                    return;
                }
                //开始后才有时间进度
                if (value != 0)
                {
                    // For example, 90 seconds gives "01:30", and 605 gives "10:05".
                    TimeSpan remaining = TimeSpan.FromSeconds(value);
                    TestPaperPublishedTimeStr = $"{remaining.Minutes.ToString().PadLeft(2, '0')}:{remaining.Seconds.ToString().PadLeft(2, '0')}";
                }
                else
                {
                    TestPaperPublishedTimeStr = "";
                }
                _TestPaperPublishedTime = value;
                OnPropertyChanged("TestPaperPublishedTime");
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances. It starts at DateTime.MinValue, so the first
        /// SetTestPaper call is never throttled.
        /// </summary>
        private static DateTime lastExecTime { get; set; }
        public void SetTestPaper()
        {
            // Calls within three seconds of the last accepted one are dropped. For example, after
            // a call accepted at 0 s, a call at 2.5 s returns, while one at exactly 3 s goes
            // through.
            TimeSpan timeSpan = DateTime.Now - lastExecTime;
            if (timeSpan.TotalSeconds < 3)
            {
                return;
            }
            lastExecTime = DateTime.Now;
            
            // The stamp is taken before this check, so a refused call still blocks further calls
            // for three seconds.
            if (IsAnswering)
            {
                MainViewModel.GetInstance().ShowAlert("当前有答题卡正在答题中，请先结束答题卡再发布试卷");
                return;
            }
            
            //发布后，就不能再编辑了
            //显示h5页面
            var paper = TestPaperAccesser.GetTestPaperInfo(RoomInfo.RoomNo.ToInt32());
            // An empty paper string loads the plain test-paper page with no flags added.
            if (string.IsNullOrEmpty(paper))
            {
                TestPaperViewModel.GetInstance().SetAdress(H5Resources.TestPaper);
                return;
            }
                
            
            // isFinish is 0 while IsTestPaperAnswering is set and 1 otherwise.
            if (IsTestPaperAnswering)
            {
                paper += "&isFinish=0";
            }
            else
            {
                paper += "&isFinish=1";
            }
            // time is added only when the text "time" appears nowhere in the string. For example,
            // "...?id=7" while answering with 90 seconds becomes "...?id=7&isFinish=0&time=90".
            // The appended "&" parameters need paper to already carry a query string.
            if (!paper.Contains("time"))
            {
                paper = paper + "&time=" + TestPaperPublishedTime.ToString();
            }
            
            TestPaperViewModel.GetInstance().SetAdress(paper);
        }

        /// <summary>
        /// Voting flag. StudentVoteClicked opens the vote page with voteId when it is set, and the
        /// start page when it is not.
        /// </summary>
        private bool _IsVoting;
        public bool IsVoting
        {
            get { return _IsVoting; }
            set
            {
                if (_IsVoting == value)
                {
                    return;
                }
                _IsVoting = value;
                OnPropertyChanged("IsVoting");
            }
        }
        /// <summary>
        /// A throttle stamp kept apart from the paper one, so a recent SetTestPaper does not block
        /// a vote click.
        /// </summary>
        private static DateTime votelastExecTime { get; set; }
        public void StudentVoteClicked()
        {
            TimeSpan timeSpan = DateTime.Now - votelastExecTime;
            if (timeSpan.TotalSeconds < 3)
            {
                return;
            }
            votelastExecTime = DateTime.Now;

            // While the vote view model is active the click does nothing, but the three-second
            // stamp has already been updated by then.
            if (VoteViewModel.GetInstance().IsActive)
            {
                return;
            }

            if (IsVoting)
            {
                // The current RoomInfo.voteId is passed as the voteId query parameter.
                string url = H5Resources.StudentVote + "?voteId=" + RoomInfo.voteId;
                VoteView.GetInstance().SetAdress(url);
            }
            else
            {
                VoteView.GetInstance().SetAdress(H5Resources.StudentStartVote);
            }
        }

        private bool _isScreenCapture;

        private bool _IsScreenCapture
        {
            get { return _isScreenCapture; }
            set
            {
                if (_isScreenCapture == value)
                {
                    return;
                }

                _isScreenCapture = value; OnPropertyChanged("IsScreenCapture"); OnPropertyChanged("_IsScreenCapture");
            }
        }

        /// <summary>
        /// SwitchScreenCapture sets this true after its delayed start, and CloseScreenCapture sets
        /// it false; the SDK stop callback in the constructor reads it.
        /// </summary>
        public bool IsScreenCapture
        {
            get { return _IsScreenCapture; }
            set
            {
                if (IsScreenCapture == value)
                {
                    return;
                }

                _IsScreenCapture = value; NotifyOfPropertyChange(() => IsScreenCapture);
                OnPropertyChanged("IsScreenCapture");
            }
        }

        /// <summary>
        /// 开启关闭投屏
        /// </summary>
        public void SwitchScreenCapture()
        {
            // Only starts sharing. While sharing is on the click returns, and stopping is done by
            // CloseScreenCapture.
            if (IsScreenCapture)
            {
                return;
            }

            //*为了统一现有投屏管理功能，开启投屏是通过本地捕获当前屏幕，但是由于跟媒体音视频共享机制不一样，导致视频在投屏状态播放报错退出
            if (PocketPlayerManager.PlayStatus == MediaPlayerStatus.Pause || PocketPlayerManager.PlayStatus == MediaPlayerStatus.Playing)
            {
                // Sharing is refused while media plays or is paused, and the toast closes itself
                // after three seconds.
                MainViewModel.GetInstance().ShowCloseableToast("开启屏幕共享失败，播放多媒体时不支持该功能!", "屏幕共享提醒Interaction");
                TimerHelper.SetTimeOut(3, () =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {

                        // The key must match the one given to ShowCloseableToast above, or this
                        // toast stays open.
                        MainViewModel.GetInstance().CloseCloseableToast("屏幕共享提醒Interaction");

                    });
                });
                return;
            }
           
           
            // The substream is cleared first. The tool window and capture start one second later
            // through DispatcherManager.BeginInvoke, and the flag is set only when that deferred
            // work runs.
            SdkManager.clearSubstream();
            TimerHelper.SetTimeOut(1, () =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    //*这里弹出提示显示单屏幕屏幕共享
                    MainViewModel.GetInstance().windowManager.ShowWindow(ScreenCaptureToolViewModel.GetInstance());
                    // Passes 0 for the normal start, whereas CloseScreenCapture passes the
                    // whiteboard's window handle.
                    SdkManager.StartScreenCapture(0);
                    IsScreenCapture = true;
                });
            });
        }
        /// <summary>
        /// 关闭屏幕投屏
        /// </summary>
        public void CloseScreenCapture()
        {
            // Teardown order is: close the tool window, stop SDK capture, clear the flag. These
            // steps run at once, while any restart waits one second.
            ScreenCaptureToolViewModel.GetInstance().CloseWindow();
            SdkManager.StopScreenCapture();
            IsScreenCapture = false;

            TimerHelper.SetTimeOut(1, () =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    // For RoomPlayerType 1, the same type that needs the roll-call confirmation,
                    // capture is restarted on the whiteboard window's handle after the delay.
                    if (RoomInfo.RoomPlayerType == 1)
                    {
                        SdkManager.StartScreenCapture(WhiteBoardView.GetInstance().GetWhiteboardInfo().Handle);
                    }
                });
            });
        }
        /// <summary>
        /// 允许连麦
        /// </summary>
        private string _allowMicText = "允许要麦";
        private string _AllowMicText
        {
            get { return _allowMicText; }
            set
            {
                if (string.Equals(_allowMicText, value))
                {
                    return;
                }

                _allowMicText = value; OnPropertyChanged("AllowMicText"); OnPropertyChanged("_AllowMicText");
            }
        }


        public string AllowMicText
        {
            get { return _AllowMicText; }
            set
            {
                if (string.Equals(AllowMicText, value))
                {
                    return;
                }

                _AllowMicText = value; NotifyOfPropertyChange(() => AllowMicText);
                OnPropertyChanged("AllowMicText");
            }
        }
        /// <summary>
        /// Re-raises IsAllowMic so bindings pick up a ConnectInfo.IsAllowConnect change that was
        /// made without going through the setter.
        /// </summary>
        public void NotifyConnectStatus()
        {
            NotifyOfPropertyChange(() => IsAllowMic);
        }

        /// <summary>
        /// Starts at construction time, so every IsAllowMic change within three seconds of building
        /// the view model is refused.
        /// </summary>
        private DateTime _LastSwitchMicTime = DateTime.Now;
        public DateTime LastSwitchMicTime
        {
            get { return _LastSwitchMicTime; }
            set
            {
                if (DateTime.Equals(_LastSwitchMicTime, value))
                {
                    return;
                }

                _LastSwitchMicTime = value; OnPropertyChanged("LastSwitchMicTime");
            }
        }
        public bool IsAllowMic
        {
            // The state lives in ConnectInfo.IsAllowConnect; each refused path below returns
            // before storing anything.
            get { return ConnectInfo.IsAllowConnect; }
            set
            {
                if (IsAllowMic == value)
                {
                    return;
                }

                //*3秒内连续切换不生效
                TimeSpan diffTime = DateTime.Now - LastSwitchMicTime;
                // Within three seconds (inclusive) of the last accepted switch, the change is
                // refused and IsAllowMic is re-raised so a bound toggle shows the stored value
                // again. For example, a switch 2 s after the last is undone, and one 4 s after
                // goes ahead.
                if (diffTime.TotalSeconds <= 3)
                {
                    OnPropertyChanged("IsAllowMic");
                    return;
                }

                // Stamped before the contest check below, so an enable refused there still starts
                // a new three-second window.
                LastSwitchMicTime = DateTime.Now;

                if (value)
                {
                    //存在未完成的抢答、翻牌、计分赛则提示不支持连麦
                    int count = TypeExtension.Find(WhiteBoardListViewModel.GetInstance().tabList, WhiteboardType.ClassQuestion)
                        .Where(w => w.BaseInfo != null && w.BaseInfo.ToClassQuestion().PublishStatus == ExamPublishStatus.InTheContest
                            && w.BaseInfo.ToClassQuestion().ExamCategory == 1).Count();
                    
                    // count is the number of ClassQuestion whiteboard tabs in contest with
                    // ExamCategory 1. Any such tab blocks enabling: the alert is shown and the
                    // toggle is re-raised without storing the value.
                    if (count>0)
                    {
                        MainViewModel.GetInstance().ShowAlert("当前版本不支持同时连麦与口语评测");
                        OnPropertyChanged("IsAllowMic");
                        return;
                    }
                    //允许学生要麦
                    AllowMicText = "允许要麦";
                    LogHelper.Info("IM消息：教师允许连麦");

                    //上报【允许学生要麦】按钮点击事件
                    UserActionManager.AllowMicConnectAction(0);
                    MainViewModel.GetInstance().ShowToast("允许要麦已打开");
                }
                else
                {
                    //禁止学生要麦
                    AllowMicText = "允许要麦";
                    LogHelper.Info("IM消息：教师禁止连麦");

                    //清除学生申请连麦状态
                    CommunicateViewModel.GetInstance().ClearApplyConnectStatus();

                    //上报【禁止学生要麦】按钮点击事件
                    UserActionManager.AllowMicConnectAction(1);
                    MainViewModel.GetInstance().ShowToast("允许要麦已关闭");
                }
                //发送允许或者禁止连麦的IM
                IMManager.SendSwitchMultiConnectAllowanceMsg(value);
                // The IM message is sent before the stored flag changes, and
                // HttpRequest.toggleLinkMic is called last. Disabling has already cleared pending
                // student requests above.
                ConnectInfo.IsAllowConnect = value;
                NotifyOfPropertyChange(() => IsAllowMic);

                //通知后台切换允许或者禁止学生发起连麦
                HttpRequest.toggleLinkMic(value);
                OnPropertyChanged("IsAllowMic");
            }
        }

        /// <summary>
        /// Computed from RoomInfo, with no notification of its own; RefreshStatus re-raises it.
        /// </summary>
        public bool CanOpenSmallClassPK
        {
            get
            {
                return RoomInfo.IsSchoolOuter && RoomInfo.SmallClass.IsContainsSmclass;
            }
        }

        /// <summary>
        /// Call after RoomInfo fields change so these getters are re-read. Apart from
        /// IsSmallClassPK, none of them has a setter, and that setter only notifies for changes
        /// made through it.
        /// </summary>
        public void RefreshStatus()
        {
            NotifyOfPropertyChange(() => CanOpenSmallClassPK);
            NotifyOfPropertyChange(() => IsContainsSmclass);
            NotifyOfPropertyChange(() => IsSmallClassPK);
            NotifyOfPropertyChange(() => IsHasRedPacket);
            NotifyOfPropertyChange(() => isShowLightMSCBtn);
        }

        public bool IsContainsSmclass
        {
            get { return RoomInfo.SmallClass.IsContainsSmclass; }
        }

        /// <summary>
        /// True only when courseSubjectCode is English and RoomInfo.IsSchoolOuter is set.
        /// </summary>
        public bool isShowLightMSCBtn
        {
            get {
                if (RoomInfo.courseSubjectCode == SubjectType.English && RoomInfo.IsSchoolOuter) {
                    return true;
                }
                return false;            
            }
        }

        public bool IsHasRedPacket
        {
            get {
                // True only when CanSendZXCoin equals 1; any other value returns false.
                if (RoomInfo.CydeZo.CanSendZXCoin == 1)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads and writes RoomInfo.SmallClass.IsSmallClassPK directly; an equal value returns
        /// before notifying.
        /// </summary>
        public SmPkStatus IsSmallClassPK
        {
            get { return RoomInfo.SmallClass.IsSmallClassPK; }
            set
            {
                if (IsSmallClassPK == value)
                {
                    return;
                }

                RoomInfo.SmallClass.IsSmallClassPK = value; 
                NotifyOfPropertyChange(() => IsSmallClassPK);
                OnPropertyChanged("IsSmallClassPK");
            }
        }


        public void SmallClassPkClicked()
        {
            SmallClassPkViewModel.GetInstance().SmallClassPkClicked();
        }

        public void RedPacketClicked()
        {
            MainViewModel.GetInstance().windowManager.ShowWindow(RedPacketViewModel.GetInstance());
            // The flag is raised after the window is shown.
            IsOpenRedPacketView = true;
        }

        /// <summary>
        /// 是否打开【红包雨】页面
        /// </summary>
        private bool _IsOpenRedPacketView = false;
        public bool IsOpenRedPacketView
        {
            get { return _IsOpenRedPacketView; }
            set
            {
                if (_IsOpenRedPacketView == value)
                {
                    return;
                }

                _IsOpenRedPacketView = value;
                //通知界面更新
                OnPropertyChanged("IsOpenRedPacketView");

                NotifyOfPropertyChange(() => IsOpenRedPacketView);
            }
        }


        /// <summary>
        /// All teardown runs inside the confirm callback, so declining leaves every connection
        /// untouched.
        /// </summary>
        public void CloseAllConnect()
        {
            MainViewModel.GetInstance().ShowConfirm("断开所有连麦吗？", () =>
            {
                //关闭连麦界面
                MultiConnectViewModel multiConnectVM = MultiConnectView.GetInstance().DataContext as MultiConnectViewModel;
                // The view model comes from the view's DataContext and may be null. In that case
                // the steps that need it are skipped, but the connection teardown below still
                // runs.
                if (multiConnectVM != null)
                {
                    multiConnectVM.IsOpen = false;

                    // 画中画不是自身组件，需要关闭
                    if (multiConnectVM.IsMuteVideo)
                    {
                        MultiConnectView.GetInstance().MuteVideo();
                    }
                }


                // An empty ConnectList sends the close-all IM directly. Otherwise each student
                // view is removed one by one, and no close-all message is sent from this method.
                if (MultiConnectView.GetInstance().ConnectList.Count == 0)//有时候界面关闭了，但是连接信息没有消息
                {
                    IMManager.SendCloseAllConnectMsg();
                }
                else
                {
                    //依次关闭连麦学生界面
                    foreach (var item in MultiConnectView.GetInstance().ConnectList.ToArray())
                    {
                        // Iterating a ToArray copy keeps the loop valid if RemoveConnectView
                        // removes the entry from ConnectList.
                        MultiConnectView.GetInstance().RemoveConnectView(item.Key);
                    }
                }
                
                //刷新"已经在连麦"或者"同意"连麦学生的状态
                CommunicateViewModel.GetInstance().RefreshConnectStatus();

                // Close is requested only after the student statuses are refreshed, and the ending
                // action is reported with 1.
                multiConnectVM?.RequestClose();
                UserActionManager.StopAllMicConnectAction(1); //结束连麦
            });
        }

        public void SetLightMSC()
        {
            MainViewModel.GetInstance().windowManager.ShowWindow(LightMSCViewModel.GetInstance());
        }

        /// <summary>
        /// 是否发布考卷
        /// </summary>
        private bool _isPublishLightMSC = false;
        /// <summary>
        /// Publication flag for the LightMSC paper. An equal value returns early; otherwise both
        /// notification calls are made.
        /// </summary>
        public bool isPublishLightMSC
        {
            get { return _isPublishLightMSC; }
            set
            {
                if(_isPublishLightMSC == value)
                {
                    return;
                }

                _isPublishLightMSC = value;

                OnPropertyChanged("isPublishLightMSC");

                NotifyOfPropertyChange(() => isPublishLightMSC);
            }
        }

        /// <summary>
        /// 考卷倒计时时间
        /// </summary> 
        private string _lightMSCTimer = "00:00";
        /// <summary>
        /// Countdown text, starting at "00:00"; equal values return without notifying.
        /// </summary>
        public string lightMSCTimer
        {
            get { return _lightMSCTimer; }

            set
            {
                if (string.Equals(_lightMSCTimer, value))
                {
                    return;
                }

                _lightMSCTimer = value;

                OnPropertyChanged("lightMSCTimer");

                NotifyOfPropertyChange(() => lightMSCTimer);
            }
        }
    }
}
