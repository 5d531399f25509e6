/*
 * Builds the display text for a lesson info screen and forwards its two add actions to the shared
 * whiteboard list view model. Callers reach the one shared instance through GetInstance. The room
 * name is an optional override that falls back to RoomInfo.RoomName. The class time text is
 * rebuilt from the beginTime and endTime entries in Argument.Args each time it is read. Each such
 * read also writes the lesson length to the whiteboard view model.
 */
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;
using System;
using System.Linq;


namespace CaltaTo.Pages
{
    public class LessionInfoViewModel : Screen
    {
        #region  单例
        static LessionInfoViewModel _instance = null;
        static object _Lock = new object();
        /// <summary>
        /// Creates the instance on the first call and returns the same stored instance on every
        /// later call.
        /// </summary>
        public static LessionInfoViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new LessionInfoViewModel();
                }
            }
            return _instance;
        }
        #endregion
        string _roomNameInfoValue;
        /// <summary>
        /// Holds the override name. Its setter raises change notifications so that bindings on
        /// RoomNameInfo refresh.
        /// </summary>
        private string _RoomNameInfo
        {
            get => _roomNameInfoValue;
            set
            {
                if (_roomNameInfoValue == value)
                    return;
                _roomNameInfoValue = value;
                OnPropertyChanged(nameof(RoomNameInfo));
                OnPropertyChanged(nameof(_RoomNameInfo));
            }
        }

        /// <summary>
        /// An empty or null override makes the getter return RoomInfo.RoomName.
        /// </summary>
        public string RoomNameInfo
        {
            get
            {
                if (string.IsNullOrEmpty(_RoomNameInfo))
                {
                    return RoomInfo.RoomName;
                }
                return _RoomNameInfo;
            }
            set
            {
                // The setter compares against the getter's result, so assigning the current
                // fallback name stores nothing.
                if (RoomNameInfo == value)
                    return;
                _RoomNameInfo = value;
                NotifyOfPropertyChange(() => RoomNameInfo);
                OnPropertyChanged(nameof(RoomNameInfo));
            }
        }
        public string TeacherName => "主讲老师：" + RoomInfo.TeacherName;
        /// <summary>
        /// 上课时间
        /// </summary>
        public string ClassTimeInfo
        {
            get
            {
                // An empty string comes back when no beginTime key is present.
                if (Argument.Args.Where(w => w.Key == "beginTime").Count() > 0)
                {
                    // 将时间戳转换为DateTime
                    DateTime beginTime = TimeConversion.ToDateTime(Convert.ToDouble(Argument.Args["beginTime"]) * 1000);
                    DateTime endTime = TimeConversion.ToDateTime(Convert.ToDouble(Argument.Args["endTime"]) * 1000);
                    var times = endTime - beginTime;
                    // Whole hours can exceed 24. For example, a span of one day, 2 hours, 5
                    // minutes and 3 seconds gives "26:05:03".
                    WhiteBoardViewModel.GetInstance(null).ClassTotalTime =
                        Math.Floor(times.TotalHours).ToString().PadLeft(2, '0') + ":" +
                        times.Minutes.ToString().PadLeft(2, '0') + ":" +
                        times.Seconds.ToString().PadLeft(2, '0');
                    // A span across years shows only dates. A span across days shows the month,
                    // day and time.
                    if (beginTime.Year != endTime.Year)
                    {
                        return $"课程时间：{beginTime.ToString("yyyy.MM.dd")}-{endTime.ToString("yyyy.MM.dd")}";
                    }
                    else if (beginTime.Date != endTime.Date)
                    {
                        return $"课程时间：{beginTime.ToString("MM.dd HH:mm")}-{endTime.ToString("MM.dd HH:mm")}";
                    }
                    else
                    {
                        // For example, 09:00 to 10:30 on the same day gives "09:00-10:30 (90分钟)".
                        return $"课程时间：{beginTime.ToString("HH:mm")}-{endTime.ToString("HH:mm")} ({Math.Round(times.TotalMinutes, 0)}分钟)";
                    }
                }
                else
                {
                    return "";
                }
            }
        }
       

        public void AddWhiteBoard()
        {
            WhiteBoardListViewModel.GetInstance().AddWhiteBoard();
        }
        public void AddCourseware()
        {
            WhiteBoardListViewModel.GetInstance().OpenUploadCoursewareDialog();
        }
    }
    
}
