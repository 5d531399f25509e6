/*
 * Keeps the class-status hint text, the recess stopwatch text and two visibility flags on one
 * shared view model, and raises change notifications so bound views refresh. Setting
 * ClassStatusHint also turns TimerDisplay on or off from the whiteboard's record status. Setting
 * ClassStatusHintDisplay opens or closes a bubble window keyed by a caption. StartClassRestTimer
 * restores or records the recess start time in an INI file, then rewrites ClassRestTime every
 * second until AppStatus leaves BreakingClassed, when it clears the text and disables its own
 * timer.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;
using System;
using System.Timers;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Reached through GetInstance, and the same object is handed to the bubble window as its
    /// content.
    /// </summary>
    public class ClassStatusHintViewModel : Screen
    {
        private static ClassStatusHintViewModel _instance = null;
        private static object _Lock = new object();

        private bool _timerDisplay; //倒计时是否显示
        private string _classStatusHint; //课程状态描述
        private string _classRestTime; //课间休息时间
        private bool _classStatusHintDisplay; //课程状态描述是否显示

        /// <summary>
        /// 实例对象
        /// </summary>
        public static ClassStatusHintViewModel GetInstance()
        {
            // The first call creates the instance, and every later call returns that same object.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ClassStatusHintViewModel();
                }
            }
            return _instance;
        }

        /// <summary>
        /// 倒计时是否显示
        /// </summary>
        public bool TimerDisplay
        {
            get { return _timerDisplay; }
            set
            {
                if (_timerDisplay == value) return;
                _timerDisplay = value;
                OnPropertyChanged(nameof(TimerDisplay));
            }
        }

        /// <summary>
        /// 课程状态描述
        /// </summary>
        private string _ClassStatusHint
        {
            get { return _classStatusHint; }
            set
            {
                // Ordinal comparison, so text that differs only in case still counts as a change.
                // Equal text raises no notifications.
                if (string.Equals(_classStatusHint, value, StringComparison.Ordinal)) return;
                _classStatusHint = value;
                OnPropertyChanged(nameof(ClassStatusHint));
                OnPropertyChanged(nameof(_ClassStatusHint));
            }
        }
        /// <summary>
        /// 课程状态描述
        /// </summary>
        public string ClassStatusHint
        {
            get { return _ClassStatusHint; }
            set
            {
                // Equal text returns before TimerDisplay is recomputed, so the timer flag is only
                // re-evaluated when the hint text actually changes.
                if (string.Equals(ClassStatusHint, value, StringComparison.Ordinal)) return;
                _ClassStatusHint = value;
                // The status is read from WhiteBoardViewModel, not from AppStatus, which the rest
                // timer checks.
                if (WhiteBoardViewModel.GetInstance().RecordStatus == RecordStatus.BreakingClassed)
                {
                    TimerDisplay = true;
                }
                else
                {
                    TimerDisplay = false;
                }
                NotifyOfPropertyChange(() => ClassStatusHint);
                OnPropertyChanged(nameof(ClassStatusHint));
            }
        }

        /// <summary>
        /// 课间休息时间
        /// </summary>
        public string ClassRestTime
        {
            get { return _classRestTime; }
            set
            {
                if (string.Equals(_classRestTime, value, StringComparison.Ordinal)) return;
                _classRestTime = value;
                OnPropertyChanged(nameof(ClassRestTime));
            }
        }

        /// <summary>
        /// 课程状态描述是否显示
        /// </summary>
        private bool _ClassStatusHintDisplay
        {
            get { return _classStatusHintDisplay; }
            set
            {
                if (_classStatusHintDisplay == value) return;
                _classStatusHintDisplay = value;
                OnPropertyChanged(nameof(ClassStatusHintDisplay));
                OnPropertyChanged(nameof(_ClassStatusHintDisplay));
            }
        }

        /// <summary>
        /// 课程状态描述是否显示
        /// </summary>
        public bool ClassStatusHintDisplay
        {
            get
            {
                // In "check" mode the getter always returns false, whatever flag is stored. The
                // setter compares against the stored field, not this getter.
                if (RoomInfo.Mode == "check")
                {
                    return false;
                }
                else
                {
                    return _ClassStatusHintDisplay;
                }
            }
            set
            {
                // Compares with the stored flag, not the getter, so in "check" mode the setter
                // still opens or closes the bubble. Because of the equality check, setting true
                // twice in a row opens only one bubble.
                if (_ClassStatusHintDisplay == value) return;
                _ClassStatusHintDisplay = value;
                if (value)
                {
                    MainViewModel.GetInstance().windowManager.ShowWindow(new BubbleViewModel("课程提醒", GetInstance()));
                }
                else
                {
                    // Closes by the same caption used when opening, so the caption strings must
                    // stay identical.
                    BubbleViewModel.CloseBubble("课程提醒");
                }
                NotifyOfPropertyChange(() => ClassStatusHintDisplay);
                OnPropertyChanged(nameof(ClassStatusHintDisplay));
            }
        }
        /// <summary>
        /// 设置课程提醒状态
        /// </summary>
        /// <param name="recordStatus">当前状态</param>
        /// <param name="text">课间提示文本</param>
        public void SetClassHintText(RecordStatus recordStatus, string text = "")
        {
            switch (recordStatus)
            {
                case RecordStatus.PreRecord:
                    ClassStatusHint = "上课时间已到,请尽快点击“上课”";
                    break;
                case RecordStatus.Recording:
                    ClassStatusHint = string.Empty;
                    break;
                case RecordStatus.InRecess:
                    ClassStatusHint = "课中休息中";
                    break;
                case RecordStatus.AroundRecord:
                case RecordStatus.AfterRecord:
                default:
                    break;
            }
            ClassStatusHint = text;
        }

        /// <summary>
        /// 初始化计时器
        /// </summary>
        public void StartClassRestTimer()
        {
            // A start time already saved in the INI file is reused, so the elapsed recess keeps
            // counting from that moment. If none is saved, the current time is written in
            // "yyyy-MM-dd HH:mm:ss" form, and a later call parses it back with ToDateTime.
            var restStartTime = IniHelper.Ini_Read("ClassInfo", "ClassRestStartTime");
            if (string.IsNullOrEmpty(restStartTime))
            {
                Const.ClassRestStartTime = DateTime.Now;
                IniHelper.Ini_Write("ClassInfo", "ClassRestStartTime", Const.ClassRestStartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                Const.ClassRestStartTime = restStartTime.ToDateTime();
            }
            // A System.Timers.Timer raises Elapsed on a thread-pool thread, so ClassRestTime is
            // assigned off the UI thread.
            var currentRestTimer = new Timer();
            currentRestTimer.Interval = 1000;
            currentRestTimer.AutoReset = true;
            currentRestTimer.Elapsed += (s, e) =>
            {
                if (AppStatus.RecordStatus == RecordStatus.BreakingClassed)
                {
                    var span = DateTime.Now - Const.ClassRestStartTime;
                    // Hours are folded into minutes and days are ignored. For example, 1 h 5 m 7 s
                    // gives "65:07", and 3 m 9 s gives "03:09".
                    ClassRestTime = (span.Hours * 60 + span.Minutes).ToString().PadLeft(2, '0') + ":" + span.Seconds.ToString().PadLeft(2, '0');
                }
                else
                {
                    // Once the status leaves BreakingClassed, the timer disables itself, and the
                    // stopwatch only runs again after another StartClassRestTimer call.
                    ClassRestTime = "";
                    currentRestTimer.Enabled = false;
                }
            };
            currentRestTimer.Enabled = true;
        }
    }
}
