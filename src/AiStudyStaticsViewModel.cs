/*
 * Counts elapsed study time in seconds and polls training progress, splitting the returned items
 * into in-progress and finished lists whose sizes are written into the two tab entries. StartTimer
 * starts a one-second timer that increments TimeCount on the UI dispatcher, and a background loop
 * that requests progress about every three seconds. The two TabList entries, created in the
 * constructor with Data "False" and "True", are the keys used both for filtering progress items
 * and for choosing which list SelectionChange shows.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace CaltaTo.Pages
{
    public class AiStudyStaticsViewModel : Screen
    {
        #region 实例化
        /// <summary>
        /// The constructor also assigns this field, so whichever instance was built last is the one
        /// GetInstance returns.
        /// </summary>
        public static AiStudyStaticsViewModel instance = null;

        private static object _Lock = new object();

        public static AiStudyStaticsViewModel GetInstance()
        {
            //第一重判断和锁定      
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new AiStudyStaticsViewModel();
                }
            }
            return instance;
        }

        #endregion

        /// <summary>
        /// Elapsed seconds; TimeDisplayText converts it with TimeSpan.FromSeconds.
        /// </summary>
        private long timeCount;

        /// <summary>
        /// Private wrapper that stores the count and raises change notices for TimeCount and
        /// TimeDisplayText, so the formatted text refreshes on every tick.
        /// </summary>
        private long _TimeCount
        {
            set
            {
                if (timeCount == value)
                {
                    return;
                }

                timeCount = value;
                this.OnPropertyChanged("TimeCount");
                this.OnPropertyChanged("TimeDisplayText");
                this.OnPropertyChanged("_TimeCount");
            }

            get
            {
                return timeCount;
            }
        }

        /// <summary>
        /// Setting an unchanged value does nothing; otherwise it writes through _TimeCount and
        /// raises the same notices again through NotifyOfPropertyChange.
        /// </summary>
        public long TimeCount
        {
            set
            {
                if (TimeCount == value)
                {
                    return;
                }

                _TimeCount = value;
                this.NotifyOfPropertyChange(() => this.TimeCount);
                this.NotifyOfPropertyChange(() => this.TimeDisplayText);

                this.OnPropertyChanged("TimeDisplayText");
                this.OnPropertyChanged("TimeCount");
            }

            get
            {
                return _TimeCount;
            }
        }

        private ObservableCollection<KeyValue> tabList = new ObservableCollection<KeyValue>();

        public ObservableCollection<KeyValue> TabList
        {
            get
            {
                return tabList;
            }
            set
            {
                if (Equals(TabList, value))
                {
                    return;
                }

                tabList = value;
                OnPropertyChanged(nameof(TabList));
            }
        }
        private ObservableCollection<KeyValue> progressingList = new ObservableCollection<KeyValue>();

        public ObservableCollection<KeyValue> ProgressingList
        {
            get
            {
                return progressingList;
            }
            set
            {
                if (Equals(ProgressingList, value))
                {
                    return;
                }

                progressingList = value;
                OnPropertyChanged(nameof(ProgressingList));
            }
        }
        private ObservableCollection<KeyValue> finishedList = new ObservableCollection<KeyValue>();

        public ObservableCollection<KeyValue> FinishedList
        {
            get
            {
                return finishedList;
            }
            set
            {
                if (Equals(FinishedList, value))
                {
                    return;
                }

                finishedList = value;
                OnPropertyChanged(nameof(FinishedList));
            }
        }

        /// <summary>
        /// Starts true, and FinishedDisplay starts false, matching the first tab, the in-progress
        /// one.
        /// </summary>
        private bool progressingDisplay = true;

        public bool ProgressingDisplay
        {
            get { return progressingDisplay; }
            set
            {
                if (progressingDisplay == value)
                {
                    return;
                }

                progressingDisplay = value;
                OnPropertyChanged("ProgressingDisplay");
            }
        }
        private bool finishedDisplay = false;

        public bool FinishedDisplay
        {
            get { return finishedDisplay; }
            set
            {
                if (finishedDisplay == value)
                {
                    return;
                }

                finishedDisplay = value;
                OnPropertyChanged("FinishedDisplay");
            }
        }


        /// <summary>
        /// Public and replaced with a new instance on each StartTimer call.
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer();

        private KeyValue selectedItem;

        public KeyValue SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }

                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }



        public AiStudyStaticsViewModel()
        {
            instance = this;
            // Value holds the item count as a string and starts at "0"; Data must match the Data
            // values of progress items, since the polling loop filters and looks tabs up by it.
            TabList.Add(new KeyValue() { Key = "进行中", Value = "0", Data = "False" });
            TabList.Add(new KeyValue() { Key = "已完成", Value = "0", Data = "True" });
        }

        /// <summary>
        /// Shows hours and minutes and drops seconds, for example 3725 s gives 1 h 2 min 5 s and
        /// shows "01:02". Hours come from TotalHours and do not wrap at 24, so 90000 s shows
        /// "25:00", and 100 hours or more shows three digits.
        /// </summary>
        public string TimeDisplayText
        {
            get
            {
                TimeSpan times = TimeSpan.FromSeconds(TimeCount);
                return string.Format("{0}:{1}",
                    Math.Floor(times.TotalHours).ToString().PadLeft(2, '0'), times.Minutes.ToString().PadLeft(2, '0'));
            }
        }

        public void StartTimer()
        {
            // A new timer is made on each call; the earlier one is not stopped here.
            timer = new System.Timers.Timer();
            timer.Interval = 1000;//执行间隔时间,单位为毫秒,这里实际间隔为1
            timer.Elapsed += delegate (object s, ElapsedEventArgs e)
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    // The increment is marshalled to the UI dispatcher, so change notices are
                    // raised on the UI thread.
                    this.TimeCount++;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };
            timer.Start();
            //轮询个性学进度
            Task.Run(() =>
            {
                // This loop has no exit condition and repeats as long as the task runs; each call
                // to StartTimer starts another one.
                while (true)
                {
                    try
                    {
                        // The callback may arrive on another thread, so list updates are posted to
                        // the dispatcher.
                        HttpRequest.getTrainingProgress(progressList =>
                        {
                            DispatcherManager.BeginInvoke(() =>
                            {
                                ProgressingList.Clear();
                                FinishedList.Clear();
                                // Both lists are replaced with new collections, so the setters
                                // raise change notices for the new instances. Items whose Data is
                                // neither "False" nor "True" land in neither list.
                                ProgressingList = new ObservableCollection<KeyValue>(progressList.Where(w => w.Data == "False").ToList());
                                FinishedList = new ObservableCollection<KeyValue>(progressList.Where(w => w.Data == "True").ToList());
                                // Finds the tab entries created in the constructor by Data and
                                // writes the new counts as strings, for example 3 items with Data
                                // "False" set the in-progress tab's Value to "3".
                                TabList.FirstOrDefault(w => w.Data == "False").Value = ProgressingList.Count.ToString();
                                TabList.FirstOrDefault(w => w.Data == "True").Value = FinishedList.Count.ToString();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }, errMsg =>
                        {
                            // Failures are only logged; the loop carries on with the next request.
                            Utils.Logger.LogHelper.Error("获取AI个性学进度失败");
                        });


                        // The pause is inside the try, so if an exception is thrown before it, the
                        // catch logs it and the next request starts without waiting.
                        System.Threading.Thread.Sleep(3000);
                    }
                    catch (Exception ex)
                    {
                        Utils.Logger.LogHelper.Error(string.Format("轮询答题卡答题数据异常StartAnswersheetTimer->Exception:{0}", ex.ToString()));
                    }
                }
            });
        }
        public void SelectionChange(object sender, EventArgs e)
        {
            // Only Data "True" shows the finished list; any other value, including "False", shows
            // the in-progress list.
            if (SelectedItem.Data == "True")
            {
                FinishedDisplay = true;
                ProgressingDisplay = false;
            }
            else
            {
                FinishedDisplay = false;
                ProgressingDisplay = true;
            }
        }


    }
}
