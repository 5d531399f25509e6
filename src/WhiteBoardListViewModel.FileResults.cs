/*
 * Handles the two asynchronous results of uploading a courseware file during class: the transcode
 * result, then the add-file callback from the whiteboard layer. OnFileTransfereResult builds a
 * Courseware from the transcode JSON and the uploaded file info. It registers that courseware with
 * the whiteboard to get a fileId, marks the tab Loading and arms a timeout alert. OnAddFileResult
 * finds the tab by that fileId, marks it UploadReady so the alert does nothing, and saves the
 * loaded flag. It then starts the next queued upload from RoomInfo.UploadingFileList[0]. Tabs the
 * user cancelled are kept in DeleteFileList and torn down by DeletePageFromTempList when their
 * callback arrives.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Window = System.Windows.Window;

namespace CaltaTo.Pages
{
    public partial class WhiteBoardListViewModel : Screen
    {
        /// <summary>
        /// 课中转码
        /// </summary>
        /// <param name="transferMsg">转码结果</param>
        /// <param name="timeStamp">上传时的时间戳</param>
        /// <param name="downloadUrl">课件在DownloadCoursewareFolder的文件地址</param>
        public void OnFileTransfereResult(bool transferSucc, string transferMsg, long timeStamp, string downloadUrl, dynamic cosFile, TabPage uploadingTab)
        {
            // The work runs on the dispatcher because it changes tab state and the bound tab list.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                // On failure, the tab and its queue entry are removed only after the user
                // dismisses the alert. Then the head of UploadingFileList, if any, is uploaded so
                // the queue keeps moving.
                if (!transferSucc)
                {
                    //转码失败，本地和云端其他信息已经被取消上传的时候清理了，这里无需处理
                    MainViewModel.GetInstance().ShowAlert(transferMsg, () =>
                    {
                        DeleteTab(timeStamp);
                        RemoveFromUploadingList(timeStamp);
                        if (RoomInfo.UploadingFileList.Any())
                        {
                            // Queue entries are key/value pairs, and Value then Key are passed to
                            // Upload.
                            CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                        }
                    });
                    return;
                }

                //发现存在转码失败课件阻塞转码队列的情况,改用通过timeStamp查询，剔除进度进程取消时已删除的课件
                if (uploadingTab == null || !RoomInfo.UploadingFileList.Any(w => w.Key == uploadingTab.CreateTime.ToString()))
                {
                    // The tab must still be queued under its CreateTime key; a cancelled upload
                    // has already lost its entry, so its result is dropped here.
                    LogHelper.Info("转码完成，但是课件已被取消上传");
                    return;
                }

                // The parsed result must contain h5Url, pages and resolution; pages is unboxed
                // with (int), so it has to be stored as an int.
                dynamic tsfRet = (Dictionary<string, object>)JsonConverter.ToDictionary(transferMsg);
                if (tsfRet == null)
                {
                    // A message that does not parse leaves the tab in whatever upload state it
                    // already had.
                    return;
                }
                // Loading is the state the timeout below tests; OnAddFileResult replaces it with
                // UploadReady once the file has loaded.
                uploadingTab.UploadStatus = CoursewareUploadStatus.Loading;
                uploadingTab.IsEnable = false;
                this.UpdateUploadText(uploadingTab); //这里会把上传中的文件卡片内容修改为"成功loading"

                string id = cosFile["id"];
                var courseware = new Courseware()
                {
                    id = id,
                    descript = uploadingTab.PageName,
                    previewUrl = cosFile["previewUrl"],
                    url = downloadUrl,
                    type = uploadingTab.BaseInfo.ToCourseware().type,
                    h5Url = tsfRet["h5Url"],
                    maxPage = (int)tsfRet["pages"],
                    roomID = RoomInfo.RoomNo.ToInt32(),
                    resolution = tsfRet["resolution"],
                };
                // BaseInfo is replaced before AddTranscodeFile, so the descript passed there is
                // the tab's PageName.
                uploadingTab.BaseInfo = courseware;

                // The returned fileId is the key OnAddFileResult later uses to find this tab in
                // tabList.
                string fileId = WhiteboardManager.AddTranscodeFile(
                    tsfRet["h5Url"],
                    uploadingTab.BaseInfo.ToCourseware().descript,
                    tsfRet["resolution"],
                    (int)tsfRet["pages"]);

                // The same fileId is set on the courseware, the whiteboard and BaseInfo so every
                // later lookup by fileId matches this tab.
                courseware.fileId = fileId;
                uploadingTab.Whiteboard.FileId = fileId;
                uploadingTab.BaseInfo.ToCourseware().fileId = courseware.fileId;
                CoursewareListViewModel.GetInstance().AddToCoursewareList(courseware);
                SetCover();

                // If no add-file callback has moved the tab off Loading when the timer fires, the
                // user is asked to re-upload. On confirm, the courseware is deleted on the server,
                // then from the queue, the local cache and the tab list.
                TimerHelper.SetTimeOut(10, () =>
                {
                    if (uploadingTab.UploadStatus == CoursewareUploadStatus.Loading)//loading状态，否则表示加载完成被设置成为Uploaded状态了
                    {
                        MainViewModel.GetInstance().ShowAlert("课件加载失败，请重新上传", () =>
                        {
                            // Local removal happens only in the server success callback; on
                            // failure the tab stays and a network alert is shown.
                            HttpRequest.RemoveCourseware(uploadingTab.BaseInfo.ToCourseware().id.ToString(), () =>
                            {
                                RemoveFromUploadingList(timeStamp);
                                CoursewareAccesser.RemoveCourseware(uploadingTab.BaseInfo.ToCourseware(), msg =>
                                {
                                    LogHelper.Error("删除缓存数据失败 " + msg + JsonConverter.Serialize(uploadingTab.BaseInfo.ToCourseware()));
                                });
                                // The answer comes off the UI thread, which the bound tab list belongs to.
                                DispatcherManager.BeginInvoke(() =>
                                {
                                    this.tabList.Remove(uploadingTab);
                                    this.SetCover();
                                });
                            }, errMsg =>
                            {
                                LogHelper.Error("从服务端删除课件失败" + errMsg);
                                MainViewModel.GetInstance().ShowAlert("网络异常，请重试");
                            });
                        });
                    }
                });
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }


        /// <summary>
        /// 转码成功后，5s收到addFile回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnAddFileResult(List<KeyValue> retList)
        {
            // The fileId comes from the callback's key/value list.
            var fileId = retList.FindValue("fileId");
            if (retList.FindValue("fileId") == "#DEFAULT") //官方示例固定写法
            {
                // A callback whose fileId is "#DEFAULT" is ignored.
                return;
            }
            // The local cache is searched by fileId; an entry already flagged isLoaded means a
            // repeated callback, which is ignored.
            var cwList = CoursewareAccesser.GetCoursewareFiles(new Courseware { fileId = fileId });
            var fileObj = cwList.FirstOrDefault();
            if (fileObj != null && fileObj.isLoaded == true)
            {
                LogHelper.Info("课件加载完成回调：课件已加载" + JsonConverter.Serialize(retList));
                return;
            }

            //标准课件层处理
            if (fileObj == null)
            {
                // With no cached courseware, the fileId may belong to a standard courseware still
                // loading; otherwise the callback is dropped.
                var standardCwPage = StandardCoursewareManager.LoadingFileList.FirstOrDefault(w => w.FileId == fileId);
                if (standardCwPage != null)
                {
                    StandardCoursewareListViewModel.GetInstance().OnStandardCoursewareAdd(standardCwPage);
                }
                return;
            }

            //把包含这个fileid的课件对象找出来
            TabPage tab = tabList.Find(WhiteboardType.Courseware).FirstOrDefault(w => w.BaseInfo.ToCourseware().fileId == fileId);
            ////被取消上传的课件进这里//正常课中流程不可能进这里
            if (tab == null)
            {
                // When no live courseware tab carries the fileId, the cancelled tabs in
                // DeleteFileList are searched by their whiteboard FileId instead.
                LogHelper.Info("课中上传：此课件被取消上传，执行取消逻辑");
                tab = DeleteFileList.FirstOrDefault(w => w.Whiteboard.FileId == fileId);
                if (tab == null)
                {
                    LogHelper.Info("课中上传：sdk回调异常，无法根据FileId找到对应上传标签");
                    return;
                }
            }

            // These ready steps also run for cancelled tabs, which DeletePageFromTempList removes
            // at the end.
            SetCoursewareTabInfo(tab);
            // Ready (loaded) stops the load-timeout alert from firing for this tab.
            tab.UploadStatus = CoursewareUploadStatus.UploadReady;

            // Removing the entry by CreateTime makes UploadingFileList[0] the next file to upload.
            RemoveFromUploadingList(tab.CreateTime);

            SetCover();

            tab.IsEnable = true;
            // The isLoaded flag saved here is what makes a repeated callback for this fileId
            // return early above.
            CoursewareAccesser.SetIsLoad(fileId, true, msg =>
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    LogHelper.Error("课件加载完成：保存课件加载状态失败 fileId:" + fileId + " " + msg);
                }
            });
            //队列中如果还有待上传的文件，继续上传
            if (tabList.Any(w => w.UploadStatus == CoursewareUploadStatus.WaitUpload))
            {
                LogHelper.Info("课中上传：队列中还有待上传文件");

                // The next upload starts only when the queue is non-empty and this tab was not
                // cancelled.
                if (RoomInfo.UploadingFileList.Count > 0 && !DeleteFileList.Contains(tab))
                {
                    LogHelper.Info("课件加载完成回调：继续执行下一个上传任务");
                    CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                }
                else if (RoomInfo.UploadingFileList.Count == 0)
                {
                    LogHelper.Info("课件加载完成回调：归位上传时间戳");
                }
            }

            //取消上传的课件删除在上传loading状态中的上传
            LogHelper.Info("课件加载完成回调：执行取消上传的课件删除逻辑");
            // This has no effect unless the tab is in DeleteFileList. It runs whether or not
            // other files are still queued.
            this.DeletePageFromTempList(tab);
        }

        /// <summary>
        /// 删除DeleteFileList中的待上传文件
        /// </summary>
        /// <param name="targetPage"></param>
        public void DeletePageFromTempList(TabPage targetPage)
        {
            // Tabs are matched by CreateTime; a tab not in DeleteFileList leaves everything
            // unchanged.
            if (DeleteFileList.Where(w => w.CreateTime == targetPage.CreateTime).Count() > 0)
            {
                // The whiteboard file and the server record are each removed only when their id is
                // non-empty.
                if (!string.IsNullOrEmpty(targetPage.BaseInfo.ToCourseware().fileId))
                {
                    WhiteboardManager.RemoveFile(targetPage.BaseInfo.ToCourseware().fileId);
                }
                if (!string.IsNullOrEmpty(targetPage.BaseInfo.ToCourseware().id))
                {
                    HttpRequest.RemoveCourseware(targetPage.BaseInfo.ToCourseware().id.ToString());
                }
                WhiteboardManager.UpdateBoards();
                // Tab widths and the cover are refreshed on the dispatcher, while the list removal
                // below runs on the calling thread.
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    this.SetTabWith();
                    this.SetCover();
                }));
                // Remove uses the passed instance, whereas the check above matched by CreateTime.
                DeleteFileList.Remove(targetPage);
            }
        }
    }
}
