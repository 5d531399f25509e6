/*
 * Backs one dialog screen whose layout depends on the MessageType of the MessageBoxInfo given to
 * the constructor. The constructor copies that info into its own instance and turns on at most one
 * visibility flag. For Toast and Cover it also starts a timer that closes the dialog on its own.
 * OkClick and CancelClick disable their button, run the caller's OkEvent or CancelEvent, then
 * close through Stylet's RequestClose when a parent conductor exists, or otherwise hide windows
 * named MessageWindow. Exam dialogs also keep editable state here (time type, total and minimum
 * time, exam type, error text), and OkClick checks the exam type before a multi-exam publish goes
 * ahead.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static CaltaTo.BLL.TypeExtension;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 消息弹出框
    /// </summary>
    public class MessageViewModel : Screen
    {
        /// <summary>
        /// Callbacks from the constructor's caller: OkClick runs OkEvent, and CancelClick and
        /// HideWindow run CancelEvent before the dialog goes away.
        /// </summary>
        private Action _OkEvent;
        private Action _CancelEvent;
        /// <summary>
        /// Visibility flags, one per dialog layout. The constructor sets at most one of them true
        /// from info.MessageType, and nothing in this class sets them back to false.
        /// </summary>
        private bool _AlertVisible;
        private bool _AlertWithSubTextVisible;
        private bool _ConfirmVisible;
        private bool _HintVisible;
        private bool _CloseableToastVisible;
        private bool _ExamConfirmVisible;
        private bool _OralExamConfirmVisible;
        private bool _MultiExamConfirmVisible;
        private bool _CoursewareUploadVisible;
        private bool _CloseVideoLinkBorderVisible;
        /// <summary>
        /// __TimeType and __IsMultiSelectedAll are read and written through the private _TimeType
        /// and _IsMultiSelectedAll properties, not directly.
        /// </summary>
        private int __TimeType;
        private int _ExamSecondSelected;
        private int _ExamMinSecondSelected;
        private bool __IsMultiSelectedAll;
        private double _Opcity;
        /// <summary>
        /// Invoked through TypeExtension.Execute at the end of TimeTypeCheck, after the time type
        /// and total time have been updated.
        /// </summary>
        private Action _SetFocus;

        /// <summary>
        /// The dialog's own MessageBoxInfo, created with the field. The constructor copies selected
        /// fields from the caller's info into it instead of storing the caller's object.
        /// </summary>
        public MessageBoxInfo info
        {
            get { return _info; }
            set
            {
                // Setters in this class return early when the new value equals the stored one, so
                // assigning the same value again raises no PropertyChanged. ExamType is the
                // exception.
                if (Object.Equals(_info, value))
                {
                    return;
                }
                _info = value;
                this.OnPropertyChanged("info");
            }
        }

        public Action OkEvent
        {
            get { return _OkEvent; }
            set
            {
                if (Object.Equals(_OkEvent, value))
                {
                    return;
                }
                _OkEvent = value;
                this.OnPropertyChanged("OkEvent");
            }
        }

        public Action CancelEvent
        {
            get { return _CancelEvent; }
            set
            {
                if (Object.Equals(_CancelEvent, value))
                {
                    return;
                }
                _CancelEvent = value;
                this.OnPropertyChanged("CancelEvent");
            }
        }

        public bool AlertVisible
        {
            get
            {
                return _AlertVisible;
            }

            set
            {
                if (_AlertVisible == value)
                {
                    return;
                }
                _AlertVisible = value;
                this.OnPropertyChanged("AlertVisible");
            }
        }
        public bool AlertWithSubTextVisible
        {
            get
            {
                return _AlertWithSubTextVisible;
            }

            set
            {
                if (_AlertWithSubTextVisible == value)
                {
                    return;
                }
                _AlertWithSubTextVisible = value;
                this.OnPropertyChanged("AlertWithSubTextVisible");
            }
        }
         
        public bool ConfirmVisible
        {
            get
            {
                return _ConfirmVisible;
            }

            set
            {
                if (_ConfirmVisible == value)
                {
                    return;
                }
                _ConfirmVisible = value;
                this.OnPropertyChanged("ConfirmVisible");
            }
        }

        public bool HintVisible
        {
            get
            {
                return _HintVisible;
            }

            set
            {
                if (_HintVisible == value)
                {
                    return;
                }
                _HintVisible = value;
                this.OnPropertyChanged("HintVisible");
            }
        }

        public bool CloseableToastVisible
        {
            get
            {
                return _CloseableToastVisible;
            }

            set
            {
                if (_CloseableToastVisible == value)
                {
                    return;
                }
                _CloseableToastVisible = value;
                this.OnPropertyChanged("CloseableToastVisible");

            }
        }

        public bool ExamConfirmVisible
        {
            get
            {
                return _ExamConfirmVisible;
            }

            set
            {
                if (_ExamConfirmVisible == value)
                {
                    return;
                }
                _ExamConfirmVisible = value;
                this.OnPropertyChanged("ExamConfirmVisible");
            }
        }
        
        public bool OralExamConfirmVisible
        {
            get
            {
                return _OralExamConfirmVisible;
            }

            set
            {
                if (_OralExamConfirmVisible == value)
                {
                    return;
                }
                _OralExamConfirmVisible = value;
                this.OnPropertyChanged("OralExamConfirmVisible");
            }
        }

        public bool MultiExamConfirmVisible
        {
            get
            {
                return _MultiExamConfirmVisible;
            }

            set
            {
                if (_MultiExamConfirmVisible == value)
                {
                    return;
                }
                _MultiExamConfirmVisible = value;
                this.OnPropertyChanged("MultiExamConfirmVisible");
            }
        }

        public bool CoursewareUploadVisible
        {
            get
            {
                return _CoursewareUploadVisible;
            }

            set
            {
                if (_CoursewareUploadVisible == value)
                {
                    return;
                }
                _CoursewareUploadVisible = value;
                this.OnPropertyChanged("CoursewareUploadVisible");
            }
        }

        public bool CloseVideoLinkBorderVisible
        {
            get
            {
                return _CloseVideoLinkBorderVisible;
            }

            set
            {
                if (_CloseVideoLinkBorderVisible == value)
                {
                    return;
                }
                _CloseVideoLinkBorderVisible = value;
                this.OnPropertyChanged("CloseVideoLinkBorderVisible");
            }
        }

        /// <summary>
        /// Private layer under TimeType that raises change under both "TimeType" and "_TimeType",
        /// so a binding to either name is refreshed.
        /// </summary>
        private int _TimeType
        {
            get
            {
                return __TimeType;
            }

            set
            {
                if (__TimeType == value)
                {
                    return;
                }
                __TimeType = value;
                this.OnPropertyChanged("TimeType");
                this.OnPropertyChanged("_TimeType");
            }
        }

        public int TimeType
        {
            get
            {
                return _TimeType;
            }

            set
            {
                // Compares through the public getter, which reads __TimeType via _TimeType, so the
                // check and the store use the same backing field.
                if (TimeType == value)
                {
                    return;
                }
                _TimeType = value;
                // TimeType is reported here, again on the next line and once more inside
                // _TimeType, so one change produces several PropertyChanged events for it.
                this.NotifyOfPropertyChange(() => TimeType);

                this.OnPropertyChanged("TimeType"); 

            }
        }
         
        /// <summary>
        /// Private layer under ExamTotalTime that raises change under both names. The backing field
        /// starts at "1", and TimeTypeCheck resets it.
        /// </summary>
        private string _ExamTotalTime
        {
            get
            {
                return __ExamTotalTime;
            }

            set
            {
                if (string.Equals(__ExamTotalTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                __ExamTotalTime = value;
                // Comparison is ordinal, so "01" and "1" count as different values and both would
                // notify.
                this.OnPropertyChanged("ExamTotalTime");
                this.OnPropertyChanged("_ExamTotalTime");
            }
        }


        public string ExamTotalTime
        {
            get
            {
                return _ExamTotalTime;
            }

            set
            {
                if (string.Equals(ExamTotalTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ExamTotalTime = value;
                this.NotifyOfPropertyChange(() => ExamTotalTime);

                this.OnPropertyChanged("ExamTotalTime");

            }
        }

        /// <summary>
        /// Defaults to 0, 10, 20, 30, 40 and 50. Replacing the list notifies, but editing it in
        /// place does not, because List&lt;int&gt; raises no change events.
        /// </summary>
        public List<int> MultiExamSecond
        {
            get
            {
                return _MultiExamSecond;
            }

            set
            {
                if (Object.Equals(MultiExamSecond, value))
                {
                    return;
                }
                _MultiExamSecond = value;
                this.NotifyOfPropertyChange(() => MultiExamSecond);

                this.OnPropertyChanged("MultiExamSecond");
            }
        }

        public int ExamSecondSelected
        {
            get { return _ExamSecondSelected; }
            set
            {
                if (_ExamSecondSelected == value)
                {
                    return;
                }
                _ExamSecondSelected = value;
                this.OnPropertyChanged("ExamSecondSelected");
                this.NotifyOfPropertyChange(() => ExamSecondSelected);

            }
        }

        public int ExamMinSecondSelected
        {
            get { return _ExamMinSecondSelected; }
            set
            {
                if (_ExamMinSecondSelected == value)
                {
                    return;
                }
                _ExamMinSecondSelected = value;
                this.OnPropertyChanged("ExamMinSecondSelected");
                this.NotifyOfPropertyChange(() => ExamMinSecondSelected);

            }
        }
         
        /// <summary>
        /// Private layer under ExamMinTime, whose backing field starts at "0". It raises change
        /// under both the public and the underscore name.
        /// </summary>
        private string _ExamMinTime
        {
            get
            {
                return __ExamMinTime;
            }

            set
            {
                if (string.Equals(__ExamMinTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                __ExamMinTime = value;
                this.OnPropertyChanged("ExamMinTime");
                this.OnPropertyChanged("_ExamMinTime");
            }
        }

        public string ExamMinTime
        {
            get
            {
                return _ExamMinTime;
            }

            set
            {
                if (string.Equals(ExamMinTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ExamMinTime = value;
                this.NotifyOfPropertyChange(() => ExamMinTime);

                this.OnPropertyChanged("ExamMinTime");

            }
        }
         
        /// <summary>
        /// Raises change only under the underscore name. No public property in this class exposes
        /// it.
        /// </summary>
        private bool _IsMultiSelectedAll
        {
            get
            {
                return __IsMultiSelectedAll;
            }

            set
            {
                if (__IsMultiSelectedAll == value)
                {
                    return;
                }
                __IsMultiSelectedAll = value;
                this.OnPropertyChanged("_IsMultiSelectedAll");
            }
        }
         
        private string _ExamType
        {
            get
            {
                return __ExamType;
            }

            set
            {
                if (string.Equals(__ExamType, value, StringComparison.Ordinal))
                {
                    return;
                }
                __ExamType = value;
                this.OnPropertyChanged("ExamType");
                this.OnPropertyChanged("_ExamType");
            }
        }
        
        /// <summary>
        /// Unlike the other setters, this one notifies on every assignment, including when the
        /// value is cleared.
        /// </summary>
        public string ExamType
        {
            get
            {
                return _ExamType;
            }

            set
            {
                // Works as a toggle: assigning the value already held clears it to an empty
                // string. Example: while "class_in_test" (the default) is held, assigning
                // "class_in_test" again leaves "", and a MultiExamPublish OkClick then stops with
                // the error text.
                if(_ExamType != value)
                {
                    _ExamType = value;
                }
                else
                {
                    _ExamType = "";
                }
                this.NotifyOfPropertyChange(() => ExamType);
                this.OnPropertyChanged("ExamType");
            }
        }


        /// <summary>
        /// 设置答题类型
        /// </summary>
        /// <param name="examType"></param>
        public void SetExamType(string examType)
        {
            // Clears any earlier validation message first, so picking a type removes the error
            // that OkClick showed. Because of the ExamType toggle, re-picking the current type
            // empties the selection instead.
            ErrorTypeInfo = "";
            ExamType = examType;
        }

        /// <summary>
        /// Plain value that starts as "exam_min_minute". Unlike ExamType it has no toggle, so
        /// setting the same value again does nothing.
        /// </summary>
        public string ExamMinTimeType
        {
            get
            {
                return _ExamMinTimeType;
            }

            set
            {
                if (string.Equals(_ExamMinTimeType, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ExamMinTimeType = value;
                this.OnPropertyChanged("ExamMinTimeType");
            }
        }


        public void SetExamMinTimeType(string examMinTime)
        {
            ExamMinTimeType = examMinTime;
        }

        /// <summary>
        /// Private layer under IsShowClose. It starts true, and the constructor overwrites it from
        /// the caller's info.IsShowClose.
        /// </summary>
        private bool _IsShowClose
        {
            get
            {
                return __IsShowClose;
            }

            set
            {
                if (__IsShowClose == value)
                {
                    return;
                }
                __IsShowClose = value;
                this.OnPropertyChanged("IsShowClose");
                this.OnPropertyChanged("_IsShowClose");
            }
        }

        public bool IsShowClose
        {
            get
            {
                return _IsShowClose;
            }

            set
            {
                if (IsShowClose == value)
                {
                    return;
                }
                _IsShowClose = value;
                this.NotifyOfPropertyChange(() => IsShowClose);

                this.OnPropertyChanged("IsShowClose");
            }
        }

        /// <summary>
        /// Starts at the default title in _Title, and the constructor replaces it with info.Title.
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }

            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Title = value;
                this.OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Copied from info.Opcity in the constructor and held on the view model rather than in
        /// this.info.
        /// </summary>
        public double Opcity
        {
            get
            {
                return _Opcity;
            }

            set
            {
                if (_Opcity == value)
                {
                    return;
                }
                _Opcity = value;
                this.OnPropertyChanged("Opcity");
            }
        }

        /// <summary>
        /// Timer used for the Toast and Cover auto-close. Each dialog gets its own instance from
        /// the field initializer, and the constructor attaches at most one Tick handler to it.
        /// </summary>
        public DispatcherTimer timer
        {
            get
            {
                return _timer;
            }

            set
            {
                if (Object.Equals(_timer, value))
                {
                    return;
                }
                _timer = value;
                this.OnPropertyChanged("timer");
            }
        }

        public Action SetFocus
        {
            get
            {
                return _SetFocus;
            }

            set
            {
                if (Object.Equals(_SetFocus, value))
                {
                    return;
                }
                _SetFocus = value;
                this.OnPropertyChanged("SetFocus");
            }
        }


        /// <summary>
        /// Defaults in place before the constructor body runs. The constructor overwrites the info
        /// fields, IsShowClose and Title, and leaves the exam type, times and choice list at these
        /// values.
        /// </summary>
        private MessageBoxInfo _info = new MessageBoxInfo();
        private string __ExamTotalTime = "1";
        private List<int> _MultiExamSecond = new List<int>() { 0,10,20,30,40,50};
        private string __ExamMinTime = "0";
        private string __ExamType = "class_in_test";
        private string _ExamMinTimeType = "exam_min_minute";
        private bool __IsShowClose = true;
        private string _Title = "消息窗";

        private DispatcherTimer _timer = new DispatcherTimer();
        private bool _CanOkClick = true;
        /// <summary>
        /// Private layer under ErrorTypeInfo that raises change under both names. OkClick writes
        /// the message and SetExamType clears it.
        /// </summary>
        private string _ErrorTypeInfo
        {
            get
            {
                return __ErrorTypeInfo;
            }

            set
            {
                if (string.Equals(__ErrorTypeInfo, value, StringComparison.Ordinal))
                {
                    return;
                }
                __ErrorTypeInfo = value;
                this.OnPropertyChanged("ErrorTypeInfo");
                this.OnPropertyChanged("_ErrorTypeInfo");
            }
        }

        private string __ErrorTypeInfo = "";

        public string ErrorTypeInfo
        {
            get
            {
                return _ErrorTypeInfo;
            }

            set
            {
                if (string.Equals(ErrorTypeInfo, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ErrorTypeInfo = value;
                this.NotifyOfPropertyChange(() => ErrorTypeInfo);

                this.OnPropertyChanged("ErrorTypeInfo");

            }
        }

        /// <summary>
        /// Copies the caller's info field by field into this.info, then picks the layout. If info
        /// is null, the first read of it throws, and the catch only logs. The dialog then keeps its
        /// defaults with no visibility flag set.
        /// </summary>
        public MessageViewModel(MessageBoxInfo info, Action OkEvent = null, Action CancelEvent = null)
        {
            try
            {
                // Both buttons start enabled. OkClick and CancelClick turn their own button off
                // when clicked.
                _CanCancelClick = true;
                _CanOkClick = true;
                IsShowClose = info.IsShowClose;
                this.info.MessageType = info.MessageType;
                this.info.ShowText = info.ShowText;
                this.info.Width = info.Width;
                this.info.Height = info.Height;
                // The callbacks are stored as given and may be null. OkClick and CancelClick check
                // for null before invoking them.
                this.OkEvent = OkEvent;
                this.info.SubText = info.SubText;
                this.CancelEvent = CancelEvent;
                this.info.OkText = info.OkText;
                this.info.CancelText = info.CancelText;
                Opcity = info.Opcity;
                Title = info.Title;

                // Each case turns on one layout flag. Cover shows no flag and only runs its timer,
                // and any type not listed leaves every flag false.
                switch (this.info.MessageType)
                {
                    case MessageType.Alert:
                        AlertVisible = true;
                        break;
                    case MessageType.ExamPublish:
                        ExamConfirmVisible = true;
                        break;
                    case MessageType.MultiExamPublish:
                        MultiExamConfirmVisible = true;
                        break;
                    case MessageType.OralExamPublish:
                        OralExamConfirmVisible = true;
                        break;
                    case MessageType.Confirm:
                        ConfirmVisible = true;
                        break;
                    case MessageType.Toast:
                        HintVisible = true;
                        // Toast closes itself after 3 seconds. The tick stops the timer before
                        // RequestClose, so the close is requested once rather than every 3
                        // seconds.
                        timer.Interval = TimeSpan.FromSeconds(3);
                        timer.Tick += (sender, e) =>
                        {
                            timer.Stop();
                            this.RequestClose();
                        };
                        timer.Start();
                        break;
                    case MessageType.CloseableToast:
                        CloseableToastVisible = true;
                        break;
                    case MessageType.Cover:
                        // Cover uses the same auto-close, after 2 seconds, without turning on a
                        // layout flag.
                        timer.Interval = TimeSpan.FromSeconds(2);
                        timer.Tick += (sender, e) =>
                        {
                            timer.Stop();
                            this.RequestClose();
                        };
                        timer.Start();
                        break;
                    case MessageType.CoursewareUpload:
                        CoursewareUploadVisible = true;
                        break;
                    case MessageType.AlertWithSubText:
                        AlertWithSubTextVisible = true;
                        break;
                    case MessageType.CloseVideoLink:
                        CloseVideoLinkBorderVisible = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Construction failures are logged with the full exception text and never rethrown
                // to the caller.
                LogHelper.Error(string.Format("打开消息弹窗失败MessageViewModel->Exception:{0}",ex.ToString()));
            }
        }


        /// <summary>
        /// Under Stylet's action binding, CanOkClick guards the OkClick action, so setting it false
        /// disables the OK button.
        /// </summary>
        public bool CanOkClick
        {
            get
            {
                return _CanOkClick;
            }

            set
            {
                if (_CanOkClick == value)
                {
                    return;
                }
                _CanOkClick = value;
                this.OnPropertyChanged("CanOkClick");
                this.NotifyOfPropertyChange(() => CanOkClick);

            }
        }

        public void OkClick()
        {
            // Disabled first so a second click cannot run OkEvent again while the first is
            // handled. It is re-enabled only on the validation failure below, because every other
            // path ends by closing the dialog.
            CanOkClick = false;
            if (OkEvent != null)
            {
                try
                {
                    // Only a multi-exam publish with an OkEvent is validated. An empty ExamType,
                    // for example after SetExamType toggled it off, sets the error text,
                    // re-enables OK and returns without closing.
                    if(info.MessageType == MessageType.MultiExamPublish)
                    {
                        //多选题没选择题目类型  禁止发布试题
                        if(string.IsNullOrEmpty(ExamType))
                        {
                            ErrorTypeInfo = "请先设置答题类型";
                            CanOkClick = true;
                            return;
                        }
                    }
                    // An exception from the caller's callback is logged and swallowed, and the
                    // dialog still closes afterwards.
                    OkEvent();
                }
                catch (Exception ex)
                {
                    CaltaTo.Utils.Logger.LogHelper.Error("ok button error " + ex.ToString());
                }
            }
            // With a Stylet parent the dialog closes through RequestClose. Otherwise the window
            // named "MessageWindow" is closed.
            if (this.Parent != null)
            {
                base.RequestClose(null);
            }
            else
            {
                CloseWindow("MessageWindow");
            }
        }

        private bool _CanCancelClick = true;

        /// <summary>
        /// Stylet guard for the CancelClick action. CancelClick sets it false, and the constructor
        /// starts it true.
        /// </summary>
        public bool CanCancelClick
        {
            get { return _CanCancelClick; }
            set
            {
                if (_CanCancelClick == value)
                {
                    return;
                }
                _CanCancelClick = value;
                this.OnPropertyChanged("CanCancelClick");
                this.NotifyOfPropertyChange(() => CanCancelClick);

            }
        }

        /// <summary>
        /// Follows the same shape as OkClick but with no validation and no try block. If
        /// CancelEvent throws, the exception leaves before the close code runs, and Cancel stays
        /// disabled.
        /// </summary>
        public void CancelClick()
        {
            CanCancelClick = false;
            if (CancelEvent != null)
            {
                CancelEvent();
            }
            if (this.Parent != null)
            {
                base.RequestClose(null);
            }
            else
            {
                CloseWindow("MessageWindow");
            }
        }

        /// <summary>
        /// 关闭弹窗
        /// </summary>
        public void Close()
        {
            // Closes through Stylet only. Unlike OkClick and CancelClick it runs no callback and
            // has no path for a dialog without a parent.
            base.RequestClose(null);
        }

        /// <summary>
        /// 隐藏窗口
        /// </summary>
        /// <param name="windowName"></param>
        public void HideWindow(string windowName)
        {  
            // The work is queued through DispatcherManager.BeginInvoke. It runs CancelEvent
            // through TypeExtension.Execute first, then hides every application window whose Name
            // equals windowName, not just the first match.
            DispatcherManager.BeginInvoke(() => {
                TypeExtension.Execute(CancelEvent);
                foreach (var window in Application.Current.Windows)
                {
                    // The cast holds because WPF's Application.Windows collection contains only
                    // Window objects.
                    if (((Window)window).Name == windowName)
                    {
                        ((Window)window).Hide();

                    }
                }
                }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// Used by OkClick and CancelClick when the dialog has no Stylet parent. It hides matching
        /// windows rather than closing them and, unlike HideWindow, runs no callback.
        /// </summary>
        public void CloseWindow(string windowName)
        {
            DispatcherManager.BeginInvoke(() => {
                foreach (var window in Application.Current.Windows)
                {
                    if (((Window)window).Name == windowName)
                    {
                        ((Window)window).Hide();

                    }
                }
                }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// 选择时间单位
        /// </summary>
        public void TimeTypeCheck(object sender, EventArgs e)
        {
            // The RadioButton's Tag holds the time type as a number. Convert.ToInt32 gives 0 for a
            // null Tag, and a sender that is not a RadioButton throws InvalidCastException.
            TimeType = Convert.ToInt32(((RadioButton)(sender)).Tag);
            // Each known type resets ExamTotalTime to its starting value: tag 0 gives "1" and tag
            // 1 gives "60". Any other tag changes TimeType but keeps the current total.
            switch (TimeType)
            {
                case 0:
                    ExamTotalTime = "1";
                    break;
                case 1:
                    ExamTotalTime = "60";
                    break;
                default:
                    break;
            }
            TypeExtension.Execute(SetFocus);
        }
       
    }
}
