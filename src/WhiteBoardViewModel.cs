/*
 * The view model behind the whiteboard screen: it holds toolbar, paging and class-status state for
 * the view, and it forwards tool, colour, width, scale and page commands to WhiteboardManager and
 * to the list view model for each whiteboard type. Class timing runs on System.Timers timers.
 * InitClassInfoByStatus picks a starting point from RecordStatus. StartBeforeClassCount counts
 * RoomInfo.BeginClassRemainTime down and then hands over to StartInClassCount, which counts
 * RoomInfo.LiveTime up and sends pipe keep-alives. SetScale records scale choices per file in
 * ScaleSizes or per tab in TabPageScaleSizes, and OnGoToPage reads them back when a page-change
 * callback arrives. One shared instance sits in a static field that the constructor overwrites.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Resources;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Sentry;
using Stylet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CaltaTo.Pages
{
    /// <summary>
    /// A Stylet Screen. Most state is plain fields behind setters that return early when the value
    /// is unchanged, so repeated writes of the same value raise no notification.
    /// </summary>
    public class WhiteBoardViewModel : Screen
    {
        /// <summary>
        /// WindowLoaded sets this to true after the first board sizing, so later load events skip
        /// CalculateBoardSize. This class only ever sets it to true.
        /// </summary>
        public bool IsLoaded = false;
        private string _ClassTotalTime;
        /// <summary>
        /// StartInClassCount compares this value, as a string, with timerLable to decide when to
        /// ring the end bell. It must therefore use the same zero-padded "HH:mm:ss"-style form, for
        /// example "01:30:00". Any other form never matches.
        /// </summary>
        public string ClassTotalTime
        {
            get { return _ClassTotalTime; }
            set
            {
                if (string.Equals(_ClassTotalTime, value, StringComparison.Ordinal))
                    return;
                _ClassTotalTime = value;
                OnPropertyChanged(nameof(ClassTotalTime));
            }
        }
        private bool _IsRectSelectedDraws;
        public bool IsRectSelectedDraws
        {
            get => _IsRectSelectedDraws;
            set
            {
                if (_IsRectSelectedDraws == value)
                    return;
                _IsRectSelectedDraws = value;
                OnPropertyChanged(nameof(IsRectSelectedDraws));
            }
        }
        /// <summary>
        /// Shared instance. Both the constructor and GetInstance write it, so whichever object was
        /// constructed last is the one every GetInstance caller gets.
        /// </summary>
        private static WhiteBoardViewModel _whiteBoardViewModel = null;
        private static object _Lock = new object();
        /// <summary>
        /// 当前模式 ，检查记录，直播
        /// </summary>
        public string Mode
        {
            // Read-only pass-through to RoomInfo.Mode. It raises no change notification of its
            // own. The timer code compares RoomInfo.Mode with "check" directly to skip popups and
            // bells.
            get => RoomInfo.Mode;
        }
        private readonly PerformanceCounter performanceCounter = new PerformanceCounter();
        /// <summary>
        /// 课件页码
        /// </summary>
        private int _CoursewarePageIndex = 1;
        /// <summary>
        /// Reading or writing this property has a side effect: each get and each set runs
        /// EnableSwitchPage, which turns both page buttons off and recomputes them 0.5 s later. The
        /// setter stores the new value after that call, but the deferred check reads the field, so
        /// it sees the new index. For example, with a total of 5, setting the index to 5 leaves
        /// CoursewarePrev true and CoursewareNext false.
        /// </summary>
        public int CoursewarePageIndex
        {
            get
            {
                EnableSwitchPage();
                return _CoursewarePageIndex;
            }
            set
            {
                if (_CoursewarePageIndex == value) return;
                EnableSwitchPage();
                _CoursewarePageIndex = value;
                OnPropertyChanged(nameof(CoursewarePageIndex));
                NotifyOfPropertyChange(() => CoursewarePageIndex);
            }
        }
        /// <summary>
        /// 白板工具栏是否显示
        /// </summary>
        public int ToolBarHeight
        {
            get
            {
                // Computed on every read from the permission list. 52 shows the toolbar and 0
                // collapses it. Nothing here notifies a change when permissions change.
                if (Model.PermissionExtend.HasPermission(Model.Const.PermissionList, PermissionType.WhiteboardTool))
                {
                    return 52;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// The starting text matches the format StartInClassCount writes, so the label reads zero
        /// until the first counted second.
        /// </summary>
        private string _timerLable = "00:00:00";
        public string timerLable
        {
            get { return _timerLable; }
            set
            {
                if (string.Equals(_timerLable, value, StringComparison.Ordinal))
                    return;
                _timerLable = value;
                OnPropertyChanged(nameof(timerLable));
                NotifyOfPropertyChange(() => timerLable);
            }
        }
        private bool _UploadingDisplay;
        public bool UploadingDisplay
        {
            get { return _UploadingDisplay; }
            set
            {
                if (_UploadingDisplay == value)
                    return;
                _UploadingDisplay = value;
                OnPropertyChanged(nameof(UploadingDisplay));
                NotifyOfPropertyChange(() => UploadingDisplay);
            }
        }
        /// <summary>
        /// 白板正在上传中文字
        /// </summary>
        public string UploadingText
        {
            get
            {
                // There is no backing field. The text lives in the view's txtUploading control, so
                // WhiteBoardView.GetInstance() must already exist, and because this is a WPF
                // control it must be touched on the UI thread.
                return WhiteBoardView.GetInstance().txtUploading.Text;
            }
            set
            {
                // The comparison goes through the getter, that is, against the control's current
                // text, so an unchanged value skips both the write and the notification.
                if (string.Equals(this.UploadingText, value, StringComparison.Ordinal))
                    return;
                WhiteBoardView.GetInstance().txtUploading.Text = value;
                OnPropertyChanged(nameof(UploadingText));
            }
        }
        /// <summary>
        /// 白板时间是否可见
        /// </summary>
        private bool _timeLabelVisible;
        /// <summary>
        /// The view shows or hides the class clock from this flag. StartBeforeClassCount hides it;
        /// StartInClassCount and StartClass show it.
        /// </summary>
        public bool timeLabelVisible
        {
            get { return _timeLabelVisible; }
            set
            {
                if (_timeLabelVisible == value)
                    return;
                _timeLabelVisible = value;
                OnPropertyChanged(nameof(timeLabelVisible));
            }
        }
        /// <summary>
        /// 下课铃是否已经播放
        /// </summary>
        private bool _IsPlayEndClassBell;
        /// <summary>
        /// This is a latch that keeps the end-of-class bell to a single ring. StartInClassCount
        /// sets it to true the first time timerLable equals ClassTotalTime, and nothing in this
        /// class clears it.
        /// </summary>
        public bool IsPlayEndClassBell
        {
            get { return _IsPlayEndClassBell; }
            set
            {
                if (_IsPlayEndClassBell == value)
                    return;
                _IsPlayEndClassBell = value;
                OnPropertyChanged(nameof(IsPlayEndClassBell));
            }
        }
        /// <summary>
        /// 是否高亮上下课按钮
        /// </summary>
        private bool _IsHighLight;
        /// <summary>
        /// Set to true when the scheduled start time passes or when the class total time is
        /// reached. ClassStatusChange clears it whenever the teacher acts on the start/end button.
        /// </summary>
        public bool IsHighLight
        {
            get { return _IsHighLight; }
            set
            {
                if (_IsHighLight == value)
                    return;
                _IsHighLight = value;
                OnPropertyChanged(nameof(IsHighLight));
            }
        }
        //动画控件-辅助属性
        private bool _bottomPanelExpand = false;
        /// <summary>
        /// The tool id most recently sent to WhiteboardManager.SetToolType. It starts at 1,
        /// matching the pen that OnBoardInit selects when the WhiteboardTool permission is present.
        /// </summary>
        public int ToolId = 1;
        private bool _whiteboardDisplay = true;
        /// <summary>
        /// A private wrapper property. Its setter notifies both the public BottomPanelExpand and
        /// its own name, so bindings on either name update. WhiteboardDisplay, RightTabWidth and
        /// IsRightTabExpand use the same pattern.
        /// </summary>
        private bool _BottomPanelExpand
        {
            get { return _bottomPanelExpand; }
            set
            {
                if (_bottomPanelExpand == value)
                    return;
                _bottomPanelExpand = value;
                OnPropertyChanged(nameof(BottomPanelExpand));
                OnPropertyChanged(nameof(_BottomPanelExpand));
            }
        }
        /// <summary>
        /// Delegates to the private wrapper, which already raised the public name; the extra
        /// notification here repeats it.
        /// </summary>
        public bool BottomPanelExpand
        {
            get { return _BottomPanelExpand; }
            set
            {
                if (BottomPanelExpand == value)
                    return;
                _BottomPanelExpand = value;
                OnPropertyChanged(nameof(BottomPanelExpand));
            }
        }
        /// <summary>
        /// Same wrapper pattern as _BottomPanelExpand. The board area starts out displayed.
        /// </summary>
        private bool _WhiteboardDisplay
        {
            get { return _whiteboardDisplay; }
            set
            {
                if (_whiteboardDisplay == value)
                    return;
                _whiteboardDisplay = value;
                OnPropertyChanged(nameof(WhiteboardDisplay));
                OnPropertyChanged(nameof(_WhiteboardDisplay));
            }
        }
        public bool WhiteboardDisplay
        {
            get { return _WhiteboardDisplay; }
            set
            {
                if (WhiteboardDisplay == value)
                    return;
                _WhiteboardDisplay = value;
                NotifyOfPropertyChange(() => WhiteboardDisplay);
                OnPropertyChanged(nameof(WhiteboardDisplay));
            }
        }
        /// <summary>
        /// SetBottomPanel fills this with one of several view-model singletons for the current
        /// whiteboard type, or with null for types that have no bottom panel.
        /// </summary>
        private object _BottomPanelControl;
        public object BottomPanelControl
        {
            get { return _BottomPanelControl; }
            set
            {
                if (object.Equals(_BottomPanelControl, value))
                    return;
                _BottomPanelControl = value;
                OnPropertyChanged(nameof(BottomPanelControl));
            }
        }
        /// <summary>
        /// 课程信息，出勤情况
        /// </summary>
        private object _LessionInfoControl = LessionInfoViewModel.GetInstance();
        /// <summary>
        /// The field initialisers for this property and CalloverPop run during construction, so
        /// constructing this view model also calls LessionInfoViewModel.GetInstance and
        /// CalloverPopViewModel.GetInstance.
        /// </summary>
        public object LessionInfoControl
        {
            get { return _LessionInfoControl; }
            set
            {
                if (object.Equals(_LessionInfoControl, value))
                    return;
                _LessionInfoControl = value;
                OnPropertyChanged(nameof(LessionInfoControl));
            }
        }
        /// <summary>
        ///  缺勤詳情弹窗
        /// </summary>
        private object _CalloverPop = CalloverPopViewModel.GetInstance();
        public object CalloverPop
        {
            get { return _CalloverPop; }
            set
            {
                if (object.Equals(_CalloverPop, value))
                    return;
                _CalloverPop = value;
                OnPropertyChanged(nameof(CalloverPop));
            }
        }
        /// <summary>
        /// 上课倒计时
        /// </summary>
        public void StartBeforeClassCount()
        {
            // Only rooms that are not TeacherAssistant rooms show the countdown hint. The same
            // split decides later, at start time, whether the start popup and the highlight
            // appear.
            if (RoomInfo.RoomType != RoomType.TeacherAssistant)
            {
                ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = true;
            }
            else
            {
                ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
            }
            // The timer is a local variable captured by the Elapsed lambda. The lambda later sets
            // it to null, and the null check then makes the handover to StartInClassCount happen
            // only once, even if several ticks queue their stop request before the dispatcher runs
            // them.
            Timer ClassCountTimer = new Timer();
            ClassCountTimer.Interval = 1000;
            timeLabelVisible = false;
            ClassCountTimer.AutoReset = true;
            ClassCountTimer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs e) =>
            {
                // The timer raises Elapsed on a thread-pool thread, once per second. Worked
                // example: starting from 3, the ticks leave 2, 1 and 0, and the hint shows
                // 00:00:00 on the third tick. On the fourth tick the value is -1, so the else
                // branch stops the timer and starts the in-class count.
                RoomInfo.BeginClassRemainTime -= 1;
                if (RoomInfo.BeginClassRemainTime >= 0 && RecordStatus == RecordStatus.WaitingClass)
                {
                    TimeSpan ts = TimeSpan.FromSeconds(RoomInfo.BeginClassRemainTime);
                    // Each field is padded to two digits. Hours ignores days, so 3725 s shows
                    // 01:02:05.
                    ClassStatusHintViewModel.GetInstance().ClassStatusHint = string.Format("距离上课时间还有 {0}:{1}:{2}", ts.Hours.ToString().PadLeft(2, '0'), ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
                }
                else
                {
                    // This branch is reached once the remaining time goes negative, or as soon as
                    // RecordStatus has left WaitingClass, for example after the class was started
                    // early. Stopping and starting the next timer is marshalled to the UI thread.
                    DispatcherManager.BeginInvoke((Action)delegate
                    {
                        if (ClassCountTimer != null)
                        {
                            ClassCountTimer.Stop();
                            ClassCountTimer.Dispose();
                            ClassCountTimer = null;
                            StartInClassCount();
                        }

                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                // On every tick where the start time has been reached and the class is still
                // waiting, this queues the start popup, the highlight and, for teachers, the bell.
                if (RoomInfo.BeginClassRemainTime <= 0 && RecordStatus == RecordStatus.WaitingClass)
                {
                    DispatcherManager.BeginInvoke((Action)delegate ()
                    {
                        // In check mode no popup is opened. The "IsOpen" tag is cleared again by
                        // ClassStatusChange.
                        if (RoomInfo.Mode != "check")
                        {
                            if (RoomInfo.RoomType != RoomType.TeacherAssistant)
                            {
                                WhiteBoardView.GetInstance().StartClassHint.IsOpen = true;
                                WhiteBoardView.GetInstance().StartClassHint.Tag = "IsOpen";
                                IsHighLight = true;
                            }
                            else
                            {
                                WhiteBoardView.GetInstance().StartClassHint.IsOpen = false;
                                WhiteBoardView.GetInstance().StartClassHint.Tag = "";
                                IsHighLight = false;
                            }
                        }
                        // Only the TEACHER role outside check mode hears the bell.
                        // SoundPlayer.Play returns at once and plays on another thread, so the
                        // dispatcher is not blocked.
                        if (Const.Role == "TEACHER" && RoomInfo.Mode != "check")
                        {
                            AiStudyPanelViewModel.GetInstance().AiStudyRecommendTaskStatus = 1;
                            var _player = new SoundPlayer { Stream = Resource.RingForClass };
                            _player.Play();
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                return;
            });
            // Setting Enabled to true starts the timer. The first tick comes one second later, so
            // the hint keeps its earlier text until then.
            ClassCountTimer.Enabled = true;
        }

        /// <summary>
        /// 上课后计时
        /// </summary>
        public void StartInClassCount()
        {
            // 实时计算当前时间 = UTC时间+（当前时间的时间戳-请求后获得的时间戳）
            DateTime timestampToDateTime = HttpRequest.RetrieveTimestamp().ToDateTime();
            // correctSecond is the offset from the local clock to the server clock. For example,
            // if the server reports 5 s later than the local clock, correctSecond is +5, and every
            // tick below compares local time + 5 s against beginTime.
            double correctSecond = (timestampToDateTime - DateTime.Now).TotalSeconds;

            AiStudyPanelViewModel.GetInstance().AiStudyRecommendTaskStatus = 1;
            timeLabelVisible = true;
            // The in-class timer is stored on MainViewModel's shared instance rather than in a
            // local, and a new Timer replaces whatever was there. System.Timers.Timer repeats by
            // default, so both handlers attached below fire every second.
            MainViewModel.GetInstance().timer = new Timer
            {
                Interval = 1000,
            };
            DateTime endTime = (Convert.ToDouble(Argument.Args["endTime"]) * 1000.0).ToDateTime();
            MainViewModel.GetInstance().timer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs e) =>
            {
                // Argument.Args["beginTime"] is read as seconds and scaled to milliseconds to
                // match ToUnixDateTime. Until the corrected clock reaches that moment, LiveTime
                // and the label stay where they are.
                if (TimeConversion.ToUnixDateTime(DateTime.Now.AddSeconds(correctSecond)) >= Convert.ToDouble(Argument.Args["beginTime"]) * 1000)
                {
                    RoomInfo.LiveTime += 1;
                    TimeSpan ts = TimeSpan.FromSeconds(RoomInfo.LiveTime);
                    // LiveTime is a running count of seconds. For example, 3661 becomes
                    // "01:01:01", the same form ClassTotalTime has to use for the bell comparison
                    // below.
                    timerLable = string.Format("{0}:{1}:{2}", ts.Hours.ToString().PadLeft(2, '0'), ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
                }
                // This check runs on every tick, even before beginTime, but the label only changes
                // once counting has started. The IsPlayEndClassBell latch keeps the bell and the
                // highlight to the first match.
                if (string.Equals(timerLable, ClassTotalTime) && IsPlayEndClassBell == false)
                {
                    IsPlayEndClassBell = true;
                    if (Const.Role == "TEACHER" && RoomInfo.Mode != "check")
                    {
                        var _player = new SoundPlayer { Stream = Resource.RingForClass };
                        _player.Play();
                    }
                    IsHighLight = true;
                }
            });
            //保持管道连接
            MainViewModel.GetInstance().timer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs e) =>
            {
                // Sends a keep-alive every second, but only when the launcher started the app.
                if (Const.InvokeType == InvokeType.CreateByLauncher)
                {
                    PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage { Moudle = "MainWindow", Action = "KeepClientAlive" }));
                }
            });
            // The timer is started only after both handlers are attached, so the first tick
            // already carries the keep-alive.
            MainViewModel.GetInstance().timer.Start();

            //上课时间已到仍未上课时，提示尽快上课
            if (RecordStatus == RecordStatus.WaitingClass || RecordStatus == RecordStatus.BeginClassing)
            {
                // The hint asks the teacher to start the class and is always set with the
                // WaitingClass status, even when the current status is BeginClassing.
                // TeacherAssistant rooms get no hint.
                if (RoomInfo.RoomType != RoomType.TeacherAssistant)
                {
                    ClassStatusHintViewModel.GetInstance().SetClassHintText(RecordStatus.WaitingClass, "上课时间已到,请尽快点击“上课”");
                }
            }
        }

        /// <summary>
        /// 课件-下一页
        /// </summary>
        public bool CoursewareNext
        {
            get { return _CoursewareNext; }
            set
            {
                if (_CoursewareNext == value)
                    return;
                _CoursewareNext = value;
                OnPropertyChanged(nameof(CoursewareNext));
                NotifyOfPropertyChange(() => CoursewareNext);
            }
        }

        /// <summary>
        /// 课件-上一页
        /// </summary>
        public bool CoursewarePrev
        {
            get { return _CoursewarePrev; }
            set
            {
                if (_CoursewarePrev == value)
                    return;
                _CoursewarePrev = value;
                OnPropertyChanged(nameof(CoursewarePrev));
                NotifyOfPropertyChange(() => CoursewarePrev);
            }
        }
        //右侧页面宽度
        private int _rightTabWidth = 30;
        private int _RightTabWidth
        {
            get { return _rightTabWidth; }
            set
            {
                if (_rightTabWidth == value)
                    return;
                _rightTabWidth = value;
                OnPropertyChanged(nameof(RightTabWidth));
                OnPropertyChanged(nameof(_RightTabWidth));
            }
        }
        public int RightTabWidth
        {
            get { return _RightTabWidth; }
            set
            {
                if (RightTabWidth == value)
                    return;
                _RightTabWidth = value;
                NotifyOfPropertyChange(() => _RightTabWidth);
                OnPropertyChanged(nameof(RightTabWidth));
            }
        }
        private bool _isRightTabExpand;
        private bool _IsRightTabExpand
        {
            get { return _isRightTabExpand; }
            set
            {
                if (_isRightTabExpand == value)
                    return;
                _isRightTabExpand = value;
                OnPropertyChanged(nameof(IsRightTabExpand));
                OnPropertyChanged(nameof(_IsRightTabExpand));
            }
        }
        /// <summary>
        /// Expanding the tab sets RightTabWidth to 220 and collapsing it sets 30, which is also the
        /// initial width of _rightTabWidth.
        /// </summary>
        public bool IsRightTabExpand
        {
            get { return _IsRightTabExpand; }
            set
            {
                if (IsRightTabExpand == value)
                    return;
                _IsRightTabExpand = value;
                if (value)
                {
                    RightTabWidth = 220;
                }
                else
                {
                    RightTabWidth = 30;
                }
                OnPropertyChanged(nameof(IsRightTabExpand));
            }
        }
        private int _CoursewarePageTotal = 1;
        public int CoursewarePageTotal
        {
            get { return _CoursewarePageTotal; }
            set
            {
                if (_CoursewarePageTotal == value)
                    return;
                _CoursewarePageTotal = value;
                // Changing the total also notifies CoursewarePageIndex. A binding that re-reads
                // the index runs EnableSwitchPage through the getter, so the page buttons are
                // re-evaluated against the new total.
                OnPropertyChanged(nameof(CoursewarePageIndex));
                OnPropertyChanged(nameof(CoursewarePageTotal));
            }
        }
        private bool _CoursewarePageInfoDisplay = false;
        public bool CoursewarePageInfoDisplay
        {
            get { return _CoursewarePageInfoDisplay; }
            set
            {
                if (_CoursewarePageInfoDisplay == value)
                    return;
                _CoursewarePageInfoDisplay = value;
                OnPropertyChanged(nameof(CoursewarePageInfoDisplay));
            }
        }
        private bool _AnimationControlDisplay = false;
        public bool AnimationControlDisplay
        {
            get { return _AnimationControlDisplay; }
            set
            {
                if (_AnimationControlDisplay == value)
                    return;
                _AnimationControlDisplay = value;
                OnPropertyChanged(nameof(AnimationControlDisplay));
            }
        }
        private bool _CanSwitchPage = true;
        public bool CanSwitchPage
        {
            get { return _CanSwitchPage; }
            set
            {
                if (_CanSwitchPage == value)
                    return;
                _CanSwitchPage = value;
                OnPropertyChanged(nameof(CanSwitchPage));
            }
        }
        /// <summary>
        /// CanGoToPrev, CanGoToNext, CanPrevStep and CanNextStep double as half-second click locks.
        /// Each navigation method clears its flag after acting and restores it through
        /// TimerHelper.SetTimeOut(0.5, ...).
        /// </summary>
        private bool _CanGoToPrev = true;
        public bool CanGoToPrev
        {
            get { return _CanGoToPrev; }
            set
            {
                if (_CanGoToPrev == value)
                    return;
                _CanGoToPrev = value;
                OnPropertyChanged(nameof(CanGoToPrev));
            }
        }
        private bool _CanGoToNext = true;
        public bool CanGoToNext
        {
            get { return _CanGoToNext; }
            set
            {
                if (_CanGoToNext == value)
                    return;
                _CanGoToNext = value;
                OnPropertyChanged(nameof(CanGoToNext));
            }
        }
        private bool _CanPrevStep = true;
        public bool CanPrevStep
        {
            get { return _CanPrevStep; }
            set
            {
                if (_CanPrevStep == value)
                    return;
                _CanPrevStep = value;
                OnPropertyChanged(nameof(CanPrevStep));
            }
        }
        private bool _CanNextStep = true;
        public bool CanNextStep
        {
            get { return _CanNextStep; }
            set
            {
                if (_CanNextStep == value)
                    return;
                _CanNextStep = value;
                OnPropertyChanged(nameof(CanNextStep));
            }
        }
        /// <summary>
        /// CanRedo and CanUndo start as false and are changed only through SetOperationStatus.
        /// </summary>
        private bool _CanRedo = false;
        public bool CanRedo
        {
            get { return _CanRedo; }
            set
            {
                if (_CanRedo == value)
                    return;
                _CanRedo = value;
                OnPropertyChanged(nameof(CanRedo));
            }
        }
        /// <summary>
        /// Stays null unless the constructor finds the WhiteboardSideTool permission, so anything
        /// reading RightTab must allow for null.
        /// </summary>
        private RightTabViewModel _RightTab;
        public RightTabViewModel RightTab
        {
            get { return _RightTab; }
            set
            {
                if (object.Equals(_RightTab, value))
                    return;
                _RightTab = value;
                OnPropertyChanged(nameof(RightTab));
            }
        }
        private bool _CanUndo = false;
        public bool CanUndo
        {
            get { return _CanUndo; }
            set
            {
                if (_CanUndo == value)
                    return;
                _CanUndo = value;
                OnPropertyChanged(nameof(CanUndo));
            }
        }
        /// <summary>
        /// The colour id most recently chosen in SetColor. The same id was sent for both brush and
        /// text colour.
        /// </summary>
        private int _colortype = 0;
        public int colortype
        {
            get { return _colortype; }
            set
            {
                if (_colortype == value) return;
                _colortype = value;
                OnPropertyChanged(nameof(colortype));
            }
        }
        /// <summary>
        /// The current board scale. 100 is also the fallback that OnGoToPage uses when no scale has
        /// been stored for a page.
        /// </summary>
        private int _Scalesize = 100;
        public int Scalesize
        {
            get { return _Scalesize; }
            set
            {
                if (_Scalesize == value) return;
                _Scalesize = value;
                OnPropertyChanged(nameof(Scalesize));
            }
        }
        /// <summary>
        /// 存储每一个文件/tab页面的缩放比例
        /// </summary>
        /// <remarks>
        /// 每一个文件可能有多张图片，所以是一个Dictionary
        /// </remarks>
        public Dictionary<string, Dictionary<string, int>> ScaleSizes = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Holds the scales for boards that do not belong to a file (file id "#DEFAULT"). It is
        /// keyed by the tab's PageName and then by board id, so two tabs with the same PageName
        /// share one entry.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> TabPageScaleSizes = new Dictionary<string, Dictionary<string, int>>();
        private string _shapetype;
        /// <summary>
        /// Holds the tag of the last shape tool that UseTool selected, such as "Line" or "Arrow2".
        /// Non-shape tools leave it unchanged.
        /// </summary>
        public string shapetype
        {
            get { return _shapetype; }
            set
            {
                if (string.Equals(_shapetype, value, StringComparison.Ordinal))
                    return;
                _shapetype = value;
                OnPropertyChanged(nameof(shapetype));
            }
        }
        private int _WindowsState;
        public int WindowsState
        {
            get { return _WindowsState; }
            set
            {
                if (_WindowsState == value)
                    return;
                _WindowsState = value;
                OnPropertyChanged(nameof(WindowsState));
            }
        }
        private IWindowManager windowManager;
        /// <summary>
        /// Sets the shared instance at the end of construction, so a direct `new` also replaces
        /// what GetInstance returns. A null windowManager leaves the field unassigned.
        /// </summary>
        public WhiteBoardViewModel(IWindowManager windowManager = null)
        {
            if (Model.PermissionExtend.HasPermission(Model.Const.PermissionList, PermissionType.WhiteboardSideTool))
            {
                RightTab = new RightTabViewModel();
            }
            if (windowManager != null)
            {
                this.windowManager = windowManager;
            }
            _whiteBoardViewModel = this;
        }
        /// <summary>
        /// The lock is taken only when the shared field is null. The constructor assigns the field
        /// itself, and the assignment here stores the same object again.
        /// </summary>
        public static WhiteBoardViewModel GetInstance(IWindowManager windowManager = null)
        {
            if (_whiteBoardViewModel == null)
            {
                lock (_Lock)
                {
                    _whiteBoardViewModel = new WhiteBoardViewModel(windowManager);
                }
            }
            return _whiteBoardViewModel;
        }
        /// <summary>
        /// 根据课程状态开启相应计时器
        /// </summary>
        public void InitClassInfoByStatus()
        {
            // Chooses which clock to start from the status restored at entry. WaitingClass starts
            // the countdown, which later starts the in-class count. Every other listed status
            // starts the in-class count directly, and BreakingClassed also restarts the rest hint
            // and the rest timer.
            switch (RecordStatus)
            {
                case RecordStatus.WaitingClass:
                    StartBeforeClassCount();
                    break;
                case RecordStatus.BeginClassed:
                    StartInClassCount();
                    break;
                case RecordStatus.BreakingClassed:
                    if (RoomInfo.RoomType != RoomType.TeacherAssistant)
                    {
                        ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = true;
                    }
                    else
                    {
                        ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
                    }
                    ClassStatusHintViewModel.GetInstance().SetClassHintText(RecordStatus, "课间休息中");
                    StartInClassCount();
                    ClassStatusHintViewModel.GetInstance().StartClassRestTimer();
                    break;
                case RecordStatus.BreakingClassing:
                    StartInClassCount();
                    break;
                case RecordStatus.BeginClassing:
                    // The confirm dialog's first callback dismisses the class. The second hides
                    // the hint and goes through ClassStatusChange, which for BeginClassing leads
                    // to StartClass, subject to its 5-second debounce and its early-start check.
                    MainViewModel.GetInstance().ShowConfirm("系统检测您离开课堂时间较长，是否继续上课？", () =>
                    {
                        MainViewModel.GetInstance().ClassDismiss();
                    }, () =>
                    {
                        ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
                        ClassStatusChange();
                    }, "", 300, "下课", "继续上课", false);
                    // The in-class clock starts straight away, without waiting for the dialog to
                    // be answered.
                    StartInClassCount();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 窗口加载完成
        /// </summary>
        public void WindowLoaded(EventArgs e)
        {
            // The first load event sizes the board; later load events do nothing.
            if (!IsLoaded)
            {
                CalculateBoardSize();
                IsLoaded = true;
            }
        }
        /// <summary>
        /// 激活翻页功能
        /// </summary>
        public void EnableSwitchPage()
        {
            // Both buttons are disabled immediately and recomputed half a second later from the
            // index and total at that time. For example, with index 1 and total 1 both buttons end
            // up false; with index 2 and total 4 both end up true.
            CoursewarePrev = false;
            CoursewareNext = false;
            TimerHelper.SetTimeOut(0.5, () =>
            {
                if (_CoursewarePageIndex == 1)
                {
                    CoursewarePrev = false;
                }
                else
                {
                    CoursewarePrev = true;
                }
                if (_CoursewarePageIndex == CoursewarePageTotal)
                {
                    CoursewareNext = false;
                }
                else
                {
                    CoursewareNext = true;
                }
            });
        }
        /// <summary>
        /// 白板初始化
        /// </summary>
        public void InitWhiteBoard()
        {
            //白板初始化
            SdkManager.InitBoardSdk(WhiteBoardView.GetInstance().GetWhiteboardInfo().Handle);
        }
        /// <summary>
        /// The retList argument is not read. With the WhiteboardTool permission, the board starts
        /// with the pen, tool 1, at width 30 and drawing enabled. Without it, the board gets tool 0
        /// and drawing is disabled.
        /// </summary>
        public void OnBoardInit(List<KeyValue> retList)
        {
            if (Model.PermissionExtend.HasPermission(Model.Const.PermissionList, PermissionType.WhiteboardTool))
            {
                //设置画笔宽度
                WhiteboardManager.SetBrushWidth(30);
                //设置为画笔
                WhiteboardManager.SetToolType(1);
                //开启涂鸦功能
                WhiteboardManager.SetDrawEnable(true);
            }
            else
            {
                WhiteboardManager.SetToolType(0);
                WhiteboardManager.SetDrawEnable(false);
            }
        }
        /// <summary>
        /// 计算白板尺寸
        /// </summary>
        /// <returns></returns>
        public ControlModel.WinInfo CalculateBoardSize()
        {
            //1.重置白板边框
            WhiteBoardView.GetInstance().SetBoardBorder();
            // boardInfo is the whiteboard host area and windowInf is the whole area around it.
            // Only the ratio of windowInf is used; the new size is derived from boardInfo.
            ControlModel.WinInfo boardInfo = WhiteBoardView.GetInstance().GetWhiteboardInfo();
            ControlModel.WinInfo windowInf = WhiteBoardView.GetInstance().GetTotalSize();
            // When either dimension of the outer area is zero, no ratio is computed and the board
            // info is returned unchanged.
            if (windowInf.Width == 0 || windowInf.Height == 0)
            {
                return boardInfo;
            }
            //根据白板边框重置白板大小
            if (windowInf.Width / (windowInf.Height * 1.0) > 4.0 / 3)
            {
                // The outer area is wider than 4:3, so the board keeps its height and its width is
                // cut to 4:3. For example, a 1500x900 board becomes 1200x900.
                boardInfo.Width = Convert.ToInt32(boardInfo.Height * (4.0 / 3));
                WhiteBoardView.GetInstance().SetDynamicPanelWidth(boardInfo.Width);
            }
            else
            {
                // The outer area is 4:3 or taller, so the board keeps its width and its height
                // becomes width × 3/4. For example, an 800-wide board gets a height of 600.
                // Convert.ToInt32 rounds any fraction to the nearest integer.
                boardInfo.Height = Convert.ToInt32(boardInfo.Width / (4.0 / 3));
                WhiteBoardView.GetInstance().SetDynamicPanelHeight(boardInfo.Height);
            }
            return boardInfo;
        }
        /// <summary>
        /// 设置白板窗口尺寸
        /// </summary>
        public void SetWhiteboadSize()
        {
            // The panel sizes are always updated through CalculateBoardSize, but the size is
            // pushed to WhiteboardManager only once the room is no longer being entered.
            ControlModel.WinInfo boardInfo = CalculateBoardSize();
            if (!RoomInfo.RoomState.IsEnteringRoom)
            {
                WhiteboardManager.SetWhiteBoardSize(boardInfo.Width, boardInfo.Height, boardInfo.Left, boardInfo.Top);
            }
        }
        /// <summary>
        /// 课件-向前翻页
        /// </summary>
        public void GoToLastPage()
        {
            if (CanGoToPrev)
            {
                // Paging goes to whichever list view model owns the selected tab's whiteboard
                // type. Types without a handler are logged, yet they still take the half-second
                // lock below.
                switch (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type)
                {
                    case WhiteboardType.Courseware:
                        WhiteBoardListViewModel.GetInstance().UpdatePage(-1);
                        break;
                    case WhiteboardType.StandardCourseware:
                        StandardCoursewareListViewModel.GetInstance().GoToStandardCoursewarePrevPage();
                        break;
                    case WhiteboardType.AiExercise:
                        AiExeriseListViewModel.GetInstance().GoToAiExercisePrevPage();
                        break;
                    case WhiteboardType.WhiteboardMultiExam:
                        ExamViewModel.GetInstance().GotoPrevPage();
                        break;
                    case WhiteboardType.PlayQuestionBank:
                        SmallClassPkViewModel.GetInstance().GotoPrevPage();
                        break;
                    default:
                        LogHelper.Error("异常翻页操作 " + WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type);
                        break;
                }

                CanGoToPrev = false;
                TimerHelper.SetTimeOut(0.5, () =>
                {
                    CanGoToPrev = true;
                });
            }
        }

        /// <summary>
        /// 设置撤销回退按钮激活状态
        /// </summary>
        /// <param name="key"></param>
        /// <param name="avaliable"></param>
        public void SetOperationStatus(string key, bool avaliable)
        {
            // Only the exact keys "CanRedo" and "CanUndo" are recognised. Any other key is
            // ignored.
            switch (key)
            {
                case "CanRedo":
                    CanRedo = avaliable;
                    break;
                case "CanUndo":
                    CanUndo = avaliable;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 课件-向后翻页
        /// </summary>
        public void GoToNextPage()
        {
            if (CanGoToNext)
            {
                Console.WriteLine(WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type);
                // Mirrors GoToLastPage, with the forward calls and the CanGoToNext lock.
                switch (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type)
                {
                    case WhiteboardType.Courseware:
                        WhiteBoardListViewModel.GetInstance().UpdatePage(1);
                        break;
                    case WhiteboardType.StandardCourseware:
                        StandardCoursewareListViewModel.GetInstance().GoToStandardCoursewareNextPage();
                        break;
                    case WhiteboardType.AiExercise:
                        AiExeriseListViewModel.GetInstance().GoToAiExerciseNextPage();
                        break;
                    case WhiteboardType.WhiteboardMultiExam:
                        ExamViewModel.GetInstance().GotoNextPage();
                        break;
                    case WhiteboardType.PlayQuestionBank:
                        SmallClassPkViewModel.GetInstance().GotoNextPage();
                        break;
                    default:
                        LogHelper.Error("异常翻页操作 " + WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type);
                        break;
                }

                CanGoToNext = false;
                TimerHelper.SetTimeOut(0.5, () =>
                {
                    CanGoToNext = true;
                });
            }
        }
        /// <summary>
        /// 设置画笔宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetWidth(object sender, EventArgs e)
        {
            // The width comes from the clicked button's Tag. Convert.ToInt32 parses a string tag
            // and turns a null tag into 0. A sender that is not a Button makes the cast null.
            var width = Convert.ToInt32((sender as Button).Tag);
            LogHelper.Info("白板操作：设置笔刷宽度 宽度：" + width.ToString());

            WhiteboardManager.SetBrushWidth(width);
            WhiteBoardView.GetInstance().SetBtnBoarder(sender);
        }
        /// <summary>
        /// 设置画笔颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetColor(object sender, EventArgs e)
        {
            // One id sets both the brush and the text colour, so text typed afterwards matches the
            // pen colour.
            var colorId = Convert.ToInt32((sender as Button).Tag);
            WhiteboardManager.SetBrushColor(colorId);
            WhiteboardManager.SetTextColor(colorId);
            LogHelper.Info("白板操作：设置笔刷颜色 颜色ID：" + colorId.ToString());

            WhiteBoardView.GetInstance().SetBtnBoarder(sender);
            colortype = colorId;
        }
        /// <summary>
        /// 设置文字样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetTextSize(object sender, EventArgs e)
        {
            // Like SetWidth, but the Tag value becomes the text size.
            var width = Convert.ToInt32((sender as Button).Tag);
            WhiteboardManager.SetTextSize(width);
            WhiteBoardView.GetInstance().SetBtnTextSize(sender);
        }
        /// <summary>
        /// 设置图片缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetScale(object sender, EventArgs e)
        {
            var btn = sender as Button;
            WhiteBoardView.GetInstance().SetBtnScale(sender);
            // The scale is applied to the board before anything is recorded. The branches below
            // only decide where the value is remembered for OnGoToPage to restore.
            var realscale = Convert.ToInt32((sender as Button).Tag);
            Scalesize = realscale;
            WhiteboardManager.SetScale(realscale);
            var file = string.Empty; //记录当前文件
            var maps = new Dictionary<string, int>();
            // When ScaleStatus is on, the scale is applied to every page of the current file or
            // tab, and the stored map is replaced as a whole. When it is off, only the current
            // board's entry is added or updated.
            if (SettingInfoViewModel.GetInstance().ScaleStatus)
            {
                if (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type == WhiteboardType.StandardCourseware)
                {
                    // For standard courseware the file key is the first page whose FileId is
                    // neither "#DEFAULT" nor null. If no page has one, FirstOrDefault returns null
                    // and reading FileId throws.
                    file = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages
                    .Where(w => w.FileId != "#DEFAULT" && w.FileId != null).FirstOrDefault().FileId;
                    // Pages are keyed by WhiteBoardId, or by PageNo as text when there is no id.
                    // Dictionary.Add throws if two pages yield the same key.
                    foreach (var item in StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages)
                    {
                        if (item.WhiteBoardId != null)
                        {
                            maps.Add(item.WhiteBoardId, realscale);
                        }
                        else
                        {
                            maps.Add(item.PageNo.ToString() ?? "", realscale);
                        }
                    }
                    if (ScaleSizes.ContainsKey(file))
                    {
                        ScaleSizes[file] = maps;
                    }
                    else
                    {
                        ScaleSizes.Add(file, maps);
                    }
                }

                else
                {
                    // The current file comes from the SDK, and "#DEFAULT" marks boards that are
                    // not part of any file.
                    file = WhiteboardManager.GetCurrentFile();
                    //文件型
                    if (file != "#DEFAULT")
                    {
                        //获取文件内白板信息
                        var stringArray = WhiteboardManager.GetFileBoardList(file);

                        // Every board id that GetFileBoardList returns for the file gets the same
                        // scale.
                        foreach (var item in stringArray)
                        {
                            maps.Add(item, realscale);
                        }
                        if (ScaleSizes.ContainsKey(file))
                        {
                            ScaleSizes[file] = maps;
                        }
                        else
                        {
                            ScaleSizes.Add(file, maps);
                        }
                    }
                    else
                    {
                        var maps2 = new Dictionary<string, int>();
                        //仅主动白板时
                        string boardId = WhiteboardManager.GetCurrentPage();
                        //在课件资料或其他插班tab中查找
                        var tab = WhiteBoardListViewModel.GetInstance().tabList.FirstOrDefault(w => w.Whiteboard.PageId == boardId);
                        // The scale was already set on the board above, but a board that no tab
                        // owns is not recorded, so OnGoToPage later restores 100 for it.
                        if (tab == null) return;
                        List<string> boards = new List<string>();
                        // Each tab type lists its boards differently. For a normal whiteboard only
                        // the current board is recorded. Types not listed here are logged and
                        // record an empty map.
                        switch (tab.Whiteboard.Type)
                        {
                            case WhiteboardType.NormalWhiteboard:
                                if (tab.Whiteboard.PageId == boardId)
                                {
                                    boards.Add(boardId);
                                }
                                break;
                            case WhiteboardType.Courseware:
                                boards = tab.BaseInfo.ToCourseware().whiteboardList;
                                break;
                            case WhiteboardType.WhiteboardMultiExam:
                                boards = tab.BaseInfo.ToExamCourseware().ExamList.Select(w => w.PageId).ToList();
                                break;
                            case WhiteboardType.PlayQuestionBank:
                                boards = tab.BaseInfo.ToCustomCourseware().WhiteboardList.Select(w => w.PageId).ToList();
                                break;
                            case WhiteboardType.Examination:
                            case WhiteboardType.Oral:
                                Console.WriteLine(JsonConverter.Serialize(tab));
                                boards.Add(boardId);
                                break;
                            default:
                                LogHelper.Warn($"SetScale boardId={boardId},type={tab.Whiteboard.Type}");
                                break;
                        }

                        // Null board ids are keyed by their position instead. For example, boards
                        // [a, null, c] give the keys a, "1" and c.
                        int index = 0;
                        foreach (var item in boards)
                        {
                            if (item != null)
                            {
                                maps2.Add(item, realscale);
                            }
                            else
                            {
                                maps2.Add(index.ToString() ?? "", realscale);
                            }
                            index++;
                        }
                        if (TabPageScaleSizes.ContainsKey(tab.PageName))
                        {
                            TabPageScaleSizes[tab.PageName] = maps2;
                        }
                        else
                        {
                            TabPageScaleSizes.Add(tab.PageName, maps2);
                        }
                    }
                }
            }
            else
            {
                // Only the board currently shown is recorded.
                string boardId = WhiteboardManager.GetCurrentPage();
                if (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type == WhiteboardType.StandardCourseware)
                {
                    file = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages
                   .Where(w => w.FileId != "#DEFAULT" && w.FileId != null).FirstOrDefault().FileId;
                    maps.Add(boardId, realscale);
                    if (ScaleSizes.ContainsKey(file))
                    {
                        // The indexer adds or overwrites, so this one line covers both a new and
                        // an existing board id within a file that is already stored.
                        ScaleSizes[file][boardId] = realscale;
                    }
                    else
                    {
                        ScaleSizes.Add(file, maps);
                    }
                }
                else
                {
                    file = WhiteboardManager.GetCurrentFile();
                    //文件型
                    if (file != "#DEFAULT")
                    {
                        // Other files keep their own maps. Only this file's map gains or updates
                        // the current board's entry.
                        maps = new Dictionary<string, int> { { boardId, realscale } };
                        if (ScaleSizes.ContainsKey(file))
                        {
                            if (ScaleSizes[file].ContainsKey(boardId))
                            {
                                ScaleSizes[file][boardId] = realscale;
                            }
                            else
                            {
                                ScaleSizes[file].Add(boardId, realscale);
                            }
                        }
                        else
                        {
                            ScaleSizes.Add(file, maps);
                        }
                    }
                    else
                    {
                        var tab = WhiteBoardListViewModel.GetInstance().tabList.FirstOrDefault(w => w.Whiteboard.PageId == boardId);
                        // As above: a board that no tab owns is scaled but not recorded.
                        if (tab == null) return;
                        var maps2 = new Dictionary<string, int> { { boardId, realscale } };
                        if (TabPageScaleSizes.ContainsKey(tab.PageName))
                        {
                            if (TabPageScaleSizes[tab.PageName].ContainsKey(boardId))
                            {
                                TabPageScaleSizes[tab.PageName][boardId] = realscale;
                            }
                            else
                            {
                                TabPageScaleSizes[tab.PageName].Add(boardId, realscale);
                            }
                        }
                        else
                        {
                            TabPageScaleSizes.Add(tab.PageName, maps2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 页面切换-直播
        /// </summary>
        /// <param name="pageIndex"></param>
        public void SwitchPage(int pageIndex)
        {
            // For plain courseware the page change is handled here. pageIndex is zero-based in the
            // courseware and in the SDK lookup, while the displayed index is one higher. Other
            // types hand the index to their own view model.
            switch (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type)
            {
                case WhiteboardType.Courseware:
                    var tabList = WhiteBoardListViewModel.GetInstance().selectedItem;
                    tabList.BaseInfo.ToCourseware().currentIndex = pageIndex;

                    CoursewarePageIndex = pageIndex + 1;
                    WhiteboardManager.SwitchPage(tabList.BaseInfo.ToCourseware().GetPageId(pageIndex), 1);
                    break;
                case WhiteboardType.StandardCourseware:
                    StandardCoursewareListViewModel.GetInstance().SwitchPage(pageIndex);
                    break;
                case WhiteboardType.AiExercise:
                    AiExeriseListViewModel.GetInstance().SwitchPage(pageIndex);
                    break;
                case WhiteboardType.WhiteboardMultiExam:
                    ExamViewModel.GetInstance().SwitchPage(pageIndex);
                    break;
                case WhiteboardType.PlayQuestionBank:
                    SmallClassPkViewModel.GetInstance().SwitchPage(pageIndex);
                    break;
                default:
                    LogHelper.Error("异常翻页操作 " + WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type);
                    break;
            }
            // The displayed index is set again after the switch for every type, including the
            // logged default case. For example, pageIndex 0 shows page 1.
            CoursewarePageIndex = pageIndex + 1;

        }
        /// <summary>
        /// 工具栏-按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UseTool(Object sender, EventArgs e)
        {
            var btn = sender as Button;
            // The rectangle-selection flag is cleared on every tool click. Only "RectangleSelect"
            // sets it again; "RectChoose" maps to the same tool id 13 without the flag.
            IsRectSelectedDraws = false;
            // A Tag that is not a string becomes null and falls through to the default case. An
            // unknown tag leaves ToolId unchanged, so the previous tool is sent to the SDK again.
            string tag = btn.Tag as string;
            switch (tag)
            {
                case "Pen":
                    ToolId = 1;
                    LogHelper.Info("白板操作：切换笔刷 铅笔工具");
                    break;
                case "Eraser":
                case "InEraser":
                    ToolId = 2;
                    LogHelper.Info("白板操作：切换笔刷 橡皮擦工具");
                    break;
                case "Laser":
                    LogHelper.Info("白板操作：切换笔刷 激光笔");
                    ToolId = 3;
                    break;
                case "Line":
                    LogHelper.Info("白板操作：切换笔刷 直线工具");
                    ToolId = 4;
                    break;
                case "Ellipse":
                    LogHelper.Info("白板操作：切换笔刷 椭圆工具");
                    ToolId = 5;
                    break;
                case "Rectangle":
                    LogHelper.Info("白板操作：切换笔刷 圆角矩形工具");
                    ToolId = 6;
                    break;
                case "Choose":
                    ToolId = 7;
                    break;
                case "Text":
                    LogHelper.Info("白板操作：切换文字工具");
                    ToolId = 8;
                    break;
                case "Ellipse2":
                    LogHelper.Info("白板操作：切换中心圆工具");
                    ToolId = 9;
                    break;
                case "Arrow":
                    LogHelper.Info("白板操作：切换箭头1工具");
                    ToolId = 10;
                    break;
                case "Arrow2":
                    LogHelper.Info("白板操作：切换箭头2工具");
                    ToolId = 11;
                    break;
                case "Drag":
                    ToolId = 12;
                    break;
                case "RectangleSelect":
                    WhiteBoardViewModel.GetInstance().IsRectSelectedDraws = true;
                    ToolId = 13;
                    break;
                case "RectChoose":
                    ToolId = 13;
                    break;
                case "DotLine":
                    ToolId = 14;
                    break;
                default:
                    break;
            }
            // The SDK tool is set before the view updates its tool panel, so the panel change sees
            // the new selection.
            WhiteboardManager.SetToolType(ToolId);
            WhiteBoardView.GetInstance().ToolPanelChange(sender, e);
            // Only the shape tools update shapetype. Pen, eraser, text and selection tools keep
            // the last shape shown.
            var tools = new List<string>() { "Line", "Ellipse", "Rectangle", "Ellipse2", "Arrow", "Arrow2", "DotLine" };
            if (tools.Contains(btn.Tag.ToString()))
            {
                shapetype = btn.Tag.ToString();
            }
        }
        /// <summary>
        /// 重做
        /// </summary>
        public void Redo()
        {
            LogHelper.Info("白板操作：撤销");
            WhiteboardManager.Redo();
        }
        /// <summary>
        /// 撤销
        /// </summary>
        public void Undo()
        {
            LogHelper.Info("白板操作：重做");
            WhiteboardManager.Undo();
        }
        /// <summary>
        /// 清屏操作
        /// </summary>
        public void ClearDraws(object sender, EventArgs e)
        {
            // The SDK clears the strokes first, then the view clears its own overlay.
            WhiteboardManager.ClearDraws();
            WhiteBoardView.GetInstance().Clear_All();
        }
        /// <summary>
        /// 清空历史数据操作
        /// </summary>
        public void ClearHistoryData()
        {
            //重置
            WhiteboardManager.Reset();
        }
        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void WhiteResize(Object sender, RoutedEventArgs e)
        {
            // The RoutedEventArgs are handed on unchanged to the main view's full-screen resize.
            MainView.GetInstance().ResizeWhiteboardToFullScreen(e);
        }
        /// <summary>
        /// 窗口大小改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SizeChanged(Object sender, EventArgs e)
        {
            // Every size change recalculates the 4:3 board area and, once the room has been
            // entered, resizes the SDK board.
            SetWhiteboadSize();
        }

        /// <summary>
        /// 添加白板
        /// </summary>
        public void AddWhiteBoard()
        {
            WhiteBoardListViewModel.GetInstance().AddWhiteBoard();
        }
        /// <summary>
        /// 添加课件
        /// </summary>
        public void AddCourseware()
        {
            WhiteBoardListViewModel.GetInstance().OpenUploadCoursewareDialog();
        }
        //录制状态
        public RecordStatus RecordStatus
        {
            get
            {
                // The status is stored in AppStatus, not in this object, so every reader of
                // AppStatus.RecordStatus sees the same value.
                return AppStatus.RecordStatus;
            }
            set
            {
                if (RecordStatus == value)
                    return;

                // Equal values return early above. A new value is written to AppStatus and
                // mirrored to CoverViewModel before notifications are raised.
                AppStatus.RecordStatus = value;
                CoverViewModel.GetInstance().RecordStatus = value;
                NotifyOfPropertyChange(() => RecordStatus);
                OnPropertyChanged(nameof(RecordStatus));
            }
        }
        /// <summary>
        /// Raises a change notification, here and on the cover, even when the status was already this value.
        /// </summary>
        public void SetRecordStatus(RecordStatus status)
        {
            // Assigning an equal value returns early inside the setter, so the two explicit
            // notifications below are what make the change reach both views in that case.
            RecordStatus = status;
            NotifyOfPropertyChange(() => RecordStatus);
            CoverViewModel.GetInstance().NotifyOfPropertyChange(nameof(RecordStatus));
        }
        /// <summary>
        /// 用于控制防抖
        /// </summary>
        private DateTime _ClassStatusChangeTime = DateTime.Now.AddMinutes(-1);
        /// <summary>
        /// 用于控制防抖
        /// </summary>
        public DateTime ClassStatusChangeTime
        {
            get { return _ClassStatusChangeTime; }
            set
            {
                if (DateTime.Equals(_ClassStatusChangeTime, value))
                    return;
                _ClassStatusChangeTime = value;
                OnPropertyChanged(nameof(ClassStatusChangeTime));
            }
        }
        /// <summary>
        /// 上下课状态改变
        /// </summary>
        public void ClassStatusChange()
        {
            // Acts as a debounce. The stored time starts one minute in the past so the first call
            // passes. For example, clicks at 0 s and 3 s: the second click is ignored; a click at
            // 6 s is handled. The time is stamped before any dialog opens, so cancelling the
            // dialog still blocks calls for the next 5 s.
            if ((DateTime.Now - ClassStatusChangeTime).TotalSeconds < 5) return;
            ClassStatusChangeTime = DateTime.Now;
            // Before acting, the start popup is closed and its tag and the button highlight are
            // cleared, whichever way the status changes.
            WhiteBoardView.GetInstance().StartClassHint.Tag = "";
            WhiteBoardView.GetInstance().StartClassHint.IsOpen = false;
            IsHighLight = false;
            if (RecordStatus == RecordStatus.WaitingClass || RecordStatus == RecordStatus.BeginClassing)//开始上课
            {
                // Starting before the scheduled time requires confirmation. The cancel callback is
                // null, so declining does nothing further.
                if (RoomInfo.BeginClassRemainTime > 0)
                {
                    MainViewModel.GetInstance().ShowConfirm("提示!", () =>
                    {
                        StartClass();
                    }, null, "上课时间未到，现在开始上课可能会引起意外问题，确定开始上课?", 420, "开始上课", "暂不上课");
                }
                else
                {
                    StartClass();
                }

            }
            else//结束上课
            {
                // Every status other than WaitingClass and BeginClassing is treated as an
                // end-of-class request.
                MainViewModel.GetInstance().ClassDismiss();
            }
        }
        /// <summary>
        /// 开始上课
        /// </summary>
        public void StartClass()
        {
            Timer ClassCountTimer = new Timer();
            ClassCountTimer.Interval = 1000;
            ClassCountTimer.AutoReset = true;
            //倒计时 
            int remainSecond = 3; //上课前倒数时间 
            // remainSecond-- shows the value first and then lowers it, so the ticks show 3, 2 and
            // 1. The fourth tick, about 4 s after the start, takes the else branch.
            ClassCountTimer.Elapsed += new System.Timers.ElapsedEventHandler((object s, System.Timers.ElapsedEventArgs e) =>
            {
                if (remainSecond > 0)
                {
                    ClassStatusHintViewModel.GetInstance().ClassStatusHint = string.Format("{0}秒后将开始录制", remainSecond--);
                }
                else
                {
                    // Disabling the timer stops further ticks. The bottom panel is refreshed on
                    // the UI thread, and the recording request is made from the timer thread.
                    ClassCountTimer.Enabled = false;
                    //清除倒数提示信息
                    ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;

                    //样式变更
                    DispatcherManager.BeginInvoke((Action)delegate
                    {
                        this.SetBottomPanel();
                    }, System.Windows.Threading.DispatcherPriority.Normal);

                    //开始录制
                    HttpRequest.onlineRecordStart(Model.Const.Role, (StartResult) =>
                    {
                        //开启录制失败提示重试
                        if (StartResult == false)
                        {
                            // A failed start is retried once after 3 s. Only a failed retry shows
                            // an alert, and a successful first attempt does nothing further.
                            TimerHelper.SetTimeOut(3, () =>
                            {
                                HttpRequest.onlineRecordStart(Model.Const.Role, (RetryStartResult) =>
                                {
                                    if (RetryStartResult == false)
                                    {
                                        MainViewModel.GetInstance().ShowAlert("开启实时录制失败");
                                    }
                                });
                            });
                        }
                    });

                }
            });
            ClassCountTimer.Enabled = true;
            // The status becomes BeginClassed at once, before the 3-second countdown finishes and
            // before recording is confirmed.
            RecordStatus = RecordStatus.BeginClassed;

            NotifyOfPropertyChange(() => RecordStatus);
            timeLabelVisible = true;
        }
        /// <summary>
        /// 课间休息
        /// </summary>
        public void InClassRest()
        {
            // Toggles a break. BeginClassed pauses the recording and enters BreakingClassed;
            // BreakingClassed resumes the recording and goes back to BeginClassed. The server
            // calls run on a worker task, and the status changes only in the success callback, on
            // the UI thread.
            switch (RecordStatus)
            {
                case RecordStatus.WaitingClass:
                    MainViewModel.GetInstance().ShowAlert("还未开始上课，无法课间休息");
                    break;
                case RecordStatus.BeginClassed:
                    Task.Run(() =>
                    {
                        HttpRequest.onlineRecordPause(() =>
                        {
                            DispatcherManager.BeginInvoke((Action)delegate
                            {
                                RecordStatus = RecordStatus.BreakingClassed;
                                if (RoomInfo.RoomType != RoomType.TeacherAssistant)
                                {
                                    ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = true;
                                }
                                else
                                {
                                    ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
                                }
                                ClassStatusHintViewModel.GetInstance().ClassStatusHint = "课间休息中";
                                // The stored ClassRestStartTime entry is removed before the rest
                                // timer starts. The BreakingClassed path in InitClassInfoByStatus
                                // starts the rest timer without removing it, so only a new break
                                // clears the value.
                                IniHelper.Ini_Del_Key("ClassInfo", "ClassRestStartTime");
                                ClassStatusHintViewModel.GetInstance().StartClassRestTimer();
                                NotifyOfPropertyChange(() => RecordStatus);
                                this.SetBottomPanel();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }, (errMsg) =>
                        {
                            // A failed pause leaves the status as it was and only shows the
                            // server's message.
                            MainViewModel.GetInstance().ShowAlert(errMsg);
                        });
                    });
                    break;
                case RecordStatus.BreakingClassed:
                    Task.Run(() =>
                    {
                        HttpRequest.onlineRecordResume(() =>
                        {
                            DispatcherManager.BeginInvoke((Action)delegate
                            {
                                RecordStatus = RecordStatus.BeginClassed;
                                ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
                                NotifyOfPropertyChange(() => RecordStatus);
                                this.SetBottomPanel();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }, (errMsg) =>
                        {
                            MainViewModel.GetInstance().ShowAlert(errMsg);
                        });
                    });
                    break;
                case RecordStatus.BreakingClassing:
                case RecordStatus.BeginClassing:
                    // The transitional statuses cannot start or end a break from here; they are
                    // only logged.
                    LogHelper.Error("录制状态异常 状态：" + RecordStatus);
                    break;
                default:
                    break;
            }
            // This notification runs as soon as the request has been queued, before the server
            // answers, so it reflects the old status. The success callbacks notify again with the
            // new one.
            NotifyOfPropertyChange(() => RecordStatus);
        }

        public void Scale()
        {
        }
        public void Move()
        {
        }
        /// <summary>
        /// 翻页回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnGoToPage(List<KeyValue> retList)
        {
            try
            {
                #region 记录当前页面的倍率
                // The callback list carries the file id and board id of the page now shown, and
                // "#DEFAULT" marks a board that is not part of a file.
                string fileId = retList.FindValue("fileId");
                string boardId = retList.FindValue("boardId");
                //标准课件列表-查找绘图区域
                if (WhiteBoardListViewModel.GetInstance().selectedItem != null
                    && WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type == WhiteboardType.StandardCourseware)
                {
                    // Standard courseware ignores the reported file id and uses the same file key
                    // that SetScale stored under: the first page whose FileId is not "#DEFAULT".
                    fileId = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages
                    .Where(w => w.FileId != "#DEFAULT").FirstOrDefault().FileId;
                }
                // A stored scale is restored when there is one for this file and board. A missing
                // file or board falls back to 100.
                if (fileId != "#DEFAULT")
                {
                    //走ScaleSizes
                    Scalesize = ScaleSizes.ContainsKey(fileId)
                        ? (ScaleSizes[fileId].ContainsKey(boardId) ? ScaleSizes[fileId][boardId] : 100)
                        : 100;
                }
                else
                {
                    ///走tabPageScaleSizes
                    List<TabPage> tabsList = WhiteBoardListViewModel.GetInstance().tabList.Where(w => w.Whiteboard.FileId == fileId).ToList();
                    // Only tabs with the same "#DEFAULT" file id are searched. Each type is
                    // matched against its own list of board ids, and the first tab that owns the
                    // board is used.
                    TabPage target = null;
                    //1.区分非文件型标签页类型
                    //2.BoardId一致 则使用这个tabpage
                    foreach (var tabPage in tabsList)
                    {
                        switch (tabPage.Whiteboard.Type)
                        {
                            case WhiteboardType.WhiteboardMultiExam:
                                if (tabPage.BaseInfo.ToExamCourseware().ExamList.Where(w => w.PageId == boardId).FirstOrDefault() != null)
                                {
                                    target = tabPage;
                                }
                                break;
                            case WhiteboardType.NormalWhiteboard:
                                if (tabPage.Whiteboard.PageId == boardId)
                                {
                                    target = tabPage;
                                }
                                break;
                            case WhiteboardType.Courseware:
                                if (tabPage.BaseInfo.ToCourseware().whiteboardList.Contains(boardId))
                                {
                                    target = tabPage;
                                }
                                break;
                            case WhiteboardType.PlayQuestionBank:
                                if (tabPage.BaseInfo.ToCustomCourseware().WhiteboardList.Where(w => w.PageId == boardId).FirstOrDefault() != null)
                                {
                                    target = tabPage;
                                }
                                break;
                            case WhiteboardType.Examination:
                            case WhiteboardType.Oral:
                                if (tabPage.Whiteboard.PageId == boardId)
                                {
                                    target = tabPage;
                                }
                                break;
                            default:
                                LogHelper.Warn($"OnGoToPage type={tabPage.Whiteboard.Type}");
                                break;
                        }
                        if (target != null) break;
                    }
                    if (target == null)
                    {
                        //未找到对应的tab或未设置倍率，.使用默认值
                        Scalesize = 100;
                    }
                    else
                    {
                        // The lookup uses the tab's PageName, the same key SetScale writes to
                        // TabPageScaleSizes. A missing name or board falls back to 100.
                        Scalesize = TabPageScaleSizes.ContainsKey(target.PageName)
                        ? (TabPageScaleSizes[target.PageName].ContainsKey(boardId) ? TabPageScaleSizes[target.PageName][boardId] : 100)
                        : 100;
                    }
                }
                // The stored value goes through WhiteboardManager.GetScale, and the result
                // replaces Scalesize and sets the view's scale buttons.
                var realscale = WhiteboardManager.GetScale(Scalesize);
                WhiteBoardViewModel.GetInstance().Scalesize = realscale;
                WhiteBoardView.GetInstance().SetBtnScale(realscale);
                #endregion
                #region 更新白板页码
                // Paging applies to file-based boards and the background lookup to the others. The
                // #endregion between the if block and the else does not affect how they pair.
                if (retList.FindValue("fileId") != "#DEFAULT")
                {
                    if (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type == WhiteboardType.StandardCourseware)
                    {
                        // Standard courseware keeps its own page number, so this callback stops
                        // after restoring the scale.
                        return;
                    }
                    //即课件翻页
                    int index = WhiteboardManager.GetPageIndex(retList.FindValue("boardId"));
                    TabPage current = WhiteBoardListViewModel.GetInstance().tabList.Find(WhiteboardType.Courseware).Where(w => w.BaseInfo.ToCourseware().fileId == retList.FindValue("fileId")).FirstOrDefault();
                    if (current != null)
                    {
                        // GetPageIndex is treated as one-based. For example, 3 stores currentIndex
                        // 2. A result of 0 stores 0 instead of -1 and shows page 0.
                        current.BaseInfo.ToCourseware().currentIndex = index - 1 == -1 ? 0 : index - 1;
                    }
                    CoursewarePageIndex = index;
                }
                #endregion
                else
                {
                    #region 切换到指定白板背景
                    // The background list works as a queue keyed by board id. An entry is applied
                    // and removed the first time its board is shown.
                    KeyValue temp = Model.Const.WhiteboardBackgroundList.Find((w) => w.Key == retList.FindValue("boardId"));
                    // A standard courseware board with no queued entry gets one built from its
                    // page's H5Url. If no page has that board id, the lookup throws and the catch
                    // below logs it.
                    if (temp == null && WhiteBoardListViewModel.GetInstance().selectedItem != null && WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type == WhiteboardType.StandardCourseware)
                    {
                        //获取模板url
                        string url = StandardCoursewareManager.ToExamPageData(StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.Where(w => w.WhiteBoardId == retList.FindValue("boardId")).FirstOrDefault().PageData).H5Url;
                        Model.Const.WhiteboardBackgroundList.Add(new KeyValue()
                        {
                            Key = retList.FindValue("boardId"),
                            Value = url
                        });
                        temp = Model.Const.WhiteboardBackgroundList.Find((w) => w.Key == retList.FindValue("boardId"));
                    }
                    if (temp != null)
                    {
                        // The entry is removed after it is applied, so showing the same board
                        // again without a new entry leaves the background as it is.
                        WhiteboardManager.OnSetBackground.Invoke(temp.Value);
                        Model.Const.WhiteboardBackgroundList.Remove(temp);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure in scale restoring, paging or backgrounds ends here as a log line,
                // and the remaining steps are skipped.
                LogHelper.Error(ex.ToString());
            }
        }
        /// <summary>
        /// 切换文件回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnSwitchFile(List<KeyValue> retList)
        {

        }
        /// <summary>
        /// These are the public backing fields of CoursewareNext and CoursewarePrev, which
        /// EnableSwitchPage recomputes. Writing a field directly skips the property notifications.
        /// </summary>
        public bool _CoursewareNext = true;
        public bool _CoursewarePrev = true;
        /// <summary>
        /// 下一步切换-动画
        /// </summary>
        public void NextStep()
        {
            // For standard courseware the last animation step also advances the book. For example,
            // with TotalIndex 4 and CurrentIndex 3 it moves to the next page. The SDK step still
            // runs afterwards, and unknown types are logged but stepped too.
            if (CanNextStep)
            {            
                switch (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type)
                {
                    case WhiteboardType.Courseware:
                        break;
                    case WhiteboardType.StandardCourseware:
                        var page = StandardCoursewareManager.ActivePage;
                        //每页最后一个动画时，下一步=下一页
                        if (page.AnimationData.CurrentIndex + 1 == page.AnimationData.TotalIndex)
                        {
                            StandardCoursewareListViewModel.GetInstance().GoToStandardCoursewareNextPage();
                        }
                        break;
                    default:
                        LogHelper.Error("未知课件类型切换动画");
                        break;
                }
                WhiteboardManager.NextStep();
            
                // Same half-second click lock as page navigation.
                CanNextStep = false;
                TimerHelper.SetTimeOut(0.5, () =>
                {
                    CanNextStep = true;
                });
            }
        }

        /// <summary>
        /// Mirror of NextStep for going back, with its own CanPrevStep lock. As there, unknown
        /// types are logged but the SDK step still runs.
        /// </summary>
        public void PrevStep()
        {
            if (CanPrevStep)
            {
                switch (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type)
                {
                    case WhiteboardType.Courseware:
                        break;
                    case WhiteboardType.StandardCourseware:
                        var page = StandardCoursewareManager.ActivePage;
                        // On the first animation step the book pages back. Otherwise only the
                        // SDK step runs.
                        if (page.AnimationData.CurrentIndex == 0)
                        {
                            StandardCoursewareListViewModel.GetInstance().GoToStandardCoursewarePrevPage();
                        }
                        break;
                    default:
                        LogHelper.Error("未知课件类型切换动画");
                        break;
                }
                WhiteboardManager.PrevStep();
                
                CanPrevStep = false;
                TimerHelper.SetTimeOut(0.5, () =>
                {
                    CanPrevStep = true;
                });
            }
        }
        /// <summary>
        /// 激活插班白板
        /// </summary>
        /// <param name="activeTab"></param>
        public void ActiveNormalWhiteboard(TabPage activeTab)
        {
            // Switches the SDK to the tab's board with mode 0, then hides every courseware-only
            // element: page info, animation bar, the uploading overlay and exam info.
            WhiteboardManager.SwitchPage(activeTab.Whiteboard.PageId, 0);
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
            CoursewarePageInfoDisplay = false;
            AnimationControlDisplay = false;
            WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            LogHelper.Info("白板操作：切换到白板 名称：" + activeTab.PageName);
        }
        /// <summary>
        /// 激活课件板
        /// </summary>
        /// <param name="activeTab"></param>
        public void ActiveCoursewareBoard(TabPage activeTab)
        {
            // Tabs whose upload or conversion failed show the uploading overlay and have their
            // page display reset to 1 of 1.
            if (new List<CoursewareUploadStatus> { CoursewareUploadStatus.ConvertFailed, CoursewareUploadStatus.Faild, CoursewareUploadStatus.PreviewCreateFailed, CoursewareUploadStatus.UnsupportedFileType }.Contains(activeTab.UploadStatus))
            {
                WhiteBoardViewModel.GetInstance().UploadingDisplay = true;

                CoursewarePageIndex = 1;
                CoursewarePageTotal = 1;
            }
            if (!string.IsNullOrEmpty(activeTab.BaseInfo.ToCourseware().fileId))
            {
                // The zero-based currentIndex is shown first. If the file has boards, the SDK
                // switches to that board and the display moves to currentIndex + 1. For example,
                // currentIndex 2 shows page 3.
                CoursewarePageIndex = activeTab.BaseInfo.ToCourseware().currentIndex;
                if (activeTab.BaseInfo.ToCourseware().whiteboardList.Count > 0)
                {
                    string pageId = activeTab.BaseInfo.ToCourseware().whiteboardList[activeTab.BaseInfo.ToCourseware().currentIndex];
                    WhiteboardManager.SwitchFile(activeTab.BaseInfo.ToCourseware().fileId, pageId, -1);
                    CoursewarePageIndex = activeTab.BaseInfo.ToCourseware().currentIndex + 1;
                }
                WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = true;
                //动画课件-展示动画栏
                if (activeTab.BaseInfo.ToCourseware().type == 1)
                {
                    AnimationControlDisplay = true;
                }
                else
                {
                    AnimationControlDisplay = false;
                }
                // The total is set after the index. Its setter notifies CoursewarePageIndex again,
                // so the page buttons are re-evaluated against this file's page count.
                CoursewarePageTotal = Convert.ToInt32(activeTab.BaseInfo.ToCourseware().maxPage);
            }
            // A pending upload is resumed only when no tab is in a conversion, preview or
            // file-type failure and at least one tab has a plain upload failure. The first entry
            // of RoomInfo.UploadingFileList is uploaded again.
            if (!WhiteBoardListViewModel.GetInstance().tabList.Any(w => w.UploadStatus == CoursewareUploadStatus.ConvertFailed || w.UploadStatus == CoursewareUploadStatus.PreviewCreateFailed || w.UploadStatus == CoursewareUploadStatus.UnsupportedFileType))
            {
                if (WhiteBoardListViewModel.GetInstance().tabList.Any(w => w.UploadStatus == CoursewareUploadStatus.Faild))
                {
                    if (RoomInfo.UploadingFileList.Count > 0)
                    {
                        CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                    }
                }
            }
            // Switching the area and hiding the video and exam covers comes before SetCover, so
            // the list view model applies its cover over a cleared state.
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            CoverViewModel.GetInstance().VideoCoverDisplay = false;
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
            LogHelper.Info("白板操作：切换到课件 名称：" + activeTab.PageName);
            WhiteBoardListViewModel.GetInstance().SetCover();
        }

        /// <summary>
        /// The flag is set before the animation starts, so bindings on BottomPanelExpand and the
        /// animation agree.
        /// </summary>
        public void SwitchBottomPanenlDisplay(bool isDiplay)
        {
            if (isDiplay)
            {
                BottomPanelExpand = true;
                WhiteBoardView.GetInstance().BottomPanelExpandAnimation();
            }
            else
            {
                BottomPanelExpand = false;
                WhiteBoardView.GetInstance().BottomPanelCollapsedAnimation();
            }
        }
        /// <summary>
        /// 设置底部工具区状态
        /// </summary>
        public void SetBottomPanel()
        {
            //根据白板类型，设定底部工具区的状态
            var whiteboardType = WhiteboardType.NormalWhiteboard;
            // No selected tab is treated as a normal whiteboard, which collapses the bottom panel.
            var current = WhiteBoardListViewModel.GetInstance().selectedItem;
            if (current == null)
            {
                whiteboardType = WhiteboardType.NormalWhiteboard;
            }
            else
            {
                whiteboardType = current.Whiteboard.Type;
            }

            // Types with their own controls expand the panel and bind the matching singleton view
            // model. Normal, analysis, courseware and question-bank boards clear the panel and
            // collapse it. Other types leave the panel unchanged.
            switch (whiteboardType)
            {
                case WhiteboardType.NormalWhiteboard:
                case WhiteboardType.Analysis:
                case WhiteboardType.Courseware:
                case WhiteboardType.PlayQuestionBank:
                    this.BottomPanelControl = null;
                    //底部面板折叠动画
                    SwitchBottomPanenlDisplay(false);
                    break;
                case WhiteboardType.Examination:
                case WhiteboardType.Oral:
                    SwitchBottomPanenlDisplay(true);
                    this.BottomPanelControl = ExamInfoViewModel.GetInstance();
                    break;
                case WhiteboardType.Video:
                    SwitchBottomPanenlDisplay(true);
                    this.BottomPanelControl = MediaPlayerViewModel.GetInstance();
                    break;
                case WhiteboardType.AiStudy:
                    SwitchBottomPanenlDisplay(true);
                    this.BottomPanelControl = AiStudyPanelViewModel.GetInstance();
                    break;
                case WhiteboardType.WhiteboardMultiExam:
                    SwitchBottomPanenlDisplay(true);
                    this.BottomPanelControl = CommonExamControlViewModel.GetInstance();
                    break;
                default:
                    break;
            }
            // Audio playback overrides the choice above, so the media player stays visible
            // whatever board is shown.
            if (PocketPlayerManager.IsPlayingAudio)
            {
                this.BottomPanelControl = MediaPlayerViewModel.GetInstance();
                SwitchBottomPanenlDisplay(true);
            }
            // The common exam control is refreshed on every call, whether or not it is the panel
            // shown.
            CommonExamControlViewModel.GetInstance().RefreshDisplayInfo();
        }
    }
}
