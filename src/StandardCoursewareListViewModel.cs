/*
 * Holds the standardized courseware page list and drives paging through it. Pages arrive from
 * HttpRequest.getStandardCoursewarePages in CallbackInitStandardCourseware, which on the
 * dispatcher refills StandardCoursewarePages and adds or removes the "StandardCourseware" entry in
 * the courseware list. The paging methods hand the list to StandardCoursewareManager. In its
 * completion callbacks they refresh the selection and move scale entries in
 * WhiteBoardViewModel.ScaleSizes from a page-number key to the page's whiteboard id.
 * SetCoursewarePageRelation, which the constructor registers with the manager, pairs pages with
 * whiteboards and saves that pairing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;
using CaltaTo.Utils.Logger;

namespace CaltaTo.Pages
{
    /// <summary>
    /// One instance is shared through the static _instance. Both GetInstance and the public
    /// constructor set it, so the instance built last is the one other code reaches.
    /// </summary>
    public class StandardCoursewareListViewModel : Screen
    {
        /// <summary>
        /// 标准化课件列表
        /// </summary>
        private ObservableCollection<StandardCoursewarePage> _standardCoursewarePages = new ObservableCollection<StandardCoursewarePage>();
        /// <summary>
        /// Replacing the collection raises a change only when Equals reports a different object.
        /// The code here mostly changes the existing collection in place with Clear and Add, which
        /// the collection reports itself.
        /// </summary>
        public ObservableCollection<StandardCoursewarePage> StandardCoursewarePages
        {
            get
            {
                return _standardCoursewarePages;
            }
            set
            {
                if (Equals(StandardCoursewarePages, value)) return;
                this._standardCoursewarePages = value;
                this.OnPropertyChanged("StandardCoursewarePages");
            }
        }

        /// <summary>
        /// Creates the instance only while _instance is null; once it is set, later calls return it
        /// unchanged.
        /// </summary>
        public static StandardCoursewareListViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new StandardCoursewareListViewModel();
                }
            }

            return _instance;

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public StandardCoursewareListViewModel()
        {
            _instance = this;
            // Registers this instance's SetCoursewarePageRelation as the manager's callback, so
            // each construction replaces the previously registered delegate.
            StandardCoursewareManager.SetCoursewarePageRelation = SetCoursewarePageRelation;
        }

        /// <summary>
        /// 回退到课件列表
        /// </summary>
        public void BackToCoursewareList()
        {
            // Leaves this view by setting the shared courseware list back to the plain list mode.
            CoursewareListViewModel.GetInstance().CoursewareListType = CoursewareListType.CoursewareList;
        }

        /// <summary>
        /// 预览课件页面
        /// </summary>
        /// <param name="page"></param>
        public void PreviewPage(StandardCoursewarePage page)
        {
            // The selection is refreshed only when the switch reports completion, while the
            // whiteboard list activation below runs at once without waiting for it.
            StandardCoursewareManager.SwitchToPage(page, true, (ret) =>
            {
                StandardCoursewareManager.SetSelected(StandardCoursewarePages);
            });
            WhiteBoardListViewModel.GetInstance().ActiveStandardCourseware();
        }
        /// <summary>
        /// 标准化课件添加
        /// </summary>
        public void OnStandardCoursewareAdd(StandardCoursewarePage coursewarePage)
        {
            try
            {
            
                // Order matters: whiteboard ids are attached to the pages before the switch, the
                // selection is refreshed after it, and the page leaves LoadingFileList last. An
                // exception at any step skips the remaining steps and is only logged.
                SetCoursewarePageRelation(coursewarePage);
                StandardCoursewareManager.SwitchToPage(coursewarePage, true, null);
                StandardCoursewareManager.SetSelected(StandardCoursewarePages);
                StandardCoursewareManager.LoadingFileList.Remove(coursewarePage);
            }
            catch (Exception e)
            {
                LogHelper.Error(e.ToString());
            }
        }
        /// <summary>
        /// Gives every h5Doc page of the same courseware as coursewarePage a whiteboard from the
        /// file's board list, then saves the pairs. Courseware identity is compared by
        /// Courseware.id after ToCoursewareData parses each PageData, so non-h5Doc pages and pages
        /// of other coursewares are left untouched.
        /// </summary>
        public void SetCoursewarePageRelation(StandardCoursewarePage coursewarePage)
        {
            List<string> fileBoardList = WhiteboardManager.GetFileBoardList(coursewarePage.FileId);
            // Reads the pages through GetInstance rather than this, so they come from the shared
            // instance; sorting by PageNo fixes the order of entries in the saved relation list.
            List<StandardCoursewarePage> pageList = GetInstance().StandardCoursewarePages.
                Where(w => w.Type == "h5Doc" 
                           && StandardCoursewareManager.ToCoursewareData(w.PageData).Courseware.id == 
                           StandardCoursewareManager.ToCoursewareData(coursewarePage.PageData).Courseware.id)
                .OrderBy(w => w.PageNo).ToList();
            List<CoursewarePageRelation> relation = new List<CoursewarePageRelation>();
            for (int i = 0; i < pageList.Count; ++i)
            {
                // Each page's 1-based Index picks its board: a page with Index 3 takes
                // fileBoardList[2], and Index 1 takes the first board.
                pageList[i].WhiteBoardId = fileBoardList[StandardCoursewareManager.ToCoursewareData(pageList[i].PageData).Index-1];
                relation.Add(new CoursewarePageRelation(){resourceId = pageList[i].PageId,whiteBoardId = pageList[i].WhiteBoardId });
            }
            // Saving runs on a thread pool task and the method returns before it finishes; by then
            // WhiteBoardId is already set on every matched page.
            Task.Run(() =>
            {
                HttpRequest.saveWhiteBoardRelationList(relation, ResourceType.STANDARD);
            });
        }
        /// <summary>
        /// 加载标准化课件列表
        /// </summary>
        public void LoadStandardCoursewareList()
        {
            // Success goes to CallbackInitStandardCourseware; failure is only logged and leaves
            // the current pages as they are.
            HttpRequest.getStandardCoursewarePages(CallbackInitStandardCourseware, errMsg =>
            {
                LogHelper.Error("获取标准化课件列表失败：" + errMsg);
            });
        }
        
        /// <summary>
        /// 翻下页
        /// </summary>
        public void GoToStandardCoursewareNextPage()
        {
            // In the completion callback, fileId is the FileId of the first page whose FileId is
            // neither null nor "#DEFAULT". ScaleSizes is keyed first by that file and then by a
            // page key.
            StandardCoursewareManager.GoToNext(StandardCoursewarePages,true, (page) =>
            {
                string boardId = page.WhiteBoardId;
                string fileId = StandardCoursewarePages
                    .FirstOrDefault(w => w.FileId != "#DEFAULT" && w.FileId != null).FileId;
                // A scale value stored under the page number, e.g. "4" for PageNo 4, is moved to a
                // key equal to the page's whiteboard id. Nothing moves when the page has no
                // whiteboard id, or when the file key or the page-number key is absent.
                if (!string.IsNullOrEmpty(boardId) && WhiteBoardViewModel.GetInstance(null).ScaleSizes.ContainsKey(fileId))
                {
                    if (WhiteBoardViewModel.GetInstance(null).ScaleSizes[fileId]
                        .ContainsKey(page.PageNo.ToString() ?? ""))
                    {
                        int val;
                        WhiteBoardViewModel.GetInstance(null).ScaleSizes[fileId]
                            .TryGetValue(page.PageNo.ToString() ?? "", out val);
                        WhiteBoardViewModel.GetInstance(null).ScaleSizes[fileId]
                            .Add(page.WhiteBoardId, val);
                        WhiteBoardViewModel.GetInstance(null).ScaleSizes[fileId]
                            .Remove(page.PageNo.ToString() ?? "");
                    }
                }
                // Both steps run only after the manager reports that it has moved to the next
                // page.
                StandardCoursewareManager.UpdateCurrentIndex();
                StandardCoursewareManager.SetSelected(StandardCoursewarePages);
            });
        }

        /// <summary>
        /// 翻上页
        /// </summary>
        public void GoToStandardCoursewarePrevPage()
        {
            // Unlike the next-page path, no scale entry is moved here; only the index and the
            // selection are refreshed after the move.
            StandardCoursewareManager.GoToPreview(StandardCoursewarePages,true, (page) =>
            {
                StandardCoursewareManager.UpdateCurrentIndex();
                StandardCoursewareManager.SetSelected(StandardCoursewarePages);
            });
        }

        /// <summary>
        /// 按序切页
        /// </summary>
        /// <param name="index"></param>
        public void SwitchPage(int index)
        {
            // index is zero-based while PageNo is one-based, so index 0 selects the page with
            // PageNo 1.
            StandardCoursewarePage page = StandardCoursewarePages.FirstOrDefault(w => w.PageNo == index + 1);
            // The board id is read before the switch so the callback can compare it with
            // ret.WhiteBoardId after the switch.
            string strBoardId = page.WhiteBoardId;
            string strFileId = StandardCoursewarePages
                .FirstOrDefault(w => w.FileId != "#DEFAULT" && w.FileId != null).FileId;
            StandardCoursewareManager.SwitchToPage(page, true, (ret) =>
            {
                // The scale entry moves only when the page had no whiteboard id before switching
                // and has one now, that is, on the switch that first gives it a board. The move is
                // the same page-number-to-board-id rekey as in GoToStandardCoursewareNextPage.
                if (string.IsNullOrEmpty(strBoardId) && !string.IsNullOrEmpty(ret.WhiteBoardId) && WhiteBoardViewModel.GetInstance(null).ScaleSizes.ContainsKey(strFileId))
                {
                    if (WhiteBoardViewModel.GetInstance(null).ScaleSizes[strFileId]
                        .ContainsKey(ret.PageNo.ToString() ?? ""))
                    {
                        int val;
                        WhiteBoardViewModel.GetInstance(null).ScaleSizes[strFileId]
                            .TryGetValue(ret.PageNo.ToString() ?? "", out val);
                        WhiteBoardViewModel.GetInstance(null).ScaleSizes[strFileId]
                            .Add(ret.WhiteBoardId, val);
                        WhiteBoardViewModel.GetInstance(null).ScaleSizes[strFileId]
                            .Remove(ret.PageNo.ToString() ?? "");
                    }
                }
                StandardCoursewareManager.SetSelected(StandardCoursewarePages);
            });
        }

        /// <summary>
        /// 展示下五页
        /// </summary>
        public void ShowNextPage()
        {
            // Reveals the next batch of thumbnails, starting at the last displayed page. If that
            // page sits at index 9, indices 9 through 13 are marked displayed and given their
            // thumbnail URL. The Count check stops at the end of the list, so fewer than five
            // pages change near the end.
            StandardCoursewarePage item = StandardCoursewarePages.LastOrDefault(w => w.IsDisplay);
            int itemindex = StandardCoursewarePages.IndexOf(item);
            for (int i = itemindex; i < itemindex + 5; i++)
            {
                if (StandardCoursewarePages.Count > i)
                {
                    StandardCoursewarePages[i].IsDisplay = true;
                    StandardCoursewarePages[i].IsImageDisplay = true;
                    StandardCoursewarePages[i].ImageUrl = StandardCoursewarePages[i].ThumbnailUrl;
                }
            }
        }

        /// <summary>
        /// Shared instance set by GetInstance and by the constructor; _Lock covers only the
        /// creation inside GetInstance.
        /// </summary>
        private static StandardCoursewareListViewModel _instance = null;
        private static object _Lock = new object();

        private void CallbackInitStandardCourseware(List<StandardCoursewarePage> pageList)
        {
            // Const.ImageCount is set from the raw list count before dispatching, so it changes
            // even when the list is empty.
            Const.ImageCount = pageList.Count;
            // All collection changes below run through DispatcherManager.BeginInvoke rather than
            // on the thread that delivered the callback.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                // The "StandardCourseware" entry is inserted at the top of the courseware list
                // only if no entry with that fileId exists, so repeated loads don't duplicate it.
                bool hasAdd = CoursewareListViewModel.GetInstance().CoursewareList.Any(w => w.fileId == "StandardCourseware");
                if (pageList.Count > 0)
                {
                    if (!hasAdd)
                    {
                        CoursewareListViewModel.GetInstance().CoursewareList.Insert(0, new Courseware()
                        {
                            coursewareType = CoursewareFileType.standard,
                            descript = "标准化课件",
                            fileId = "StandardCourseware",
                        });
                        
                    }

                    // The old pages are cleared and every new page is added already visible, with
                    // its thumbnail as its image, so a full load leaves nothing for ShowNextPage
                    // to reveal.
                    StandardCoursewarePages.Clear();

                    foreach (StandardCoursewarePage standardCoursewarePage in pageList)
                    {
                        standardCoursewarePage.IsDisplay = true;
                        standardCoursewarePage.IsImageDisplay = true;
                        standardCoursewarePage.ImageUrl = standardCoursewarePage.ThumbnailUrl;
                        StandardCoursewarePages.Add(standardCoursewarePage);
                    }
                    // The total page count is refreshed only when the selected whiteboard is a
                    // standard courseware board.
                    if(WhiteBoardListViewModel.GetInstance().selectedItem!=null&&WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type==WhiteboardType.StandardCourseware)
                        StandardCoursewareInfoViewModel.GetInstance().UpdateTotalPageCount();
                }
                else
                {
                    // An empty result removes the "StandardCourseware" entry from the courseware
                    // list, while StandardCoursewarePages keeps its previous contents.
                    CoursewareListViewModel.GetInstance().CoursewareList.Remove(CoursewareListViewModel.GetInstance().CoursewareList.FirstOrDefault(w => w.fileId == "StandardCourseware"));
                }
            }));
        }

    }
}
