/*
 * Mirrors the playback state held by the static PocketPlayerManager to bound UI properties and
 * forwards user actions back to it. Most public properties store nothing and read the manager on
 * each get. Loaded registers UpdateUI as the manager's callback. The manager then calls UpdateUI
 * with a property name, and UpdateUI raises change notifications on the UI thread so bindings read
 * the manager again. Slider dragging sets IsManulUpdatePosition on mouse down and clears it on
 * release. Display changes are pushed into the CoverViewModel and WhiteBoardViewModel singletons.
 */
using System;
using Stylet;
using CaltaTo.BLL;
using Sentry;
using System.Windows;
using CaltaTo.Model;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 音频播放控制
    /// </summary>
    public class MediaPlayerViewModel : Screen
    {
        #region 单例实现
        /// <summary>
        /// Shared instance. The constructor also assigns it, so whichever instance was constructed
        /// last is the one that GetInstance returns to other view models.
        /// </summary>
        private static MediaPlayerViewModel _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// Constructs an instance only when none exists yet. If the framework has already built
        /// one, that object is returned instead.
        /// </summary>
        public static MediaPlayerViewModel GetInstance()
        {
            if (_instance == null) {
                lock (_Lock)
                {
                    _instance = new MediaPlayerViewModel();
                }
            }
            return _instance;
        }
        public MediaPlayerViewModel()
        {
            _instance = this;
        }
        #endregion

        /// <summary>
        /// Guards Loaded so the callback hookup and the default volume of 50 are applied only on
        /// the first Loaded event. Later loads leave the user's volume as it is.
        /// </summary>
        private bool _IsPlayerLoaded;
        private bool IsPlayerLoaded
        {
            get { return _IsPlayerLoaded; }
            set
            {
                if (_IsPlayerLoaded == value)
                    return;
                _IsPlayerLoaded = value;
                OnPropertyChanged("IsPlayerLoaded");
            }
        }


        public void Loaded(object sender, EventArgs e)
        {
            if (!IsPlayerLoaded)
            {
                // The manager reports its changes through this delegate by passing a property name
                // such as "Position"; see UpdateUI for the names handled.
                PocketPlayerManager.UpdateUI = UpdateUI;
                PocketPlayerManager.VoiceVolume = 50;

                IsPlayerLoaded = true;
            }
        }

        #region 进度控制
        /// <summary>
        /// Local copy of the progress percentage, expected in the range 0 to 100. Its setter raises
        /// both "Percent" and "_Percent", so bindings to the public name refresh too.
        /// </summary>
        private decimal _PercentValue;
        private decimal _Percent
        {
            get { return _PercentValue; }
            set
            {
                if (decimal.Equals(_PercentValue, value))
                    return;
                _PercentValue = value;
                OnPropertyChanged("Percent");
                OnPropertyChanged("_Percent");
            }
        }
        public decimal Percent
        {
            get
            {
                // Every read pulls the manager's current percent through _Percent's setter.
                // Reading Percent can therefore itself raise PropertyChanged when playback has
                // moved.
                _Percent = PocketPlayerManager.Percent;
                return _Percent;
            }
            set
            {
                // The comparison goes through the getter, which first resyncs from the manager. A
                // value equal to the manager's current percent is ignored.
                if (decimal.Equals(Percent, value))
                    return;
                _Percent = value;
                // Dragging to exactly 100 snaps Position to TotalLength before the percent is
                // forwarded, so Duration shows the full length rather than a rounded position.
                if (_Percent == 100)
                {
                    PocketPlayerManager.Position = PocketPlayerManager.TotalLength;
                    NotifyOfPropertyChange(() => Duration);
                }
                PocketPlayerManager.Percent = value;

                OnPropertyChanged("Percent");
            }
        }
        #endregion

        #region 时长控制
        public string Duration
        {
            get
            {
                // Position is read as milliseconds. For example, 3725000 ms gives 1 h 2 min 5 s
                // and is shown as "01:02:05". Days are dropped, so 24 hours or more shows only the
                // remainder.
                TimeSpan ts = TimeSpan.FromMilliseconds((double)PocketPlayerManager.Position);

                return string.Format("{0}:{1}:{2}",
                               ts.Hours.ToString().PadLeft(2, '0'),
                               ts.Minutes.ToString().PadLeft(2, '0'),
                               ts.Seconds.ToString().PadLeft(2, '0'));
            }
        }
        public string TotalLength
        {
            get
            {
                TimeSpan ts = TimeSpan.FromMilliseconds((double)PocketPlayerManager.TotalLength);
                
                return string.Format("{0}:{1}:{2}", 
                               ts.Hours.ToString().PadLeft(2, '0'), 
                               ts.Minutes.ToString().PadLeft(2, '0'), 
                               ts.Seconds.ToString().PadLeft(2, '0'));
            }
        }
        #endregion

        #region 当前播放状态
        public MediaPlayerStatus PlayStatus
        {
            get
            {
                return PocketPlayerManager.PlayStatus;
            }
        }
        #endregion

        #region 静音控制
        public bool IsMute {
            get { return PocketPlayerManager.IsMute; }
        }
        #endregion

        #region 音量控制
        /// <summary>
        /// Any real change of volume also clears mute and refreshes IsMute, so moving the slider
        /// always makes the sound audible again.
        /// </summary>
        public int VoiceVolume
        {
            get { return PocketPlayerManager.VoiceVolume;}
            set
            {
                if (this.VoiceVolume == value)
                    return;
               
                PocketPlayerManager.VoiceVolume = value;
                PocketPlayerManager.IsMute = false;
                NotifyOfPropertyChange(() => IsMute);

                NotifyOfPropertyChange(() => VoiceVolume);
                this.OnPropertyChanged("VoiceVolume");
            }
        }
        #endregion

        #region 文件名称
        public string FileName {
            get {
                // Returns an empty string while no file is loaded, so the binding never receives
                // null.
                return PocketPlayerManager.File == null ? "" : PocketPlayerManager.File.Name;
            }
        }
        #endregion

        #region 顶边距控制
        private int _TopHeight;
        public int TopHeight
        {
            get { return this._TopHeight; }
            set
            {
                if (this._TopHeight == value)
                    return;
                this._TopHeight = value;
                this.OnPropertyChanged("TopHeight");
            }
        }
        #endregion
        #region 多媒体工具条显示控制
        private bool _MediaToolDisplay;
        public bool MediaToolDisplay
        {
            get { return this._MediaToolDisplay; }
            set
            {
                if (this._MediaToolDisplay == value)
                    return;
                this._MediaToolDisplay = value;
                this.OnPropertyChanged("MediaToolDisplay");
            }
        }
        #endregion

        /// <summary>
        /// Audio sets a top margin of 15 and hides the video cover. Video shows the cover and sets
        /// the margin to 0. Other types change neither. PocketPlayerManager.File must already be
        /// set.
        /// </summary>
        public void SetToolDisplay() {
            switch (PocketPlayerManager.File.Type)
            {
                case (long)PocketPlayMediaType.Audio:
                    TopHeight = 15;
                    CoverViewModel.GetInstance().VideoCoverDisplay = false;
                    break;
                case (long)PocketPlayMediaType.Video:
                    CoverViewModel.GetInstance().VideoCoverDisplay = true;
                    TopHeight = 0;
                    break;
                default:
                    break;
            }
        }

        #region UI处理
        /// <summary>
        /// UI处理
        /// </summary>
        /// <param name="property"></param>
        public void UpdateUI(string property)
        {
            // Invoke runs the switch synchronously on the UI thread, so callbacks from other
            // threads can safely touch bound properties. The calling thread waits until the
            // notifications finish.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                switch (property)
                {
                    // One position tick refreshes the percent, elapsed text and total text.
                    // Percent's getter also resyncs the local copy.
                    case "Position":
                        NotifyOfPropertyChange(() => Percent);
                        NotifyOfPropertyChange(() => Duration);
                        NotifyOfPropertyChange(() => TotalLength);
                        break;
                    case "VoiceVolume":
                        NotifyOfPropertyChange(() => VoiceVolume);
                        break;
                    case "PlayStatus":
                        NotifyOfPropertyChange(() => PlayStatus);
                        break;
                    case "IsMute":
                        NotifyOfPropertyChange(() => IsMute);
                        break;
                    case "FileName":
                        NotifyOfPropertyChange(() => FileName);
                        break;
                    // Sets the margin and cover for the current file type before showing the
                    // toolbar, so the toolbar does not appear with stale layout.
                    case "Display":
                        SetToolDisplay();
                        MediaToolDisplay = true;
                        break;
                    case "ShowVideoCompleteHint":
                        CoverViewModel.GetInstance().IsVideoComplete = true;
                        break;
                    case "HideVideoCompleteHint":
                        CoverViewModel.GetInstance().IsVideoComplete = false;
                        break;
                    // Unrecognised names are ignored without error.
                    default:
                        break;
                }

            }));
        }
        #endregion



        #region 拖动进度
        /// <summary>
        /// 鼠标松开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {

            // The drag flag is cleared through TimerHelper with a delay argument of 1 instead of
            // immediately, so the end-of-track handling below runs while it is still set.
            TimerHelper.SetTimeOut(1, () => {
                PocketPlayerManager.IsManulUpdatePosition = false;
            });
            // Releasing the thumb at the end stops playback and resets the percent and position to
            // 0. The status becomes Stop, so the next PlayMedia calls Start.
            if (Percent == 100)
            {
                PocketPlayerManager.Stop();

                //进度
                Percent = 0;
                PocketPlayerManager.PlayStatus = MediaPlayerStatus.Stop;
                PocketPlayerManager.Position = 0;

                //更新UI
                UpdateUI("Position");
                UpdateUI("PlayStatus");
            }
         
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PreviewMouseLeftButtonDown(object sender, EventArgs e)
        {
            // Set while the progress thumb is held. It is cleared on release and again in
            // PlayMedia.
            PocketPlayerManager.IsManulUpdatePosition = true;
        }
        #endregion

        #region 播放/继续播放/暂停

        /// <summary>
        /// 播放视频
        /// </summary>
        public void PlayMedia()
        {
            // Playback is refused while screen capture is active. The same key string is used to
            // show the toast and, after the TimerHelper delay of 3, to close it through the
            // dispatcher.
            if (InteractionViewModel.GetInstance().IsScreenCapture)
            {
                MainViewModel.GetInstance().ShowCloseableToast("播放多媒体失败，屏幕共享时不支持该功能!", "屏幕共享提醒MediaPlayer");
                TimerHelper.SetTimeOut(3, delegate
                   {
                    Model.DispatcherManager.BeginInvoke(new System.Action(() => MainViewModel.GetInstance().CloseCloseableToast("屏幕共享提醒MediaPlayer")), System.Windows.Threading.DispatcherPriority.Normal);
                   
                   });
                return;
            }
            

            // A single button cycles playback: Stop starts, Pause resumes and Playing pauses.
            // Other statuses do nothing here but still reset the flags below.
            switch (PocketPlayerManager.PlayStatus)
            {
                case MediaPlayerStatus.Stop:
                    PocketPlayerManager.Start();
                    break;
                case MediaPlayerStatus.Pause:
                    PocketPlayerManager.Resume();
                    break;
                case MediaPlayerStatus.Playing:
                    PocketPlayerManager.Pause();
                    break;
                default:
                    break;
            }

            PocketPlayerManager.IsManulUpdatePosition = false;
            CoverViewModel.GetInstance().IsVideoComplete = false;
        }
        #endregion


        #region 关闭/显示多媒体播放控件
        public void CloseMediaTool()
        {
            // The toolbar is hidden and playback stopped only after the user confirms. The bottom
            // panel is then restored on the whiteboard.
            MainViewModel.GetInstance().ShowConfirm("是否确定关闭音频?", delegate
             {
                 MediaToolDisplay = false;
                 PocketPlayerManager.Stop();

                 //显示底部工具条
                 WhiteBoardViewModel.GetInstance().SetBottomPanel();
             }, null,"",300) ;
        }

        /// <summary>
        /// 音量是否为0
        /// </summary>
        public void VolumeClose() {
            // Flips the manager's mute state and then refreshes the binding, because the manager
            // is not asked to report this change itself.
            if (IsMute)
                PocketPlayerManager.SetMute(false);
            else
                PocketPlayerManager.SetMute(true);

            NotifyOfPropertyChange(() => IsMute);
        }
        #endregion

        /// <summary>
        /// Switches the whiteboard area for video and hides the courseware page info, animation
        /// control, upload indicator and exam info overlays.
        /// </summary>
        public void ActiveVideoTab() {
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(true);

            WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = false;
            WhiteBoardViewModel.GetInstance().AnimationControlDisplay = false;
            WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
        }
    }
}
