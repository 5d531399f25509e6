/*
 * Backs a screen that lists exam papers and oral-practice packages and loads the questions of the
 * chosen one. A single shared instance is kept: GetInstance creates it on first use, and the
 * constructor records itself as that instance and registers OnMessage for "MultiExam" socket
 * messages. OnMessage routes each message by reflection to a same-named method on the shared
 * instance. InitExamList loads packages once on a background task, picks a paper, and loads its
 * questions and those of the first oral package. PackageList is the one source list;
 * ExamPackageList and OralPackageList are filtered copies rebuilt on every read, so a new
 * PackageList raises notifications for all three.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Screen = Stylet.Screen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel : Screen
    {
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each building one. Because the
        /// constructor also writes _instance, any other construction of this class replaces the
        /// shared instance too.
        /// </summary>
        public static ExamViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    if (_instance == null)
                    {
                        _instance = new ExamViewModel();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Taken from the AI exercise list's shared instance when this object is built, so both see
        /// the same view model until AiExerciseList is assigned.
        /// </summary>
        private AiExeriseListViewModel aiExeriseList = AiExeriseListViewModel.GetInstance();
        private int _totalpages = 0;
        /// <summary>
        /// The setter also raises ExamPackageList because that getter compares pages with
        /// totalpages to set IsShowRefreshBtn, so bindings re-read it and the button state follows
        /// the new page count.
        /// </summary>
        private int totalpages
        {
            get { return _totalpages; }
            set
            {
                if (_totalpages == value)
                {
                    return;
                }
                _totalpages = value;
                OnPropertyChanged("ExamPackageList");
                OnPropertyChanged("totalpages");
            }
        }
        private int pages = 1;
        public int topPaperListCount = 0;
        private bool _IsShowRefreshBtn = true;
        private bool _IsRefreshExamPackage;

        private double _ExamItemHeight = 0;
        /// <summary>
        /// 试卷 或 口语 选项的列表项高度，此成员应随着数据加载进程而更新
        /// </summary>
        public double ExamItemHeight
        {
            get { return _ExamItemHeight; }
            set
            {
                if (_ExamItemHeight == value)
                {
                    return;
                }

                _ExamItemHeight = value;
                this.OnPropertyChanged("ExamItemHeight");
            }
        }

        public ExamViewModel()
        {
            // Registers this object as the shared instance, so OnMessage's calls through
            // GetInstance reach it.
            _instance = this;
            WebSocketManager.ActionList.Add("MultiExam", OnMessage);
        }

        #region 属性

        /// <summary>
        /// Ai练习列表vm
        /// </summary>
        public AiExeriseListViewModel AiExerciseList
        {
            get => aiExeriseList;
            set
            {
                if (Equals(aiExeriseList, value))
                {
                    return;
                }
                aiExeriseList = value;
                OnPropertyChanged(nameof(AiExerciseList));
            }
        }

        /// <summary>
        /// 是否生成课件
        /// </summary>
        private bool IsGenerateCourseware;

        /// <summary>
        /// 试卷列表
        /// </summary>
        public ObservableCollection<ExamPackage> ExamPackageList
        {
            // Every read filters Category 0 from PackageList into a new collection and, as a side
            // effect, sets IsShowRefreshBtn. With pages 1 and totalpages 3 the button shows; with
            // pages 3 and totalpages 3 it hides. When no paper has Category 0 the button state is
            // left unchanged.
            get
            {
                var list = PackageList.Where(w => w.Category == 0).ToList();
                if (list.Count > 0)
                {
                    if (pages != totalpages)
                    {
                        IsShowRefreshBtn = true;
                    }
                    else
                    {
                        IsShowRefreshBtn = false;
                    }
                    return new ObservableCollection<ExamPackage>(list);
                }
                return new ObservableCollection<ExamPackage>();
            }
        }
        /// <summary>
        /// 口语列表
        /// </summary>
        public ObservableCollection<ExamPackage> OralPackageList
        {
            // Category 1 entries copied into a new collection on each read, so changes to the
            // returned collection never reach PackageList.
            get => new ObservableCollection<ExamPackage>(PackageList.Where(w => w.Category == 1).ToList());
        }
        /// <summary>
        /// 试卷列表
        /// </summary>
        private List<ExamPackage> packageList = new List<ExamPackage>();
        /// <summary>
        /// List&lt;T&gt; doesn't override Equals, so this check compares references. Changing the
        /// current list in place raises nothing; only assigning a different list instance refreshes
        /// the bindings.
        /// </summary>
        private List<ExamPackage> _PackageList
        {
            get { return packageList; }
            set
            {
                if (Equals(_PackageList, value))
                {
                    return;
                }
                packageList = value;
                OnPropertyChanged("PackageList");
                OnPropertyChanged("ExamPackageList");
                OnPropertyChanged("OralPackageList");
                OnPropertyChanged("_PackageList");
            }
        }
        /// <summary>
        /// Repeats the derived-list notifications that _PackageList already raises, so one
        /// assignment notifies ExamPackageList and OralPackageList twice.
        /// </summary>
        public List<ExamPackage> PackageList
        {
            get
            {
                return _PackageList;
            }
            set
            {
                if (Equals(PackageList, value))
                {
                    return;
                }
                _PackageList = value;
                OnPropertyChanged("ExamPackageList");
                OnPropertyChanged("OralPackageList");
                OnPropertyChanged("PackageList");
            }
        }
        /// <summary>
        /// 试题列表
        /// </summary>
        private ObservableCollection<Examination> _ExaminationList = new ObservableCollection<Examination>();
        /// <summary>
        /// Replaced only from inside this class; each replacement also raises CanPushMultiExam so
        /// bindings on it re-read.
        /// </summary>
        public ObservableCollection<Examination> ExaminationList
        {
            get { return _ExaminationList; }
            private set
            {
                if (Equals(ExaminationList, value))
                {
                    return;
                }
                _ExaminationList = value;
                NotifyOfPropertyChange(() => ExaminationList);
                OnPropertyChanged("CanPushMultiExam");
                OnPropertyChanged("ExaminationList");
            }
        }

        /// <summary>
        /// 口语列表
        /// </summary>
        private ObservableCollection<OralQuestion> _OralList = new ObservableCollection<OralQuestion>();
        public ObservableCollection<OralQuestion> OralList
        {
            get { return _OralList; }
            private set
            {
                if (Equals(OralList, value))
                {
                    return;
                }
                _OralList = value;
                NotifyOfPropertyChange(() => OralList);
                OnPropertyChanged("OralList");
            }
        }

        private int examTypeIndex;
        public int ExamTypeIndex
        {
            get => examTypeIndex;
            set
            {
                if (examTypeIndex == value)
                {
                    return;
                }

                examTypeIndex = value;
                OnPropertyChanged(nameof(ExamTypeIndex));
            }
        }

        #endregion

        /// <summary>
        /// Maps a paper id to a list of strings. ExamList_SelectionChanged clears it and adds only
        /// the newly chosen paper, so after a selection it holds one key; InitExamList uses the
        /// first key to restore that selection.
        /// </summary>
        Dictionary<string, List<string>> ExamListSelected = new Dictionary<string, List<string>>();

        private bool _IsControlLoaded = false;
        private bool IsControlLoaded
        {
            get { return _IsControlLoaded; }
            set
            {
                if (value == _IsControlLoaded)
                {
                    return;
                }
                _IsControlLoaded = value;
                OnPropertyChanged("IsControlLoaded");
            }
        }

        public void InitExamList()
        {
            if (IsControlLoaded)
            {
                return;
            }
            // The flag is set before the background load starts, so a second call returns at once
            // while the first load is still running. A failed load clears it so a later call retries.
            IsControlLoaded = true;
            // Runs on the thread pool so the caller isn't blocked. ExamPackageList and
            // OralPackageList are read only after GetExamList and GetOralPackageList return, and
            // SeletedItem is set before its name and questions are read.
            Task.Run(() =>
            {
                GetExamList(1);
                if (ExamPackageList.Count > 0)
                {
                    // Restores the paper recorded in ExamListSelected by matching its id; when
                    // nothing is recorded the first paper is selected.
                    if (ExamListSelected.Count > 0)
                    {
                        String paperId = ExamListSelected.FirstOrDefault().Key;
                        SeletedItem = ExamPackageList.FirstOrDefault(w => w.PaperId == paperId);
                    }
                    else
                    {
                        SeletedItem = ExamPackageList.FirstOrDefault();
                    }
                    CurrentPackageName = SeletedItem.PaperName;
                    RefreshExamItemList(SeletedItem.PaperId);
                }
                // Oral packages load after the papers, and the first oral package's questions are
                // opened; the oral list keeps no saved selection.
                GetOralPackageList();
                if (OralPackageList.Count > 0)
                {
                    RefreshOralItemList(OralPackageList[0].PaperId);
                }
            }).ContinueWith(t =>
            {
                // t.Exception is the AggregateException holding whatever the task threw.
                LogHelper.Warn("试卷列表加载异常 异常信息：" + t.Exception.ToString());
                IsControlLoaded = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 试卷页面收到的网闸推送消息业务
        /// </summary>
        /// <param name="socketData"></param>
        public void OnMessage(SocketData socketData)
        {
            // The action field names the handler. An action "X" resolves to a public method X
            // declared on this class itself, not inherited, either instance or static, taking a
            // single SocketData parameter. OnMessage is excluded so a message can't route back
            // into this method.
            string action_method_name = socketData.action;
            MethodInfo pm = null;
            if (!string.IsNullOrEmpty(action_method_name) && action_method_name != nameof(OnMessage))
            {
                pm = typeof(ExamViewModel).GetMethod(action_method_name,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly,
                    null, new Type[1] { typeof(SocketData) }, null);
            }
            // An empty action, the name OnMessage or no matching method all end here: the message
            // is logged as JSON and dropped.
            if (pm == null)
            {
                LogHelper.Warn("WebSocket消息处理异常 信息：" + JsonConverter.Serialize(socketData) + "异常信息：未找到处理方法 " + action_method_name);
                return;
            }
            object[] para = new object[1] { socketData };
            try
            {
                // The call goes to the shared instance, not necessarily this object. An exception
                // thrown by the handler arrives wrapped by reflection and is logged with the
                // message instead of reaching the caller.
                pm.Invoke(ExamViewModel.GetInstance(), para);
            }
            catch (Exception ex)
            {
                LogHelper.Warn("WebSocket消息处理异常 信息：" + JsonConverter.Serialize(socketData) + "异常信息：" + ex.ToString());
            }
        }
        /// <summary>
        /// 当前选中的试卷
        /// </summary>
        private ExamPackage seletedItem;
        private ExamPackage _SeletedItem
        {
            get { return seletedItem; }
            set
            {
                if (Equals(seletedItem, value))
                {
                    return;
                }
                seletedItem = value;
                OnPropertyChanged("SeletedItem");
                OnPropertyChanged("_SeletedItem");
            }
        }
        public ExamPackage SeletedItem
        {
            get { return _SeletedItem; }
            set
            {
                if (Equals(SeletedItem, value))
                {
                    return;
                }
                _SeletedItem = value;
                NotifyOfPropertyChange(() => SeletedItem);
                OnPropertyChanged("SeletedItem");
            }
        }
        /// <summary>
        /// 当前试卷包名
        /// </summary>
        private string currentPackageName;
        private string _CurrentPackageName
        {
            get { return currentPackageName; }
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change.
                if (string.Equals(currentPackageName, value, StringComparison.Ordinal))
                {
                    return;
                }
                currentPackageName = value;
                OnPropertyChanged("CurrentPackageName");
                OnPropertyChanged("_CurrentPackageName");
            }
        }
        public string CurrentPackageName
        {
            get { return _CurrentPackageName; }
            set
            {
                if (string.Equals(_CurrentPackageName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _CurrentPackageName = value;
                NotifyOfPropertyChange(() => CurrentPackageName);
                OnPropertyChanged("CurrentPackageName");
            }
        }

        /// <summary>
        /// 更改当前的试卷ID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ExamList_SelectionChanged(object sender, EventArgs e)
        {
            // Turns off select-all before the question list is replaced.
            IsMultiSelectedAll = false;
            // Clearing before the Add below is needed: Dictionary.Add throws on a duplicate key,
            // so selecting the same paper again would fail otherwise. Afterwards the map holds
            // only the new paper with an empty list.
            ExamListSelected.Clear();
            CurrentPackageName = SeletedItem.PaperName;
            RefreshExamItemList(SeletedItem.PaperId);

            ExamListSelected.Add(SeletedItem.PaperId, new List<string>());

            //关闭多选框
            ExamView.GetInstance().SetPopup(false);
        }
    }
}
