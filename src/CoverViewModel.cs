/*
 * Holds the display state of a cover view: flags for the progress bar, mask, video cover, video
 * completion and exam info area, plus the object handed to a WebBrowser's Document. One shared
 * instance is reached through GetInstance, which also swaps in a window manager when one is
 * passed. Several methods only forward to other view models' shared instances. RecordStatus keeps
 * no field of its own and reads and writes AppStatus.RecordStatus. InitBrowser supplies the exam
 * info object, and SetStandardCoursewareExamCoverDisplay shows or hides that area by course type.
 */
using CaltaTo.Model;
using Stylet;
using System.Linq.Expressions;
using System.Windows;



namespace CaltaTo.Pages
{
    public class CoverViewModel : Screen
    {
        /// <summary>
        /// Set by the constructor or GetInstance only when they receive a non-null manager, so it
        /// stays null until one is supplied.
        /// </summary>
        public IWindowManager windowManager;
        /// <summary>
        /// 待办模块
        /// </summary>
        private PendingListViewModel _PendingList = PendingListViewModel.GetInstance();
        /// <summary>
        /// Starts as PendingListViewModel's shared instance; the setter does nothing when Equals
        /// reports the same object.
        /// </summary>
        public PendingListViewModel PendingList
        {
            get { return _PendingList; }
            set
            {
                if (Equals(_PendingList, value)) return;
                _PendingList = value;
                OnPropertyChanged("PendingList");
            }
        }

        private bool _ProgressDisplay = false;
        /// <summary>
        /// 进度条显示
        /// </summary>
        public bool ProgressDisplay
        {
            get { return _ProgressDisplay; }
            set
            {
                // Returning early on an unchanged value means no notification is raised for a
                // repeated assignment.
                if (_ProgressDisplay == value) return;
                _ProgressDisplay = value;
                OnPropertyChanged("ProgressDisplay");
                NotifyOfPropertyChange(() => ProgressDisplay);
            }
        }

        /// <summary>
        /// 操作区显示
        /// </summary>
        public bool OperationAreaDisplay
        {
            get
            {
                // Only Mode "check" hides the operation area; any other value, including null,
                // shows it. Nothing here raises a change notification for this property.
                if (RoomInfo.Mode == "check") return false;
                return true;
            }
        }

        /// <summary>
        /// The mask is shown from the start until something sets it to false.
        /// </summary>
        private bool _IsShowMask = true;
        /// <summary>
        /// 遮罩层显示标志
        /// </summary>
        public bool IsShowMask
        {
            get
            {
                return _IsShowMask;
            }

            set
            {
                if (_IsShowMask == value) return;
                _IsShowMask = value;
                this.OnPropertyChanged(nameof(IsShowMask));
            }
        }

        /// <summary>
        /// 录课状态
        /// </summary>
        public RecordStatus RecordStatus
        {
            get
            {
                // The value lives in AppStatus, so changes made directly there do not raise this
                // property's notifications.
                return AppStatus.RecordStatus;
            }
            set
            {
                // The comparison reads the current AppStatus value, so setting the status it
                // already holds does nothing.
                if (RecordStatus == value) return;
                AppStatus.RecordStatus = value;
                NotifyOfPropertyChange(() => RecordStatus);
                OnPropertyChanged(nameof(RecordStatus));
            }
        }

        private bool _VideoCoverDisplay2;
        /// <summary>
        /// This wrapper also raises "VideoCoverDisplay", so a set through the public property
        /// notifies that name more than once.
        /// </summary>
        private bool _VideoCoverDisplay
        {
            get
            {
                return _VideoCoverDisplay2;
            }
            set
            {
                if (_VideoCoverDisplay2 == value) return;
                _VideoCoverDisplay2 = value;
                OnPropertyChanged("VideoCoverDisplay");
                OnPropertyChanged(nameof(_VideoCoverDisplay));
            }
        }
        /// <summary>
        /// 视频封面展示
        /// </summary>
        public bool VideoCoverDisplay
        {
            get { return _VideoCoverDisplay; }
            set
            {
                // The check reads through the private wrapper, so assigning the current value
                // raises nothing.
                if (VideoCoverDisplay == value) return;
                _VideoCoverDisplay = value;
                NotifyOfPropertyChange(() => VideoCoverDisplay);
                OnPropertyChanged("VideoCoverDisplay");
            }
        }

