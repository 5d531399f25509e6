/*
 * Manages the tab strip of the whiteboard list. It finds tabs by create time, closes them, tracks
 * courseware upload progress and reacts when the selected tab changes. Open tabs live in tabList,
 * the current one is selectedItem, and failed or uploaded courseware tabs are also copied into
 * DeleteFileList so GetTab can still resolve them after they leave the upload queue. DeletePage is
 * the main close path: it asks for confirmation, does cleanup that depends on the whiteboard type
 * (server, local cache, whiteboard SDK or media player), removes the tab, and in most branches
 * ends with SetTabWith and SetCover so the layout, the empty-state cover and the upload banner
 * follow the new tab list. Work that finishes in network or SDK callbacks hands its UI changes
 * back through DispatcherManager.BeginInvoke.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public partial class WhiteBoardListViewModel : Stylet.Screen
    {
        /// <summary>
        /// 从上传列表删除相应的课件
        /// </summary>
        /// <param name="createTime"></param>
        public void RemoveFromUploadingList(long createTime)
        {
            // Upload queue entries are keyed by the create time turned into a string, so the long
            // is converted before matching, and only the first matching entry is taken out.
            var keyValue = RoomInfo.UploadingFileList.FirstOrDefault(w => w.Key == createTime.ToString());
            if (keyValue != null)
            {
                RoomInfo.UploadingFileList.Remove(keyValue);
                // The tab is looked up only after the queue entry is gone. A tab that is no longer
                // in tabList is simply not copied to DeleteFileList.
                var page = tabList.FirstOrDefault(w => w.CreateTime == createTime);
                if (page != null)
                {
                    if (page.UploadStatus == CoursewareUploadStatus.UploadFailed || page.UploadStatus == CoursewareUploadStatus.Transfering || page.UploadStatus == CoursewareUploadStatus.Loading)
                    {
                        // Only failed uploads and uploaded ones (being transcoded or loaded) are
                        // kept in DeleteFileList after leaving the queue, so GetTab can still
                        // resolve them by create time once their tab has been closed.
                        DeleteFileList.Add(page);
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定TabPage
        /// </summary>
        /// <param name="createTime"></param>
        /// <returns></returns>
        public TabPage GetTab(long createTime)
        {
            // Open tabs are searched first and DeleteFileList second, so a tab that is still open
            // wins over a kept copy with the same create time. Null is returned when neither list
            // has the create time, and callers must handle that.
            var page = tabList.FirstOrDefault(w => w.CreateTime == createTime);

            if (page == null)
            {
                page = DeleteFileList.FirstOrDefault(w => w.CreateTime == createTime);
            }

            return page;
        }

        /// <summary>
        /// 删除Tab
        /// </summary>
        /// <param name="createTime"></param>
        public void DeleteTab(long createTime)
        {
            // Removes the first tab with this create time and hides the upload banner even if the
            // removed tab was not the selected one. Unlike DeletePage, it calls neither SetTabWith
            // nor SetCover, so the layout and cover are left to the caller.
            tabList.Remove(tabList.Where(w => w.CreateTime == createTime).FirstOrDefault());
            WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
        }

        /// <summary>
        /// 设置课件tab信息
        /// </summary>
        /// <param name="pageInfo"></param>
        public void SetCoursewareTabInfo(TabPage pageInfo)
        {
            // Binds converted courseware to its whiteboard pages. It reads the board list for the
            // file id, refreshes the boards, stores the list on the courseware, makes the first
            // page the tab's whiteboard and then registers that page with the server. Any
            // exception is only logged, including the index error an empty board list causes at
            // [0], so the tab keeps its earlier whiteboard.
            try
            {
                LogHelper.Info("添加课件到腾讯白板：开始执行");
                var list = WhiteboardManager.GetFileBoardList(pageInfo.BaseInfo.ToCourseware().fileId);
                LogHelper.Info($"添加课件到腾讯白板：当前课件对应白板列表信息：{Utils.JsonConverter.Serialize(list)}");
                LogHelper.Info("添加课件到腾讯白板：获取白板列表");
                WhiteboardManager.UpdateBoards();
                // The board list is kept as a List on the courseware because later code indexes it
                // by currentIndex to pick the page to show.
                pageInfo.BaseInfo.ToCourseware().whiteboardList = list.ToList();
                pageInfo.Whiteboard = new Model.Whiteboard(pageInfo.BaseInfo.ToCourseware().whiteboardList[0]);
                LogHelper.Info($"添加课件到腾讯白板：设置对应白板信息{Utils.JsonConverter.Serialize(pageInfo.Whiteboard)}");
                LogHelper.Info($"添加课件到腾讯白板：请求服务器保存白板信息");
                var body = Utils.JsonConverter.Serialize(new { id = pageInfo.BaseInfo.ToCourseware().id });
                // The server is sent the first board id, the tab name and a JSON body that holds
                // only the courseware id. The success callback works on selectedItem, not on
                // pageInfo, so it redraws whichever tab is selected when the server answers.
                HttpRequest.addWhiteBoard(pageInfo.BaseInfo.ToCourseware().whiteboardList[0], pageInfo.PageName, WhiteboardType.Courseware, body, () =>
                {
                    LogHelper.Info($"添加课件到腾讯白板：请求服务器保存白板信息，保存完毕");
                    if (selectedItem.Whiteboard.Type == WhiteboardType.Courseware)
                    {
                        if (!string.IsNullOrEmpty(selectedItem.BaseInfo.ToCourseware().fileId))
                        {
                            LogHelper.Info($"添加课件到腾讯白板：切换课件显示");
                            // currentIndex selects the page to reopen. With currentIndex 2, the
                            // third board id in whiteboardList is passed to SwitchFile.
                            var pageId = this.selectedItem.BaseInfo.ToCourseware().whiteboardList[this.selectedItem.BaseInfo.ToCourseware().currentIndex];
                            WhiteboardManager.SwitchFile(selectedItem.BaseInfo.ToCourseware().fileId, pageId, -1);

                            LogHelper.Info($"添加课件到腾讯白板：显示翻页控件");
                            WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = true;
                            // Courseware type 1 shows the animation controls, and every other type
                            // hides them, so a control left on by an earlier tab is turned off.
                            if (selectedItem.BaseInfo.ToCourseware().type == 1)
                            {
                                WhiteBoardViewModel.GetInstance().AnimationControlDisplay = true;
                            }
                            else
                            {
                                WhiteBoardViewModel.GetInstance().AnimationControlDisplay = false;
                            }

                            LogHelper.Info($"添加课件到腾讯白板：设置课件总张数");
                            WhiteBoardViewModel.GetInstance().CoursewarePageTotal = Convert.ToInt32(selectedItem.BaseInfo.ToCourseware().maxPage);
                            // currentIndex is zero-based and the page counter is one-based.
                            // currentIndex 0 shows page 1 of maxPage.
                            WhiteBoardViewModel.GetInstance().CoursewarePageIndex = selectedItem.BaseInfo.ToCourseware().currentIndex + 1;
                        }
                    }
                    else
                    {
                        LogHelper.Info($"添加课件到腾讯白板：切换课件");
                        // A selected tab that is not courseware is switched back to its own page
                        // id, so the view returns to it after the courseware boards were set up.
                        WhiteboardManager.SwitchPage(selectedItem.Whiteboard.PageId, 1);
                    }
                },
                (string err) =>
                {
                    // On a server error the message is only shown to the user. The whiteboard
                    // already set on pageInfo stays in place locally.
                    MainViewModel.GetInstance().ShowAlert(err);
                });
            }
            catch (Exception ex)
            {
                LogHelper.Info("设置课件出现问题：" + ex.Message);
            }
        }

        /// <summary>
        /// 更新上传进度条
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <param name="progress"></param>
        public void UpdateProgress(double timeStamp, int progress)
        {
            // timeStamp is a double compared with the tab's CreateTime, so create time 42 matches
            // a progress report of 42.0. Reports with no matching tab are logged and then dropped.
            LogHelper.Info($"课件上传：更新上传进度条 时间戳：{timeStamp} 进度：{progress}");
            var page = tabList.FirstOrDefault(w => w.CreateTime == timeStamp);
            if (page != null)
            {
                // Progress is stored on the tab even when it is not selected, so SetCover or
                // UpdateUploadText shows the latest value once the tab is selected.
                page.UploadProgress = progress;
                if (selectedItem != null)
                {
                    if (selectedItem.CreateTime == timeStamp)
                    {
                        //更新视图
                        DispatcherManager.BeginInvoke(() =>
                        {
                            // The banner text is written on the dispatcher and queued instead of
                            // run at once, so UpdateProgress does not wait for the UI.
                            WhiteBoardViewModel.GetInstance().UploadingText = page.UpdateUploadText();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 更新上传文本
        /// </summary>
        /// <param name="page"></param>
        public void UpdateUploadText(TabPage page)
        {
            // This is a reference comparison, so only the selected tab's text reaches the banner.
            // The text is written directly with no dispatcher, so this method needs the same
            // thread as the other UI writes.
            if (selectedItem == page)
            {
                WhiteBoardViewModel.GetInstance().UploadingText = page.UpdateUploadText();
            }
        }

        /// <summary>
        /// 删除页面（像删除课件，白板这样的行为）
        /// </summary>
        /// <param name="pageId"></param>
        public void DeletePage(string pageId)
        {
            //正在删除的Tab
            var deletePage = tabList.FirstOrDefault(w => w.Whiteboard.PageId == pageId);
            //当前处于激活的页面
            var currentPage = tabList.FirstOrDefault(w => w.Whiteboard.PageId == selectedItem.Whiteboard.PageId);
            // deletePage is found by page id and currentPage by the selected page id before any
            // dialog opens. The confirm callbacks below use these captured tabs even if the
            // selection changes while the dialog is shown.
            switch (deletePage.Whiteboard.Type)
            {
                case WhiteboardType.Courseware:
                    {
                        // After confirmation, cleanup depends on the upload status, and every
                        // status then goes through the shared tab removal after the switch.
                        MainViewModel.GetInstance().ShowConfirm("是否确定关闭文档？", () =>
                        {
                            try
                            {
                                switch (deletePage.UploadStatus)
                                {
                                    // While a file is uploading, the upload is cancelled, the
                                    // entry is dequeued and the tab is removed at once. Then the
                                    // first remaining queue entry is started with its Value and
                                    // Key. Its status is Uploading, so RemoveFromUploadingList
                                    // does not copy it into DeleteFileList.
                                    case CoursewareUploadStatus.Uploading:
                                        //取消上传
                                        CosUpload.CancelUpload();
                                        //从上传列表移除（服务器没有保存信息可以直接移除）
                                        RemoveFromUploadingList(deletePage.CreateTime);
                                        //除文件Tab
                                        tabList.Remove(deletePage);
                                        SetCover();
                                        //判断上传列表中是否有还没上传的
                                        if (RoomInfo.UploadingFileList.Count > 0)
                                        {
                                            CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                                        }
                                        break;
                                    // A file still waiting in the queue has had nothing sent yet,
                                    // so taking it out of the queue is its only cleanup.
                                    case CoursewareUploadStatus.WaitUpload:
                                        //从上传列表中移除
                                        RemoveFromUploadingList(deletePage.CreateTime);
                                        break;
                                    // Files already uploaded and being converted or loaded exist
                                    // on the server, so they are deleted there by courseware id,
                                    // sent as a string.
                                    case CoursewareUploadStatus.Transfering:
                                    case CoursewareUploadStatus.Loading:
                                        //从服务端删除相应的课件
                                        Task.Run(() =>
                                        {
                                            // The server delete runs off the UI thread. The queue
                                            // entry is dropped on the UI thread only after the
                                            // server confirms, and the next queued upload starts
                                            // then. On failure the entry stays and the teacher is
                                            // asked to retry.
                                            HttpRequest.RemoveCourseware(deletePage.BaseInfo.ToCourseware().id.ToString(), () =>
                                            {
                                                //从上传列表中移除
                                                DispatcherManager.BeginInvoke(() =>
                                                {
                                                    // Because the status is Transfering or Loading, this
                                                    // dequeue also copies the tab into DeleteFileList,
                                                    // so GetTab can still find it after the tab is gone.
                                                    RemoveFromUploadingList(deletePage.CreateTime);
                                                    //判断上传列表中是否有还没上传的
                                                    if (RoomInfo.UploadingFileList.Count > 0)
                                                    {
                                                        CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                                                    }
                                                });
                                            }, (errMsg) =>
                                            {
                                                LogHelper.Error("从服务端删除课件失败" + errMsg);
                                                MainViewModel.GetInstance().ShowAlert("网络异常，请重试");
                                            });
                                        });
                                        break;
                                    // For a failed upload, only the cached local record is
                                    // removed. A failure there is logged and does not stop the tab
                                    // from closing.
                                    case CoursewareUploadStatus.UploadFailed:
                                        //从本地缓存删除
                                        CoursewareAccesser.RemoveCourseware(deletePage.BaseInfo.ToCourseware(), (msg) =>
                                        {
                                            LogHelper.Error($"删除缓存数据失败 " + msg + Utils.JsonConverter.Serialize(deletePage.BaseInfo.ToCourseware()));
                                        });
                                        break;
                                    // Finished courseware, including files with blocked content,
                                    // is not deleted. Its file id is marked as not displayed, and
                                    // failures are only logged.
                                    case CoursewareUploadStatus.UploadReady:
                                    case CoursewareUploadStatus.ContainBlock:
                                        //老师端视角
                                        var fileId = deletePage.Whiteboard.FileId;
                                        CoursewareAccesser.SetIsDisplay(fileId, false, (msg) => { LogHelper.Error($"设置文件隐藏失败:文件ID {fileId} 异常信息 {msg}"); });
                                        break;
                                }

                                //移除Tab
                                tabList.Remove(deletePage);
                                // The tab is removed here right after the status work, even for
                                // the server delete above, which may still be running. SetTabWith
                                // and then SetCover refresh the layout and the cover for the new
                                // list.
                                SetTabWith();
                                SetCover();
                            }
                            catch (Exception ex)
                            {
                                // Any failure is logged with both the tab being closed and the
                                // current tab serialized, and the dialog closes without retrying.
                                LogHelper.Info($"删除文档失败\n错误信息:{ex.Message}\n删除的文档：{Utils.JsonConverter.Serialize(deletePage)}\n当前文档：{Utils.JsonConverter.Serialize(currentPage)}");
                            }
                        });
                        break;
                    }
                // Plain and analysis boards are deleted through the whiteboard SDK after the view
                // moves to the board held in pageID.
                case WhiteboardType.NormalWhiteboard:
                case WhiteboardType.Analysis:
                    {
                        MainViewModel.GetInstance().ShowConfirm("是否删除文档？", () =>
                        {
                            // pageID is the board to switch to, and each later rule overrides the
                            // one before. It starts as the selected page. If the selected tab is
                            // courseware, it becomes that tab's first board. If only one tab is
                            // left, it becomes the "#DEFAULT" page. If the tab captured as current
                            // is courseware, it becomes that tab's first board and selectedItem is
                            // set back to that tab. For example, deleting the last remaining tab
                            // gives "#DEFAULT".
                            var pageID = selectedItem.Whiteboard.PageId;
                            if (selectedItem.Whiteboard.Type == WhiteboardType.Courseware)
                            {
                                pageID = selectedItem.BaseInfo.ToCourseware().whiteboardList[0];
                            }
                            if (tabList.Count == 1)
                            {
                                pageID = "#DEFAULT";
                            }
                            if (currentPage.Whiteboard.Type == WhiteboardType.Courseware)
                            {
                                pageID = currentPage.BaseInfo.ToCourseware().whiteboardList.FirstOrDefault();
                                selectedItem = currentPage;
                            }

                            // A tab whose whiteboard name equals this literal is removed only
                            // locally, with no SDK delete and no board switch.
                            if (deletePage.Whiteboard.Name == "图谱课件")
                            {
                                tabList.Remove(tabList.Where(w => w.Whiteboard.PageId == pageId).FirstOrDefault());
                                SetTabWith();
                                SetCover();
                                var n = GetInstance().tabList.Count();
                                // When no tab is left, the zoom is reset to 100.
                                if (n == 0)
                                {
                                    WhiteBoardViewModel.GetInstance().Scalesize = 100;
                                }
                            }
                            else
                            {
                                // pageID is the target to show, while the lowercase pageId
                                // parameter is the board being deleted. The tab is removed only in
                                // the success callback, on the UI thread, after TEuBoardWrapper
                                // has deleted the SDK board.
                                WhiteboardManager.DeleteWhiteboard(pageID, deletePage.Whiteboard.PageId, () => //切换白板
                                    {
                                        //回到主线程更改UI
                                        DispatcherManager.BeginInvoke(() =>
                                        {

                                            //删除白板
                                            {
                                                LogHelper.Info("SDK工具类：DeleteBoard 0 白板ID:" + pageId);
                                                TEuBoardWrapper.DeleteBoard(pageId);
                                                LogHelper.Info("SDK工具类：DeleteBoard 1");
                                                tabList.Remove(tabList.Where(w => w.Whiteboard.PageId == pageId).FirstOrDefault());
                                            }
                                            SetTabWith();
                                            SetCover();
                                            var n = GetInstance().tabList.Count();
                                            if (n == 0)
                                            {
                                                WhiteBoardViewModel.GetInstance().Scalesize = 100;
                                            }
                                        });
                                    }, (errMsg) =>
                                    {
                                        // On failure the message is logged and shown, and the tab
                                        // stays open.
                                        LogHelper.Info(errMsg);
                                        MainViewModel.GetInstance().ShowAlert(errMsg);
                                    });
                                // This log line runs as soon as the delete request is sent, not
                                // when it completes.
                                LogHelper.Info("白板操作：删除白板 名称：" + deletePage.PageName);
                            }
                        });
                        break;
                    }
                case WhiteboardType.Examination:
                case WhiteboardType.Oral:
                    {
                        // A question that is still being answered cannot be closed. An alert is
                        // shown and the method returns before any confirm dialog.
                        if (deletePage.BaseInfo.ToClassQuestion().PublishStatus == ExamPublishStatus.Publishing)
                        {
                            MainViewModel.GetInstance().ShowAlert($"[{deletePage.PageName}]正在作答中，不可关闭");
                            return;
                        }

                        MainViewModel.GetInstance().ShowConfirm("确定要关闭吗？", () =>
                        {
                            // Hidden is set on the captured whiteboard before it is sent to the
                            // server on a worker thread. The tab is removed only after the server
                            // accepts the change.
                            deletePage.Whiteboard.Hidden = true;
                            //更改服务器数据
                            Task.Run(() =>
                            {
                                HttpRequest.modifyWhiteBoard(deletePage.Whiteboard, () =>
                                {
                                    DispatcherManager.BeginInvoke(() =>
                                    {
                                        tabList.Remove(deletePage);
                                        SetTabWith();
                                        SetCover();

                                        // When ExamCategory is 1, the tab is also read as an oral
                                        // question. If its audio is playing, the shared media
                                        // player is closed and reset to Ready with no file or ref
                                        // data, so nothing keeps playing for a closed tab.
                                        if (deletePage.BaseInfo.ToClassQuestion().ExamCategory == 1)
                                        {
                                            if (MediaPlayerHelper.IsPalyingStatus(deletePage.BaseInfo.ToOralQuestion().AudioStatus))
                                            {
                                                MediaPlayerHelper.Close();
                                                MediaPlayerHelper.Status = MediaPlayerStatus.Ready;
                                                MediaPlayerHelper.FileName = "";
                                                MediaPlayerHelper.RefData = null;
                                            }
                                        }
                                        var n = GetInstance().tabList.Count();
                                        if (n == 0)
                                        {
                                            WhiteBoardViewModel.GetInstance().Scalesize = 100;
                                        }
                                    });
                                },
                                (errMsg) =>
                                {
                                    // If the server rejects the change, the user is told to retry,
                                    // and the tab remains in the list.
                                    MainViewModel.GetInstance().ShowAlert("关闭失败，请稍后重试");
                                });
                                LogHelper.Info("白板操作：删除试题 名称：" + deletePage.PageName);
                            });
                        });
                        break;
                    }
                // Closing a video is local only. The tab is removed, the whiteboard area is shown
                // again, the player is stopped and the media tools and video cover are hidden.
                // This branch does not reset the zoom.
                case WhiteboardType.Video:
                    {
                        MainViewModel.GetInstance().ShowConfirm("是否确定关闭视频播放器?", () =>
                        {
                            tabList.Remove(deletePage);
                            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);  //关闭时显示白板
                            PocketPlayerManager.Stop();
                            MediaPlayerViewModel.GetInstance().MediaToolDisplay = false;
                            CoverViewModel.GetInstance().VideoCoverDisplay = false;
                            SetTabWith();
                            SetCover();
                        }, null, "", 300, "确定", "取消");
                        break;
                    }
                // A standard courseware tab is removed locally with no server call, and the zoom
                // resets when it was the last tab.
                case WhiteboardType.StandardCourseware:
                    {
                        MainViewModel.GetInstance().ShowConfirm("是否确定关闭标准化课件?", () =>
                        {
                            tabList.Remove(deletePage);
                            SetTabWith();
                            SetCover();
                            var n = GetInstance().tabList.Count();
                            if (n == 0)
                            {
                                WhiteBoardViewModel.GetInstance().Scalesize = 100;
                            }
                        }, null, "", 300, "确定", "取消");
                        break;
                    }
                case WhiteboardType.WhiteboardMultiExam:
                    {
                        // A multi-question test that is still being answered cannot be closed.
                        // Only an alert is shown.
                        if (deletePage.BaseInfo.ToExamCourseware().PublishStatus == ExamPublishStatus.Publishing)
                        {
                            MainViewModel.GetInstance().ShowAlert("正在答题中，不允许关闭");
                            return;
                        }
                        MainViewModel.GetInstance().ShowConfirm("是否确定关闭测验题?", () =>
                        {
                            tabList.Remove(deletePage);
                            // The tab count is checked before SetTabWith. When the list is empty,
                            // the standard courseware exam info is hidden as well as the zoom
                            // being reset.
                            var n = GetInstance().tabList.Count();
                            if (n == 0)
                            {
                                CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
                                WhiteBoardViewModel.GetInstance().Scalesize = 100;
                            }
                            SetTabWith();
                            SetCover();
                            // The zoom stored for this test under its file id is dropped from
                            // ScaleSizes, so reopening the file starts without it.
                            WhiteBoardViewModel.GetInstance().ScaleSizes.Remove(deletePage.Whiteboard.FileId);
                        }, null, "", 300, "确定", "取消");
                        break;
                    }
                // AI exercise tabs close locally in the same way as standard courseware.
                case WhiteboardType.AiExercise:
                    {
                        MainViewModel.GetInstance().ShowConfirm("是否确定关闭AI刷题?", () =>
                        {
                            tabList.Remove(deletePage);
                            SetTabWith();
                            SetCover();
                            var n = GetInstance().tabList.Count();
                            if (n == 0)
                            {
                                WhiteBoardViewModel.GetInstance().Scalesize = 100;
                            }
                        }, null, "", 300, "确定", "取消");
                        break;
                    }
                case WhiteboardType.AiStudy:
                    {
                        // The AI study atlas tab can never be closed. The user only gets an alert.
                        MainViewModel.GetInstance().ShowAlert("AI训练营知识图谱禁止关闭");
                        break;
                    }
                // Closing an AI study plan tab does nothing: no dialog and no removal.
                case WhiteboardType.AiStudyPlan:
                    break;
                // Praise-board tabs close locally, and the zoom resets when they were the last
                // tab.
                case WhiteboardType.PlayQuestionBank:
                    {
                        MainViewModel.GetInstance().ShowConfirm("是否确定关闭表扬榜?", () =>
                        {
                            tabList.Remove(deletePage);
                            SetTabWith();
                            SetCover();
                            var n = GetInstance().tabList.Count();
                            if (n == 0)
                            {
                                WhiteBoardViewModel.GetInstance().Scalesize = 100;
                            }
                        }, null, "", 300, "确定", "取消");
                        break;
                    }
            }
        }

        /// <summary>
        /// 选中项改变事件
        /// </summary>
        public void SelectionChange(object sender, EventArgs e)
        {
            // While IsCodeAutoChangeIndex is true the handler does nothing, so selections made by
            // code skip separator updates and tab activation.
            if (IsCodeAutoChangeIndex == false)
            {
                if (selectedItem != null)
                {
                    //解决点击第一个分隔符无效的问题
                    if (tabList.IndexOf(selectedItem) > 0)
                    {
                        // All separators are shown first, then the one on the tab just left of the
                        // selection is hidden. Selecting index 2 hides only tab 1's separator.
                        // When the first tab is selected, the separators are left as they were.
                        foreach (var page in tabList)
                        {
                            page.IsSeparatorDisplay = true;
                        }
                        tabList[tabList.IndexOf(selectedItem) - 1].IsSeparatorDisplay = false;
                    }
                    // Each tab type is activated by the view model that owns it. Video and
                    // standard courseware activation take no tab argument. An AI study plan tab
                    // matches no case, but SetBottomPanel still runs.
                    switch (selectedItem.Whiteboard.Type)
                    {
                        case WhiteboardType.NormalWhiteboard:
                        case WhiteboardType.Analysis:
                            WhiteBoardViewModel.GetInstance().ActiveNormalWhiteboard(selectedItem);
                            break;
                        case WhiteboardType.Courseware://课件
                            WhiteBoardViewModel.GetInstance().ActiveCoursewareBoard(selectedItem);
                            break;
                        case WhiteboardType.Examination:
                        case WhiteboardType.Oral:
                            ExamViewModel.GetInstance().ActiveExamTab(selectedItem);
                            break;
                        case WhiteboardType.Video:
                            MediaPlayerViewModel.GetInstance().ActiveVideoTab();
                            break;
                        case WhiteboardType.StandardCourseware:
                            StandardCoursewareInfoViewModel.GetInstance().ActiveStandardCoursewareTab();
                            break;
                        case WhiteboardType.AiExercise:
                            AiExeriseListViewModel.GetInstance().ActiveAiExerciseTab(selectedItem);
                            break;
                        case WhiteboardType.AiStudy:
                            AiStudyPanelViewModel.GetInstance().ActiveAiStudyAtlasTab(selectedItem);
                            break;
                        case WhiteboardType.WhiteboardMultiExam:
                            ExamViewModel.GetInstance().ActiveMultiExamTab(selectedItem);
                            break;
                        case WhiteboardType.PlayQuestionBank:
                            SmallClassPkViewModel.GetInstance().ActiveCustomCoursewareTab(selectedItem);
                            break;
                    }
                    WhiteBoardViewModel.GetInstance().SetBottomPanel();
                }
            }
        }

        /// <summary>
        /// 设置遮罩，当没有tab页面时显示空白白板
        /// </summary>
        public void SetCover()
        {
            // With no tabs left, the whiteboard is hidden, the bottom panel is rebuilt and the SDK
            // is switched to the "#DEFAULT" page with 0 as the second argument.
            if (tabList.Count == 0)
            {
                WhiteBoardViewModel.GetInstance().WhiteboardDisplay = false;
                WhiteBoardViewModel.GetInstance().SetBottomPanel();
                WhiteboardManager.SwitchPage("#DEFAULT", 0);
            }
            else
            {
                WhiteBoardViewModel.GetInstance().WhiteboardDisplay = true;
                //延时后允许截屏
                TimerHelper.SetTimeOut(3, () =>
                {
                    ScreenshotUtils.CanScreenshot = true;
                });
            }

            if (selectedItem != null)
            {
                // The upload banner shows for every upload state except ready, blocked or unknown,
                // so failed, transcoding and loading uploads still show their text.
                switch (selectedItem.UploadStatus)
                {
                    case CoursewareUploadStatus.UploadReady:
                    case CoursewareUploadStatus.ContainBlock:
                        WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
                        break;
                    case CoursewareUploadStatus.WaitUpload:
                    case CoursewareUploadStatus.Uploading:
                    case CoursewareUploadStatus.Transfering:
                    case CoursewareUploadStatus.Loading:
                    case CoursewareUploadStatus.UploadFailed:
                        WhiteBoardViewModel.GetInstance().UploadingDisplay = true;
                        break;
                    default:
                        WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
                        break;
                }
                // The banner text is refreshed from the selected tab even when the banner is
                // hidden, so it is current when the banner shows again.
                WhiteBoardViewModel.GetInstance().UploadingText = selectedItem.UpdateUploadText();
            }
            else
            {
                // With no selection, the banner is hidden and its last text is left unchanged.
                WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
            }
        }
    }
}
