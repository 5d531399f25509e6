/*
 * Builds and maintains the tab strip of whiteboard and courseware pages for a class room, and
 * restores it when the room is set up. UpdatePageInfo runs the setup as a chain: it fetches the
 * whiteboard list, then the saved restore data, then rebuilds boards, courseware, exam and praise
 * tabs, and finally, on the dispatcher, sorts the tabs and reselects the page that was current
 * when setup began. RecoverCourseware reads recoverData, so recoverData must be assigned before it
 * runs. UpdatePage moves the selected courseware tab by a page delta and sends the resulting index
 * to the server. The static GetInstance accessor and several other singleton view models tie this
 * class to the rest of the UI.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaTo.Pages
{
    public partial class WhiteBoardListViewModel : Screen
    {
        private ObservableCollection<TabPage> _tabList;

        public ObservableCollection<TabPage> tabList
        {
            get { return _tabList; }
            set
            {
                if (Object.Equals(this.tabList, value)) return;
                _tabList = value;
                this.NotifyOfPropertyChange(() => this.tabList);
                this.OnPropertyChanged("tabList");
            }
        }

        private int _selectedIndex;

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                this.OnPropertyChanged("selectedIndex");
            }
        }

        private TabPage _selectedItem;

        public TabPage selectedItem
        {
            get { return this._selectedItem; }
            set
            {
                if (Object.Equals(this._selectedItem, value)) return;
                this._selectedItem = value;
                this.OnPropertyChanged("selectedItem");
                this.NotifyOfPropertyChange(() => this.selectedItem);
            }
        }

        /// <summary>
        /// Set to true at the start of UpdatePageInfo and only cleared inside its final dispatched
        /// step, so it stays true throughout the asynchronous setup.
        /// </summary>
        private bool _IsCodeAutoChangeIndex;

        public bool IsCodeAutoChangeIndex
        {
            get { return _IsCodeAutoChangeIndex; }
            set
            {
                if (_IsCodeAutoChangeIndex == value) return;
                _IsCodeAutoChangeIndex = value;
                this.OnPropertyChanged("IsCodeAutoChangeIndex");
            }
        }

        private string _coursewarePageId;
        public string coursewarePageId
        {
            get { return _coursewarePageId; }
            set
            {
                if (string.Equals(_coursewarePageId, value, StringComparison.Ordinal)) return;
                _coursewarePageId = value;
                this.OnPropertyChanged("coursewarePageId");
            }
        }

        private bool _IsPrevUpload;

        public bool IsPrevUpload
        {
            get { return _IsPrevUpload; }
            set
            {
                if (_IsPrevUpload == value) return;
                _IsPrevUpload = value;
                this.OnPropertyChanged("IsPrevUpload");
            }
        }

        /// <summary>
        /// Holds the final tab-ordering and reselection step built by UpdatePageInfo, so that it
        /// can be run later when IsPrevUpload kept it from running immediately.
        /// </summary>
        private Action _OnUpdatedPageInfo;

        public Action OnUpdatedPageInfo
        {
            get { return this._OnUpdatedPageInfo; }
            set
            {
                if (Object.Equals(this._OnUpdatedPageInfo, value)) return;
                this._OnUpdatedPageInfo = value;
                this.OnPropertyChanged("OnUpdatedPageInfo");
            }
        }

        private bool _IsUploadPopOpen;

        public bool IsUploadPopOpen
        {
            get { return _IsUploadPopOpen; }
            set
            {
                if (_IsUploadPopOpen == value) return;
                _IsUploadPopOpen = value;
                this.OnPropertyChanged("IsUploadPopOpen");
            }
        }

        private double _TabItemWidth;

        public double TabItemWidth
        {
            get { return _TabItemWidth; }
            set
            {
                if (_TabItemWidth == value) return;
                _TabItemWidth = value;
                this.OnPropertyChanged("TabItemWidth");
                this.NotifyOfPropertyChange(() => this.TabItemWidth);
            }
        }

        private List<TabPage> _DeleteFileList = new List<TabPage>();

        public List<TabPage> DeleteFileList
        {
            get { return _DeleteFileList; }
            set
            {
                if (Object.Equals(this.DeleteFileList, value)) return;
                this._DeleteFileList = value;
                this.NotifyOfPropertyChange(() => this.DeleteFileList);
                this.OnPropertyChanged("DeleteFileList");
            }
        }

        /// <summary>
        /// Server restore result from UpdatePageInfo; RecoverCourseware reads its courseware
        /// entries to restore each tab's page index.
        /// </summary>
        private RecoverData _recoverData;
        public RecoverData recoverData
        {
            get { return _recoverData; }
            set
            {
                if (object.Equals(this._recoverData, value)) return;
                _recoverData = value;
                this.OnPropertyChanged("recoverData");
            }
        }

        private bool _IsInit = false;
        private bool IsInit
        {
            get { return _IsInit; }
            set
            {
                if (_IsInit == value) return;
                _IsInit = value;
                this.OnPropertyChanged("IsInit");
            }
        }

        public WhiteBoardListViewModel()
        {
            // Overwrites the static instance on every construction, so GetInstance returns the
            // most recently constructed view model rather than necessarily the first one.
            _whiteBoardListViewModel = this;
            tabList = new ObservableCollection<TabPage>();
        }

        /// <summary>
        /// Creates an instance only when none has been stored yet; otherwise it returns the stored
        /// one, which the constructor may already have set.
        /// </summary>
        public static WhiteBoardListViewModel GetInstance()
        {
            if (_whiteBoardListViewModel == null)
            {
                lock (_Lock)
                {
                    _whiteBoardListViewModel = new WhiteBoardListViewModel();
                }
            }
            return _whiteBoardListViewModel;
        }

        public void OpenPop()
        {
            // Because the setter returns early on an equal value, setting false first guarantees
            // that assigning true raises a change notification even if the pop-up flag was already
            // true.
            IsUploadPopOpen = false;
            IsUploadPopOpen = true;
        }

        public void UpdatePageInfo()
        {
            LogHelper.Info("白板初始化：标签初始化");
            try
            {
                IsCodeAutoChangeIndex = true;
                // Captured before any request is sent, so the later reselection targets the page
                // that was current at the start, not one changed during the asynchronous calls.
                string currentId = WhiteboardManager.GetCurrentPage();
                // The two requests are nested: restore data is requested only after the whiteboard
                // list has arrived and been stored in RoomInfo, and each failure callback only
                // shows the error message.
                HttpRequest.getWhiteBoardList((whiteboardList) =>
                {
                    RoomInfo.WhiteboardList = whiteboardList;
                    HttpRequest.restoreWhiteBoardDataList((retData) =>
                     {
                         try
                         {
                             // Must be assigned before RecoverCourseware, because that method's
                             // dispatched loop reads recoverData.result.coursewares.
                             this.recoverData = retData;
                             WhiteboardManager.UpdateBoards();
                             RecoverWhiteboard();
                             LogHelper.Info("白板初始化：白板初始化完成");

                             RecoverCourseware();
                             ExamViewModel.GetInstance().RecoverMultiSelectedExam();
                             RecoverExamTab();
                             SmallClassPkViewModel.GetInstance().RecoverPraiseTab("");
                             // The completion work runs later on the dispatcher, so exceptions
                             // thrown inside it are not caught by either surrounding try block.
                             DispatcherManager.BeginInvoke(() =>
                             {
                                 LogHelper.Info("白板初始化：试题初始化完成");

                                 IsCodeAutoChangeIndex = false;
                                 OnUpdatedPageInfo = () =>
                                 {
                                     SetCover();
                                     // Replaces the collection with a new one sorted by
                                     // CreateTime, so tabs added by the different recover steps
                                     // end up in creation order; only the first tab after sorting
                                     // gets IsRightAngle.
                                     tabList = new ObservableCollection<TabPage>(tabList.OrderBy(w => w.CreateTime).ToList());
                                     if (tabList.Count > 0)
                                         tabList[0].IsRightAngle = true;
                                     RecoverTabSelect(currentId);
                                     RecoverAiStudeyAtlas();
                                 };
                                 // When IsPrevUpload is true, the step is only stored in
                                 // OnUpdatedPageInfo and is not run here.
                                 if (!IsPrevUpload) OnUpdatedPageInfo();
                                 LogHelper.Info("白板初始化：恢复选中标签和页码完成");



                                 LogHelper.Info("白板初始化：课件初始化完成");
                                 // The login window is closed and the mask hidden only when the
                                 // live side has also reported that it is initialised.
                                 RoomInfo.RoomState.IsBoardListInit = true;
                                 if (RoomInfo.RoomState.IsLiveInit)
                                 {
                                     LoginViewModel.GetInstance().RequestClose();
                                     MainViewModel.GetInstance().IsShowMask = false;
                                 }
                             });


                         }
                         catch (Exception e)
                         {
                             LogHelper.Info("白板初始化失败：" + e.ToString());
                             MainViewModel.GetInstance().ShowAlert("初始化教室失败！");
                         }
                     }, (errMsg) =>
                     {
                         MainViewModel.GetInstance().ShowAlert(errMsg);
                     });
                }, (err) =>
                {
                     MainViewModel.GetInstance().ShowAlert(err);
                 });



            }
            catch (Exception ex)
            {
                // Catches only exceptions raised while the requests are being started; failures
                // inside the callbacks are handled by their own handlers.
                LogHelper.Info("白板初始化失败：" + ex.ToString());
                MainViewModel.GetInstance().ShowAlert("初始化教室失败！");

            }
        }
        /// <summary>
        /// 根据当前页码定位标签
        /// </summary>
        /// <param name="pageId"></param>
        public void RecoverTabSelect(string pageId)
        {
            // With an empty page id or no tabs, no tab is selected, but the tab width and bottom
            // panel are still refreshed below.
            if (!string.IsNullOrEmpty(pageId) && tabList.Count != 0)
            {
                selectedIndex = GetTabIndex(pageId);
                if (tabList[selectedIndex].Whiteboard.Type == WhiteboardType.Courseware)
                {
                    // The page id is parsed into a Whiteboard to get its Index and FileId, where
                    // Index is treated as 1-based: an Index of 3 sets CoursewarePageIndex to 3 and
                    // the tab's currentIndex to 2.
                    Whiteboard temp = new Whiteboard(pageId);
                    WhiteboardManager.SetScale(WhiteBoardViewModel.GetInstance().Scalesize);
                    // The saved position is used only when the page has a nonzero index and its
                    // file still belongs to a loaded courseware tab; otherwise the tab opens on
                    // the first page of its whiteboard list.
                    if (temp.Index != 0 && tabList.Find(WhiteboardType.Courseware).Where(w => w.BaseInfo != null && w.BaseInfo.ToCourseware().fileId == temp.FileId).Count() > 0)
                    {
                        WhiteBoardViewModel.GetInstance().CoursewarePageIndex = temp.Index;
                        tabList[selectedIndex].BaseInfo.ToCourseware().currentIndex = temp.Index - 1;
                    }
                    else
                    {
                        WhiteboardManager.SwitchPage(tabList[selectedIndex].BaseInfo.ToCourseware().whiteboardList[0], 1);
                    }
                    WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = true;
                    // A courseware type of 1 is the only case that shows the animation controls.
                    if (tabList[selectedIndex].BaseInfo.ToCourseware().type == 1)
                    {
                        WhiteBoardViewModel.GetInstance().AnimationControlDisplay = true;
                    }
                    else
                    {
                        WhiteBoardViewModel.GetInstance().AnimationControlDisplay = false;
                    }
                    // The page total comes from the number of whiteboard pages mapped to the file,
                    // not from maxPage.
                    WhiteBoardViewModel.GetInstance().CoursewarePageTotal = tabList[selectedIndex].BaseInfo.ToCourseware().whiteboardList.Count;
                }
                else
                {
                    // Ordinary whiteboard tabs are switched with 0 as the second argument, while
                    // courseware switches pass 1.
                    WhiteboardManager.SwitchPage(new Whiteboard(tabList[selectedIndex].Whiteboard.PageId).PageId, 0);
                }
            }
            //课件和白板都需要设置
            SetTabWith();
            WhiteBoardViewModel.GetInstance().SetBottomPanel();
        }
        /// <summary>
        /// Returns a tab index and falls back to 0 when nothing matches, so callers can index
        /// tabList directly when it is not empty.
        /// </summary>
        private int GetTabIndex(string currentId)
        {
            if (currentId != "#DEFAULT")
            {
                // Ids that do not end with "#DEFAULT" are looked up in each courseware tab's page
                // list; for example, an id listed in the second tab's whiteboardList returns 1.
                if (!currentId.EndsWith("#DEFAULT"))
                {
                    foreach (var item in tabList)
                    {
                        if (item.BaseInfo != null && item.BaseInfo.InfoType == WhiteboardType.Courseware)
                        {
                            if (item.BaseInfo.ToCourseware().whiteboardList.Contains(currentId))
                            {
                                return tabList.IndexOf(item);
                            }
                        }
                    }
                }
                else
                {
                    // Ids that end with "#DEFAULT" are matched against each tab's own PageId; when
                    // none matches, IndexOf on the null result gives -1, which becomes 0.
                    int index = tabList.IndexOf(tabList.Where(w => w.Whiteboard.PageId == currentId).FirstOrDefault());
                    if (index == -1)
                        index = 0;
                    return index;
                }
            }
            return 0;
        }

        /// <summary>
        /// 课件翻页接口
        /// </summary>
        /// <param name="pageCount"></param>
        public void UpdatePage(int pageCount)
        {
            // Computes the target index from the current index and the delta; for example,
            // currentIndex 4 with pageCount 1 and maxPage 5 gives 5, which fails the range check
            // and leaves the page unchanged.
            int newIndex = selectedItem.BaseInfo.ToCourseware().currentIndex + pageCount;
            LogHelper.Info("白板操作：课件翻页");
            try
            {

                if (newIndex >= 0 && newIndex < selectedItem.BaseInfo.ToCourseware().maxPage)
                {
                    selectedItem.BaseInfo.ToCourseware().currentIndex = selectedItem.BaseInfo.ToCourseware().currentIndex + pageCount;
                    // The switch reads currentIndex when the dispatcher runs it, so it uses the
                    // value already updated above.
                    DispatcherManager.BeginInvoke(() =>
                    {
                        WhiteboardManager.SwitchPage(selectedItem.BaseInfo.ToCourseware().whiteboardList[selectedItem.BaseInfo.ToCourseware().currentIndex], 1);
                    });
                }

                // The save is sent even when the range check rejected the move, so it reports the
                // unchanged index; the file is identified by its first whiteboard page id.
                Task.Run(() =>
                {
                    HttpRequest.saveWhiteBoardCourseware(selectedItem.BaseInfo.ToCourseware().whiteboardList[0], selectedItem.BaseInfo.ToCourseware().currentIndex, (errMsg) =>
                    {
                        LogHelper.Error("白板操作：翻页失败 " + errMsg);
                    });
                });
            }
            catch (Exception ex)
            {
                LogHelper.Info("白板操作：课件翻页异常：" + ex.Message);
            }
        }
        public void RecoverCourseware()
        {
            CoursewareListViewModel.GetInstance().RefreshList();
            // Only courseware records for this room that are marked both displayed and loaded
            // become tabs.
            List<Courseware> coursewaresList = CoursewareAccesser.GetCoursewareFiles(new Courseware() { roomID = RoomInfo.RoomNo.ToInt32(), isDisplay = true, isLoaded = true });

            // Tabs are added on the dispatcher because tabList is a bound ObservableCollection.
            DispatcherManager.BeginInvoke(() =>
            {
                foreach (var item in coursewaresList)
                {
                    // Collects the page ids of the file's boards in timestamp order; that order
                    // defines page numbering, so currentIndex n maps to whiteboardList[n].
                    List<String> wbList = WhiteboardManager.CoursewareBoards.Where(w => w.FileId == item.fileId).OrderBy(w => w.TimeStamp).Select(p => p.PageId).ToList();
                    // A file with no boards gets an alert and no tab; this also keeps wbList[0]
                    // below from indexing an empty list.
                    if (wbList.Count == 0)
                    {
                        MainViewModel.GetInstance().ShowAlert(String.Format("{0} 已失效，请重新上传", item.descript));
                        continue;
                    }

                    // Each new tab starts at page index 0 and uses the file's first page as its
                    // own whiteboard.
                    TabPage tab = new TabPage()
                    {
                        PageName = item.descript,
                        CreateTime = item.createTime,
                        BaseInfo = new Courseware()
                        {
                            id = item.id,
                            descript = item.descript,
                            previewUrl = item.previewUrl,
                            maxPage = item.maxPage,
                            currentIndex = 0,
                            type = item.type,
                            h5Url = item.h5Url,
                            url = item.url,
                            fileId = item.fileId,
                            whiteboardList = wbList,
                        },
                        Whiteboard = new Whiteboard(wbList[0])
                        {
                            Type = WhiteboardType.Courseware,
                            Name = item.descript
                        }
                    };

                    this.tabList.Add(tab);
                }
                // Restores the saved page index for each tab whose page list contains the saved
                // whiteboard id; saved entries that match no tab are skipped.
                foreach (CoursewareData item in recoverData.result.coursewares)
                {
                    TabPage tabPage = tabList.Find(WhiteboardType.Courseware).Where(w => w.BaseInfo.ToCourseware().whiteboardList.Contains(item.whiteBoardId)).FirstOrDefault();
                    if (tabPage != null)
                    {
                        tabPage.BaseInfo.ToCourseware().currentIndex = item.currentIndex.ToInt32();
                    }
                }
            });
        }
    }
}