        private bool _IsVideoComplete2;
        /// <summary>
        /// Like the video cover wrapper, this raises IsVideoComplete itself, in addition to the
        /// public setter's own calls.
        /// </summary>
        private bool _IsVideoComplete
        {
            get
            {
                return _IsVideoComplete2;
            }
            set
            {
                if (_IsVideoComplete2 == value) return;
                _IsVideoComplete2 = value;
                OnPropertyChanged(nameof(IsVideoComplete));
                OnPropertyChanged(nameof(_IsVideoComplete));
            }
        }

        /// <summary>
        /// 视频是否已经播放完
        /// </summary>
        public bool IsVideoComplete
        {
            get { return _IsVideoComplete; }
            set
            {
                if (IsVideoComplete == value) return;
                _IsVideoComplete = value;
                NotifyOfPropertyChange(() => IsVideoComplete);
                OnPropertyChanged(nameof(IsVideoComplete));
            }
        }
        #region  GetInstance单例

        private static CoverViewModel _CoverViewModel = null;
        private static object _Lock = new object();
        /// <summary>
        /// The first call creates the instance with the given manager. Later calls return that same
        /// instance and replace its manager only when a non-null one is passed; a null argument
        /// keeps the previous manager.
        /// </summary>
        public static CoverViewModel GetInstance(IWindowManager windowManager = null)
        {
            if (_CoverViewModel == null)
            {
                lock (_Lock)
                {
                    _CoverViewModel = new CoverViewModel(windowManager);
                }
            }
            if (windowManager != null)
            {
                _CoverViewModel.windowManager = windowManager;
            }
            return _CoverViewModel;
        }
        #endregion
        /// <summary>
        /// The constructor is public, so instances separate from the shared one can also be made.
        /// </summary>
        public CoverViewModel(IWindowManager windowManager = null)
        {
            if (windowManager != null)
            {
                this.windowManager = windowManager;
            }
        }
        /// <summary>
        /// 文本自动换行设置
        /// </summary>
        public void SetTextWrap()
        {
            // Forwards to the shared CommunicateViewModel instance.
            CommunicateViewModel.GetInstance().SetTextWrap();
        }


        /// <summary>
        /// 帮助菜单按钮响应
        /// </summary>
        public void Help()
        {

            // Forwards to MainViewModel's shared instance, passing null so no window manager is
            // supplied.
            MainViewModel.GetInstance(null).Help();
        }

        /// <summary>
        /// 显示录课工具开发者菜单按钮响应
        /// </summary>
        public void ShowDevTools()
        {
            // Forwards to StandardCoursewareInfoView's shared instance.
            StandardCoursewareInfoView.GetInstance().ShowDevTools();
        }

        private bool _StandardCoursewareExamInfoDisplay = false;
        /// <summary>
        /// 考试信息区显示
        /// </summary>
        public bool StandardCoursewareExamInfoDisplay
        {
            get { return _StandardCoursewareExamInfoDisplay; }
            set
            {
                if (_StandardCoursewareExamInfoDisplay == value) return;
                _StandardCoursewareExamInfoDisplay = value;
                this.OnPropertyChanged(nameof(StandardCoursewareExamInfoDisplay));
            }
        }

        private object _StandardCoursewareExamInfo;
        /// <summary>
        /// 传入到WebBrowser中Document属性的对象
        /// </summary>
        public object StandardCoursewareExamInfo
        {
            get { return _StandardCoursewareExamInfo; }
            set
            {
                if (Equals(_StandardCoursewareExamInfo, value)) return;
                _StandardCoursewareExamInfo = value;
                this.OnPropertyChanged(nameof(StandardCoursewareExamInfo));
            }
        }

        /// <summary>
        /// 初始化网页
        /// </summary>
        public void InitBrowser()
        {
            // Assigns the shared StandardCoursewareInfoViewModel; a repeated call passes the same
            // object, so the Equals check skips notification.
            this.StandardCoursewareExamInfo = StandardCoursewareInfoViewModel.GetInstance();
        }
        /// <summary>
        /// 根据考试类型不同调整考试封面显示
        /// </summary>
        /// <param name="type">课程模式：入班考试-entry_test，课中考试-class_in_test，课后考试-last_test，课程文档-h5Doc</param>
        public void SetStandardCoursewareExamCoverDisplay(string type)
        {
            // The three exam types show the exam info area and "h5Doc" hides it; any other string,
            // including null, leaves the current setting as it was.
            switch (type)
            {
                case "entry_test":
                case "class_in_test":
                case "last_test":
                    this.StandardCoursewareExamInfoDisplay = true;
                    break;
                case "h5Doc":
                    this.StandardCoursewareExamInfoDisplay = false;
                    break;
            }
        }
    }
}
