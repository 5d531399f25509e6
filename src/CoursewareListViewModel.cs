/*
 * Keeps the room's courseware list, which the UI binds to, in step with the server and a local
 * cache, and opens the selected courseware as a whiteboard tab. UpdateList and RefreshList fetch
 * the list over HTTP on a worker task and fill in missing file ids from RoomInfo.WhiteboardList.
 * They then read the cached records and, on the dispatcher, add new items to CoursewareList and
 * the cache and drop cached items the server no longer returns, before reloading the standard and
 * AI-atlas lists. PreviewCourseware branches on SelectedCourseware's type to OpenNormalCourseware
 * or OpenAiAtlas, which add or select tabs in WhiteBoardListViewModel. MenuClick deletes on the
 * server, then in the cache and the list. Most members read SelectedCourseware, so it has to be
 * set before they are called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Stylet screen whose properties raise change notifications through OnPropertyChanged, so
    /// bound views see every assignment that changes a value.
    /// </summary>
    public class CoursewareListViewModel : Screen
    {
        /// <summary>
        /// 实例化对象
        /// </summary>
        /// <returns></returns>
        public static CoursewareListViewModel GetInstance()
        {
            // The instance is created on the first call only while none exists; the constructor
            // also stores itself, so an instance built elsewhere becomes the one returned here.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance    = new CoursewareListViewModel();
                }
            }
            return _instance;
        }


        /// <summary>
        /// Shared by GetInstance and the constructor; other view models and views reach this screen
        /// only through it.
        /// </summary>
        private static CoursewareListViewModel _instance = null;                                    //实例化对象
        /// <summary>
        /// Lock object taken by GetInstance around creating the instance.
        /// </summary>
        private static object _Lock = new object();
        
        /// <summary>
        /// 课件类型
        /// </summary>
        private CoursewareListType _CoursewareListType ;
        
        /// <summary>
        /// 标准课件列表model
        /// </summary>
        private StandardCoursewareListViewModel _StandardCoursewareListViewModel = StandardCoursewareListViewModel.GetInstance();
        
        /// <summary>
        /// 课件列表
        /// </summary>
        private ObservableCollection<Courseware> _CoursewareItems = new ObservableCollection<Courseware>();
       
        /// <summary>
        /// 是否正在刷新列表
        /// </summary>
        private bool _IsRefreshingList;
        
        /// <summary>
        /// 当前选择的课件
        /// </summary>
        private Courseware _SelectedCourseware;

        /// <summary>
        /// Assigning _instance here means the most recently constructed instance replaces any
        /// earlier one for every later GetInstance caller.
        /// </summary>
        public CoursewareListViewModel()
        {
            _instance = this;
        }


        /// <summary>
        /// 更新课件队列
        /// </summary>
        public void UpdateList()
        {
            // The HTTP request and the cache read run on a worker task, and every change to the
            // bound collection is posted back through DispatcherManager.
            Task.Run(() =>
                     {
                         // A null result means the request failed: the user gets an alert, and
                         // neither the list nor the cache is touched.
                         var coursewares = HttpRequest.RequestCoursewareInfo().result;
                         if (coursewares == null)
                         {
                             MainViewModel.GetInstance().ShowAlert("课件列表更新失败，请重试");

                             return;
                         }
                         // Server items without a fileId borrow one from the room's whiteboards:
                         // the first Courseware-type board whose CoursewareId equals the item id
                         // supplies it, and items that already have a fileId keep theirs.
                         foreach (var item in coursewares)
                         {
                             if (string.IsNullOrEmpty(item.fileId))
                             {
                                 //v3.3.0 更新文件列表时，若没有fileid，则尝试赋值
                                 var dbFileId = RoomInfo.WhiteboardList.FirstOrDefault(w => w.Type == WhiteboardType.Courseware && w.CoursewareId == item.id)?.FileId;
                                 if (dbFileId != null)
                                 {
                                     item.fileId = dbFileId;
                                 }
                             }
                         }
                         // Cached records are queried by room number only, so this holds every
                         // cached courseware of the current room.
                         var dbCoursewares = CoursewareAccesser.GetCoursewareFiles(new Courseware()
                                                                                   {
                                                                                       roomID = RoomInfo.RoomNo.ToInt32()
                                                                                   });

                         // The add/remove pass runs on the dispatcher because CoursewareList is
                         // bound to the view and is changed there.
                         DispatcherManager.BeginInvoke(() =>
                                                       {

                                                           var addCoursewares = new System.Collections.Generic.List<Courseware>();
                                                           var removeCoursewares = new System.Collections.Generic.List<Courseware>();
                                                           
                                                           if (coursewares.Count == 0)
                                                           {
                                                               //如果联网数据为空
                                                               removeCoursewares.AddRange(coursewares);
                                                           }
                                                           else
                                                           {

                                                               // Example: server ids 1 and 2, cached ids 2 and 3.
                                                               // Item 1 is added to the list and the cache, 2 is
                                                               // left as it is, and 3 is removed from both further
                                                               // down.
                                                               foreach (var item in coursewares)
                                                               {
                                                                   // Items whose extraData does not deserialize are
                                                                   // skipped for adding, but they still count as
                                                                   // present on the server in the removal pass below.
                                                                   var extraData = JsonConverter.Deserialize<dynamic>(item.extraData);
                                                                   if (extraData != null)
                                                                   {
                                                                       // Resolution comes from the "resolution" key of
                                                                       // extraData and is later passed to the transcode
                                                                       // call in OpenNormalCourseware.
                                                                       item.resolution = extraData["resolution"];

                                                                       // Only ids missing from the cache are added, so
                                                                       // items already cached keep their existing list
                                                                       // entries and cached fields.
                                                                       if (!dbCoursewares.Any(w => w.id == item.id))
                                                                       {
                                                                           // The file type is set before the item enters the
                                                                           // list, as in AddToCoursewareList and
                                                                           // CoursewareListLoaded, because PreviewCourseware
                                                                           // and MenuClick branch on coursewareType.
                                                                           item.SetCoursewareFileType();
                                                                           CoursewareList.AddCourseware(item);
                                                                           // An item is marked loaded when it has a fileId,
                                                                           // including one just taken from the room's
                                                                           // whiteboards.
                                                                           if (!string.IsNullOrEmpty(item.fileId))
                                                                               item.isLoaded = true;
                                                                           addCoursewares.Add(item);
                                                                       }
                                                                   }
                                                               }
                                                           }

                                                           // New items are saved as one batch; a failure is
                                                           // only logged, and the list keeps the items already
                                                           // added.
                                                           CoursewareAccesser.AddCoursewareList(addCoursewares, msg =>
                                                                                                                {
                                                                                                                    LogHelper.Error("添加课件列表失败，" + msg);
                                                                                                                });
                                                           //删除本地存的联网中没有的课件，本地缓存要与联网数据一致
                                                           foreach (var item in dbCoursewares)
                                                           {
                                                               // A cached id that the server did not return is
                                                               // dropped from both the list and the cache.
                                                               if (!coursewares.Any(w => w.id == item.id))
                                                               {
                                                                   // If no list entry has that id, FirstOrDefault gives
                                                                   // null and Remove returns false, so the list stays
                                                                   // as it is.
                                                                   CoursewareList.Remove(CoursewareList.FirstOrDefault(w => w.id == item.id));
                                                                   removeCoursewares.Add(item);
                                                               }
                                                           }
                                                           CoursewareAccesser.RemoveCourseware(removeCoursewares, msg => 
                                                                                                                  {
                                                                                                                      LogHelper.Error("删除课件列表失败，" + msg);
                                                                                                                  });

                                                           // Both dependent lists are reloaded only after this
                                                           // sync, so they see the updated list and cache.
                                                           StandardCoursewareListViewModel.GetInstance().LoadStandardCoursewareList(); 
                                                           AiExeriseListViewModel.GetInstance().RefreshAiAtlas();
                                                       }, DispatcherPriority.Normal);
                     });


        }


        /// <summary>
        /// 主动刷新课件列表
        /// </summary>
        public void RefreshList()
        {
            // Does the same sync as UpdateList, and also drives the IsRefreshingList flag for the
            // view.
            Task.Run(() =>
                     {
                         // The flag is set before the request so the view shows the refresh while
                         // the network call runs.
                         IsRefreshingList = true;
                         // A null result again means the request failed; the flag is cleared at
                         // once so the refresh indicator stops.
                         var coursewares = HttpRequest.RequestCoursewareInfo().result;
                         if (coursewares == null)
                         {
                             MainViewModel.GetInstance().ShowAlert("课件列表更新失败，请重试");
                             IsRefreshingList = false;
                             return;
                         }
                         // File ids are filled from the room's whiteboards exactly as in
                         // UpdateList.
                         foreach (var item in coursewares)
                         {
                             if (string.IsNullOrEmpty(item.fileId))
                             {
                                 //v3.3.0 更新文件列表时，若没有fileid，则尝试赋值
                                 var dbFileId = RoomInfo.WhiteboardList.FirstOrDefault(w => w.Type == WhiteboardType.Courseware && w.CoursewareId == item.id)?.FileId;
                                 if (dbFileId != null)
                                 {
                                     item.fileId = dbFileId;
                                 }
                             }
                         }
                         // Cached records of the current room, compared by id against the server
                         // list below.
                         var dbCoursewares = CoursewareAccesser.GetCoursewareFiles(new Courseware()
                                                                                   {
                                                                                       roomID = RoomInfo.RoomNo.ToInt32()
                                                                                   });

                         // List changes are posted to the dispatcher because the collection is
                         // bound to the view.
                         DispatcherManager.BeginInvoke(() =>
                                                       {

                                                           var addCoursewares = new System.Collections.Generic.List<Courseware>();
                                                           var removeCoursewares = new System.Collections.Generic.List<Courseware>();
                                                           
                                                           if (coursewares.Count == 0)
                                                           {
                                                               //如果联网数据为空
                                                               removeCoursewares.AddRange(coursewares);
                                                           }
                                                           else
                                                           {

                                                               // Adding keeps the same rules as UpdateList: parsed
                                                               // extraData is required and the id must not already
                                                               // be cached.
                                                               foreach (var item in coursewares)
                                                               {
                                                                   var extraData = JsonConverter.Deserialize<dynamic>(item.extraData);
                                                                   if (extraData != null)
                                                                   {
                                                                       item.resolution = extraData["resolution"];

                                                                       if (!dbCoursewares.Any(w => w.id == item.id))
                                                                       {
                                                                           item.SetCoursewareFileType();
                                                                           CoursewareList.AddCourseware(item);
                                                                           if (!string.IsNullOrEmpty(item.fileId))
                                                                               item.isLoaded = true;
                                                                           addCoursewares.Add(item);
                                                                       }
                                                                   }
                                                               }
                                                           }

                                                           // Unlike UpdateList, both outcomes are logged here;
                                                           // an empty message stands for success.
                                                           CoursewareAccesser.AddCoursewareList(addCoursewares, msg =>
                                                                                                                {
                                                                                                                    if (string.IsNullOrEmpty(msg)) //添加列表成功
                                                                                                                    {
                                                                                                                        LogHelper.Error("添加课件列表成功");
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        LogHelper.Error("添加课件列表失败，" + msg);
                                                                                                                    }
                                                                                                                });
                                                           //删除本地存的联网中没有的课件，本地缓存要与联网数据一致
                                                           foreach (var item in dbCoursewares)
                                                           {
                                                               // Cached ids absent from the server result are
                                                               // removed so the cache matches the server.
                                                               if (!coursewares.Any(w => w.id == item.id))
                                                               {
                                                                   CoursewareList.Remove(CoursewareList.FirstOrDefault(w => w.id == item.id));
                                                                   removeCoursewares.Add(item);
                                                               }
                                                           }
                                                           // Removal results are logged the same way, with an
                                                           // empty message meaning success.
                                                           CoursewareAccesser.RemoveCourseware(removeCoursewares, msg => 
                                                                                                                  {
                                                                                                                      if (string.IsNullOrEmpty(msg)) //删除列表成功
                                                                                                                      {
                                                                                                                          LogHelper.Error("删除课件列表成功");
                                                                                                                      }
                                                                                                                      else
                                                                                                                      {
                                                                                                                          LogHelper.Error("删除课件列表失败，" + msg);
                                                                                                                      }
                                                                                                                  });
                                                           // Dependent lists are refreshed before the flag is
                                                           // cleared.
                                                           StandardCoursewareListViewModel.GetInstance().LoadStandardCoursewareList();
                                                           AiExeriseListViewModel.GetInstance().RefreshAiAtlas();
                                                           // The flag is cleared through a timer after the rest
                                                           // of the sync has run, rather than straight away.
                                                           TimerHelper.SetTimeOut(1, () =>
                                                                                     {
                                                                                         IsRefreshingList = false;
                                                                                     });
                                                       }, DispatcherPriority.Normal);
                     });


        }



        /// <summary>
        /// 从数据库更新课件列表
        /// </summary>
        public void UpdateCoursewareListFromCache()
        {
            Task.Run(() =>
                     {
                         CoursewareAccesser.GetCoursewareFiles(new Courseware() { roomID = RoomInfo.RoomNo.ToInt32() });
                     });
        }

        /// <summary>
        /// 设置课件选中状态
        /// </summary>
        public void SetCoursewareSelection()
        {
            //设置插入课件框内的课件选中状态
            foreach (var item in CoursewareList)
            {
                // Marks the item whose id equals SelectedCourseware.id and clears the mark on all
                // others; SelectedCourseware must be non-null.
                if (item.id == SelectedCourseware.id)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }


        /// <summary>
        /// 预览课件
        /// </summary>
        public void PreviewCourseware()
        {
            // Standard coursewares switch this screen to the standard list, Kit opens the atlas
            // tab, and PDF, image and HTML open as normal tabs; other types do nothing.
            switch (SelectedCourseware.coursewareType)
            {
                case CoursewareFileType.standard:
                    // The setter raises CoursewareListType only when the value changes.
                    CoursewareListType = CoursewareListType.Standard;
                    break;
                case CoursewareFileType.Kit:
                    OpenAiAtlas();
                    break;
                case CoursewareFileType.PDF:
                case CoursewareFileType.Img:
                case CoursewareFileType.HTML:
                    OpenNormalCourseware();
                    break;
            }
        }

        /// <summary>
        /// 打开常规课件
        /// </summary>
        void OpenNormalCourseware()
        {
            // At most 20 tabs are allowed; the check counts every open tab and runs before any
            // lookup or cache write.
            if (WhiteBoardListViewModel.GetInstance().tabList.Count >= 20)
            {
                MainViewModel.GetInstance().ShowAlert("文件数量超过上限，请关闭部分文档再打开");
                return;
            }

            var whiteBoardListViewModel = WhiteBoardListViewModel.GetInstance();

            //尝试获取最新的课件  
            var courseware = CoursewareAccesser.GetCoursewareFiles(new Courseware() { id = SelectedCourseware.id, roomID = SelectedCourseware.roomID }).FirstOrDefault();

            // An open tab is found by the selected item's fileId and the Courseware board type;
            // this is why SelectedCourseware.fileId is updated when an id is resolved further
            // down.
            var item = whiteBoardListViewModel.tabList.FirstOrDefault(w => w.Whiteboard.FileId == SelectedCourseware.fileId && w.Whiteboard.Type == WhiteboardType.Courseware);
            if (item != null)//如果该打开的课件已经被打开了
            {
                // Selecting the existing tab opens no second one, but the cache record is still
                // marked active below.
                whiteBoardListViewModel.selectedItem = item;
            }
            else
            {
                // The tab carries its own copy of the courseware fields and starts at page index
                // 0; its name comes from descript, which MenuClick uses to detect open tabs.
                item = new TabPage()
                       {
                           PageName   = SelectedCourseware.descript,
                           CreateTime = SelectedCourseware.createTime,
                           BaseInfo   = new Courseware()
                                        {
                                            id            = this.SelectedCourseware.id,
                                            descript      = SelectedCourseware.descript,
                                            previewUrl    = SelectedCourseware.previewUrl,
                                            maxPage       = SelectedCourseware.maxPage,
                                            currentIndex  = 0,
                                            type          = SelectedCourseware.type,
                                            h5Url         = SelectedCourseware.h5Url,
                                            url = SelectedCourseware.url
                                        }
                       };
                // Type-only board; it stays as the tab's board when the id comes from transcoding
                // below, and then only gets the FileId.
                item.Whiteboard = new Whiteboard { Type = WhiteboardType.Courseware };

                //判断课件文件ID是否存在
                if (string.IsNullOrEmpty(courseware.fileId))
                {
                    //本地文件是有记录的 直接下载
                    var filesInfo = WhiteboardManager.GetFileInfoList();
                    // Starts empty so the lookup below has a list even when the whiteboard manager
                    // returns no file info.
                    List<BoardFileInfo> boardList = new List<BoardFileInfo>();
                    // An empty file-info string skips the lookup, leaving the id to come from
                    // transcoding.
                    if (!string.IsNullOrEmpty(filesInfo))
                    {
                        boardList = JsonConverter.Deserialize<List<BoardFileInfo>>(filesInfo);
                        // If the file info cannot be parsed, the method returns before a tab is
                        // added or the cache is marked active.
                        if (boardList == null)
                        {
                            return;
                        }
                        // A known file is matched by its download URL equal to the courseware's
                        // h5Url; the first match wins.
                        courseware.fileId = boardList.Find(w => w.DownloadUrl == courseware.h5Url)?.FileId;
                        if (!string.IsNullOrEmpty(courseware.fileId))
                        {
                            // The found id is written to the cache record; the callback only logs,
                            // whatever the outcome.
                            CoursewareAccesser.SetCoursewareId(courseware, errMsg =>
                                                                           {
                                                                               LogHelper.Info("再次设置文件id" + JsonConverter.Serialize(courseware, null) + errMsg);
                                                                           });
                            // The file's first board becomes the tab's board, and the full board
                            // list is stored on the tab info.
                            var boardIds = WhiteboardManager.GetFileBoardList(courseware.fileId);
                            item.Whiteboard = new Whiteboard(boardIds[0])
                                              {
                                                  Type = WhiteboardType.Courseware,
                                                  Name = item.PageName
                                              };
                            item.BaseInfo.ToCourseware().whiteboardList = boardIds;
                        }
                    }
                    // Still no id, either because no file info exists or no URL matched, so the
                    // file is submitted for transcoding and the returned id is used.
                    if (string.IsNullOrEmpty(courseware.fileId))
                    {
                        // maxPage is converted to an int and resolution comes from the extraData
                        // parsed during the list sync.
                        courseware.fileId = WhiteboardManager.AddTranscodeFile(courseware.h5Url, courseware.descript, courseware.resolution,Convert.ToInt32(courseware.maxPage));
                    }

                    // The resolved id is written to the tab's board, the tab info and
                    // SelectedCourseware, so the next open of this courseware finds this tab by
                    // fileId and selects it instead of adding a second tab. The cache record gets
                    // the id through the SetCourseware call at the end.
                    item.Whiteboard.FileId              = courseware.fileId;
                    item.BaseInfo.ToCourseware().fileId = courseware.fileId;
                    SelectedCourseware.fileId           = courseware.fileId;
                }
                else
                {
                    //赋值
                    item.Whiteboard.FileId              = courseware.fileId;
                    // The cached fileId is copied to the tab's board and tab info before the
                    // boards are read.
                    item.BaseInfo.ToCourseware().fileId = courseware.fileId;

                    // Boards are refreshed first so the list read next reflects the manager's
                    // current boards.
                    WhiteboardManager.UpdateBoards();
                    var boardIds = WhiteboardManager.GetFileBoardList(item.BaseInfo.ToCourseware().fileId);
                    // No boards for the id means the file is no longer available; the user is
                    // alerted and no tab is added.
                    if (boardIds.Count == 0)
                    {
                        MainViewModel.GetInstance().ShowAlert("课件已失效，请重新上传");
                        return;
                    }
                    // As above, the first board is shown and the whole list is kept on the tab
                    // info.
                    item.Whiteboard                             = new Whiteboard(boardIds[0])
                                                                  {
                                                                      Type = WhiteboardType.Courseware,
                                                                      Name = item.PageName
                                                                  };
                    item.BaseInfo.ToCourseware().whiteboardList = boardIds;
                }


                // The new tab goes at the end, the first tab is marked IsRightAngle, and the
                // selection moves to the last index, which is the new tab.
                whiteBoardListViewModel.tabList.Add(item);
                whiteBoardListViewModel.tabList[0].IsRightAngle = true;
                whiteBoardListViewModel.selectedIndex           = whiteBoardListViewModel.tabList.Count - 1;
            }

            // Runs for both existing and new tabs: the latest cache record is marked active and
            // displayed and saved, and a failure is only logged.
            courseware.isActive  = true;
            courseware.isDisplay = true;
            //预览课件时 将该课件设为活动课件
            CoursewareAccesser.SetCourseware(courseware, errMsg =>
                                                         {
                                                             LogHelper.Error("更新缓存失败 " + errMsg);
                                                         });
            // Tab widths and the cover are recalculated after the tab list or selection changes.
            whiteBoardListViewModel.SetTabWith();
            whiteBoardListViewModel.SetCover();
        }


        /// <summary>
        /// 打开图谱课件
        /// </summary>
        public void OpenAiAtlas()
        {
            var whiteBoardListViewModel = WhiteBoardListViewModel.GetInstance();
            // The atlas tab is identified by its fixed page name, so only one can be open; an open
            // one is selected even when the 20-tab limit is reached.
            var atlasItem               = whiteBoardListViewModel.tabList.FirstOrDefault(w => w.PageName == "图谱课件");
            if (atlasItem != null)
            {
                whiteBoardListViewModel.selectedItem = atlasItem;
                return;
            }
            // Same 20-tab limit as normal coursewares, checked only when a new atlas tab would be
            // added.
            if (whiteBoardListViewModel.tabList.Count >= 20)
            {
                MainViewModel.GetInstance().ShowAlert("文件数量已达上限 请删除不必要文档");
                return;
            }
            // A courseware that already has a board id is shown on its first board straight away,
            // without any server call.
            if (SelectedCourseware.whiteboardList.Count > 0)
            {
                //如果本地有图谱文件的话直接打开
                var whiteBoard= new Whiteboard(SelectedCourseware.whiteboardList[0])
                                {
                                    Type = WhiteboardType.Analysis,
                                    Name = "图谱课件"
                                };
                whiteBoardListViewModel.tabList.Add(new TabPage()
                                                     {
                                                         PageName = "图谱课件",
                                                         BaseInfo = null,
                                                         Whiteboard = whiteBoard
                                                     });
                whiteBoardListViewModel.tabList[0].IsRightAngle = true;
                whiteBoardListViewModel.selectedIndex = whiteBoardListViewModel.tabList.Count - 1;

                whiteBoardListViewModel.SetTabWith();
                whiteBoardListViewModel.SetCover();
            }
            else
            {
                // Without a board id, a whiteboard is created from h5Url after the boards are
                // refreshed, and added to AllBoards straight away.
                WhiteboardManager.UpdateBoards();
                string pageName = "图谱课件";
                string pageId   = string.Empty;
                pageId          = WhiteboardManager.AddWhiteboard(SelectedCourseware.h5Url);


                var whiteBoard = new Whiteboard(pageId);
                whiteBoard.Type = WhiteboardType.Analysis;
                whiteBoard.Name = pageName;

                WhiteboardManager.AllBoards.Add(whiteBoard);

                // The server registration runs on a worker task; the tab is added only in its
                // success callback, posted to the dispatcher.
                Task.Run(() =>
                         {
                             // The board is registered with its page id, fixed name and Analysis
                             // type; an empty string is passed as the fourth argument.
                             HttpRequest.addWhiteBoard(whiteBoard.PageId, pageName, whiteBoard.Type, "",
                                                       () =>
                                                       {
                                                           // Tab changes go through the dispatcher because the
                                                           // callback does not run on the UI thread.
                                                           DispatcherManager.BeginInvoke(() =>
                                                                                         {
                                                                                             whiteBoardListViewModel.tabList.Add(new TabPage()
                                                                                                                                  {
                                                                                                                                      PageName = pageName,
                                                                                                                                      BaseInfo = null,
                                                                                                                                      Whiteboard = whiteBoard
                                                                                                                                  });
                                                                                             whiteBoardListViewModel.tabList[0].IsRightAngle = true;
                                                                                             whiteBoardListViewModel.selectedIndex = whiteBoardListViewModel.tabList.Count - 1;

                                                                                             whiteBoardListViewModel.SetTabWith();
                                                                                             whiteBoardListViewModel.SetCover();

                                                                                         }, DispatcherPriority.Normal);


                                                           // The board id is stored on the courseware so the
                                                           // next open takes the direct branch above, and the
                                                           // board's relation to the courseware is saved on the
                                                           // server as an Analyses resource.
                                                           SelectedCourseware.whiteboardList.Add(whiteBoard.PageId);
                                                           HttpRequest.saveWhiteBoardRelation(pageId, SelectedCourseware.id, ResourceType.Analyses);
                                                           
                                                       }, err =>
                                                          {
                                                              // The server's error text is shown as it is, and no
                                                              // tab is added.
                                                              MainViewModel.GetInstance().ShowAlert(err);
                                                          });
                         });
            }
        }


        /// <summary>
        /// 添加到课件列表
        /// </summary>
        /// <param name="courseware"></param>
        public void AddToCoursewareList(Courseware courseware)
        {
            // The courseware is marked active and displayed and saved before its type is set and
            // it is added to the bound list; a failed save is only logged.
            courseware.isActive  = true;
            courseware.isDisplay = true;
            //预览课件时 将该课件设为活动课件
            CoursewareAccesser.SetCourseware(courseware,
                                             errMsg =>
                                             {
                                                 LogHelper.Error("更新缓存失败 " + errMsg);
                                             });
            courseware.SetCoursewareFileType();
            CoursewareList.AddCourseware(courseware);
        }


        public void MenuClick(object sender, RoutedEventArgs e)
        {
            // Standard, Kit, student, activity and e-document coursewares cannot be deleted; the
            // user gets an alert instead.
            switch (SelectedCourseware.coursewareType)
            {
                case CoursewareFileType.standard:
                case CoursewareFileType.Kit:
                case CoursewareFileType.stu:
                case CoursewareFileType.aty:
                case CoursewareFileType.e_document:
                    MainViewModel.GetInstance().ShowAlert("当前课件类型不支持删除");
                    return;
            }
            //这里需要先做提醒 如果当前有对应课件打开 则无法删除
            var tabList = WhiteBoardListViewModel.GetInstance().tabList;
            // Open tabs are matched by name against descript, because normal tabs are named from
            // descript when opened.
            if (tabList.Any(w => w.PageName == SelectedCourseware.descript))
            {
                MainViewModel.GetInstance().ShowAlert("课件已打开，请关闭后重试");
                return;
            }
            //发送删除请求
            MainViewModel.GetInstance().ShowConfirm("是否确定删除课件?", () =>
            {
                // The server delete runs only after the user confirms; the cache and the list are
                // changed only in its success callback.
                HttpRequest.RemoveCourseware(SelectedCourseware.id.ToString(),
                    () =>
                    {
                        MainViewModel.GetInstance().ShowCloseableToast("课件删除成功", "删除课件成功提醒");
                        // The success toast is closed by its key after a timer, through the
                        // dispatcher.
                        TimerHelper.SetTimeOut(3, () =>
                                                  {
                                                      DispatcherManager.BeginInvoke(() =>
                                                                                    {
                                                                                        MainViewModel.GetInstance().CloseCloseableToast("删除课件成功提醒");
                                                                                    }, DispatcherPriority.Normal);
                                                  });
                        //成功之后 删除本地文件和记录
                        int findCount = CoursewareAccesser.RemoveCourseware(SelectedCourseware, msg =>
                        {
                            // A non-empty message from the cache removal is shown to the user; an
                            // empty one means success.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                MainViewModel.GetInstance().ShowAlert("删除课件失败：" + msg);
                            }
                        });
                        // The count of cache records removed decides whether the item also leaves
                        // the list; with zero, only an error with the id is logged.
                        if (findCount > 0)
                        {
                            LogHelper.Info("删除课件文件成功个数：" + findCount);
                            // The answer comes off the UI thread, which the bound list belongs to.
                            DispatcherManager.BeginInvoke(() => CoursewareList.Remove(SelectedCourseware), DispatcherPriority.Normal);
                        }
                        else
                        {
                            LogHelper.Error("删除课件文件失败,课件id: " + SelectedCourseware.id);
                        }
                    },
                    errMsg =>
                    {
                        LogHelper.Error("从服务端删除课件失败" + errMsg);
                        MainViewModel.GetInstance().ShowAlert("网络异常，请重试");
                    });
                // UpdateList then re-reads the server list and the cache, and the right-click menu
                // is closed.
                LogHelper.Info("删除课件：" + JsonConverter.Serialize(SelectedCourseware, null));
                UpdateList();
                CoursewareListView.GetInstance().RightMenu.IsOpen = false;


            });
        }

        /// <summary>
        /// 课件类型
        /// </summary>
        public CoursewareListType CoursewareListType
        {
            get { return _CoursewareListType; }
            set
            {
                // Setting an equal value returns early so no redundant notification is raised.
                if (_CoursewareListType == value)
                {
                    return;
                }

                _CoursewareListType = value;
                this.OnPropertyChanged("CoursewareListType");
            }
        }

        /// <summary>
        /// 标准课件列表model
        /// </summary>
        public StandardCoursewareListViewModel StandardCoursewareListViewModel
        {
            get { return _StandardCoursewareListViewModel; }
            set
            {
                // Object.Equals compares through the type's Equals, so an equal instance is
                // treated as no change.
                if (Object.Equals(_StandardCoursewareListViewModel, value))
                {
                    return;
                }
                _StandardCoursewareListViewModel = value;
                this.OnPropertyChanged("StandardCoursewareListViewModel");
            }
        }

        /// <summary>
        /// 课件列表
        /// </summary>
        private ObservableCollection<Courseware> _CoursewareList
        {
            // Private wrapper over the backing collection; its setter raises notifications for
            // both the public and the private property names.
            get { return _CoursewareItems; }
            set
            {
                if (Object.Equals(_CoursewareList, value))
                {
                    return;
                }
                _CoursewareItems = value;
                this.OnPropertyChanged("CoursewareList");
                this.OnPropertyChanged("_CoursewareList");
            }
        }

        /// <summary>
        /// 课件列表
        /// </summary>
        public ObservableCollection<Courseware> CoursewareList
        {
            // The public property reads and writes through the private wrapper, so replacing the
            // collection notifies the view.
            get { return _CoursewareList; }
            set
            {
                if (Object.Equals(CoursewareList, value))
                {
                    return;
                }
                // This assignment goes through the private setter, which raises its own
                // notifications before the two raised here.
                _CoursewareList = value;
                this.NotifyOfPropertyChange(() => CoursewareList);
                this.OnPropertyChanged("CoursewareList");
            }
        }

        /// <summary>
        /// 是否正在刷新列表
        /// </summary>
        public bool IsRefreshingList
        {
            get { return _IsRefreshingList; }
            set
            {
                // Equal values return early, so repeated sets do not re-raise IsRefreshingList.
                if (_IsRefreshingList == value)
                {
                    return;
                }

                _IsRefreshingList = value;
                this.OnPropertyChanged("IsRefreshingList");
            }
        }
        
        /// <summary>
        /// 当前选择的课件
        /// </summary>
        public Courseware SelectedCourseware
        {
            get { return _SelectedCourseware; }
            set
            {
                // Selection notifications are raised only when the new value differs under
                // Object.Equals.
                if (Object.Equals(_SelectedCourseware, value))
                {
                    return;
                }
                _SelectedCourseware = value;
                this.OnPropertyChanged("SelectedCourseware");
            }
        }
        
        /// <summary>
        ///课件列表加载
        /// </summary>
        public void CoursewareListLoaded(object sender, EventArgs e)
        {
            // Fills the list from the room's cached records when the view loads, on the calling
            // thread, with no network call.
            var coursewares = CoursewareAccesser.GetCoursewareFiles(new Courseware()
                                                                    {
                                                                        roomID = RoomInfo.RoomNo.ToInt32()
                                                                    });

            coursewares.ForEach(item =>
                                {
                                    // Each record gets its file type set before it is added, as
                                    // the sync methods do.
                                    item.SetCoursewareFileType();
                                    CoursewareList.AddCourseware(item);
                                });

            // The collection is replaced with one sorted by ascending id, and the view is notified
            // through the setter.
            CoursewareList = new ObservableCollection<Courseware>(CoursewareList.OrderBy(w=>w.id).ToList());

            // The first Kit courseware is moved to the front; for example, ids 9, 5 (Kit), 2 sort
            // to 2, 5, 9 and end as 5, 2, 9.
            var actives = CoursewareList.FirstOrDefault(w => w.coursewareType == CoursewareFileType.Kit);
            if (actives != null)
            {
                CoursewareList.Remove(actives);
                CoursewareList.Insert(0, actives);
            }
        }
    }
}
