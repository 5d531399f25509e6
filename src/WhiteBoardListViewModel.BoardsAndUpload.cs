/*
 * Manages the tab strip of whiteboards and uploaded courseware for a room. Blank boards are either
 * restored from the room's board list or created through WhiteboardManager, and a new board gets
 * its tab only after the server confirms it. Courseware files are picked in a file dialog and
 * checked against count, size and name limits. They are then copied to a local folder and queued
 * in RoomInfo.UploadingFileList under a timestamp key that also identifies the tab. CosUpload
 * uploads the queue head, and its callbacks, moved onto the dispatcher, drive OnUploadProgress and
 * OnFileUploadResult, which registers the uploaded file with the server or offers a retry.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;

using Stylet;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CaltaTo.Pages
{
    public partial class WhiteBoardListViewModel : Screen
    {
        /// <summary>
        /// 恢复白板
        /// </summary>
        public void RecoverWhiteboard()
        {
            // Only normal boards get tabs here; courseware entries in the room list are skipped.
            // Each tab is queued on the dispatcher with the stored TimeStamp multiplied by 1000 as
            // CreateTime, and every WhiteboardManager board sharing the PageId takes the restored
            // name.
            RoomInfo.WhiteboardList.FindAll(w => w.Type == WhiteboardType.NormalWhiteboard).ToList()
                .ForEach(item =>
                {
                    // A blank board is on the board's default file, as AddWhiteBoard marks a new one.
                    item.FileId = "#DEFAULT";
                    DispatcherManager.BeginInvoke(new Action(() =>
                    {
                        tabList.Add(new TabPage { PageName = item.Name, CreateTime = item.TimeStamp * 1000, Whiteboard = item });
                    }));
                    WhiteboardManager.AllBoards.FindAll(w => w.PageId == item.PageId)
                    .ForEach(p => { p.Name = item.Name; });
                });
        }

        /// <summary>
        /// 添加白板
        /// </summary>
        public void AddWhiteBoard()
        {
            // Twenty tabs is the cap shared with OpenUploadCoursewareDialog; it counts tabs of
            // every kind, so courseware tabs still uploading also use up slots.
            if (tabList.Count >= 20)
            {
                MainViewModel.GetInstance().ShowAlert("文件数量已达上限 请删除不必要文档");
                return;
            }
            WhiteboardManager.UpdateBoards();

            var pageName = WhiteboardManager.GenerateNoramlBoardName();
            string generatedPageId = string.Empty;
            // The page id returned here keys the new board both in AllBoards and in the server
            // request.
            generatedPageId = WhiteboardManager.AddWhiteboard(string.Empty);
            LogHelper.Info($"白板操作：添加白板 名称：{pageName} 白板ID：{generatedPageId}");
            Whiteboard w = new Whiteboard(generatedPageId) { Type = WhiteboardType.NormalWhiteboard, Name = pageName, FileId = "#DEFAULT" };
            // The board joins AllBoards before the server request is sent, so it is already there
            // while the request is pending.
            WhiteboardManager.AllBoards.Add(w);
            // The tab appears only after the server accepts the board. On error only an alert is
            // shown.
            // The answer comes off the UI thread: the bound tab list changes on the dispatcher.
            HttpRequest.addWhiteBoard(w.PageId, pageName, w.Type, string.Empty, () => DispatcherManager.BeginInvoke(() =>
            {
                tabList.Add(new TabPage { PageName = pageName, BaseInfo = null, Whiteboard = w });
                // The first tab is flagged IsRightAngle whenever a tab is added, here and in
                // UploadCourseware.
                tabList[0].IsRightAngle = true;
                // The new tab is last in the list and becomes selected through the backing field;
                // widths are then recomputed for the larger count.
                this.selectedIndex = tabList.Count - 1;
                this.SetTabWith();
                this.SetCover();
            }), (string err) => { MainViewModel.GetInstance().ShowAlert(err); });
        }

        /// <summary>
        /// 设置TabItemWidth
        /// </summary>
        public void SetTabWith()
        {
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                // Below five tabs each tab takes a fifth of the control width; from five on, the
                // width is split evenly. With a width of 1000, three tabs get 200 each and eight
                // tabs get 125 each. An empty list takes the first branch, so the count is never
                // used as a zero divisor.
                if (tabList.Count < 5)
                {
                    _TabItemWidth = Convert.ToDouble(WhiteBoardListView.GetInstance().GetTabControlWidth() / 5.0);
                }
                else
                {
                    _TabItemWidth = Convert.ToDouble(WhiteBoardListView.GetInstance().GetTabControlWidth() / tabList.Count * 1.0);
                }

                // The width is written into every tab, not just new ones, because each tab's share
                // changes with the count.
                foreach (var item in tabList)
                {
                    item.Width = _TabItemWidth;
                }
            }));
        }

        /// <summary>
        /// 显示文件上传窗口
        /// </summary>
        public void OpenUploadCoursewareDialog()
        {
            if (tabList.Count >= 20)
            {
                MainViewModel.GetInstance().ShowAlert("文件数量已上限 请删除不必要文档");
                return;
            }
            MessageBoxInfo info = new MessageBoxInfo()
            {
                MessageType = MessageType.CoursewareUpload
            };
            var messageViewModel = new MessageViewModel(info);
            // The two buttons choose the upload mode: OK passes 0 for the general document formats
            // and Cancel passes 1 for PPT files only. The mode is stored on each file's Courseware
            // and sent when the file is registered.
            messageViewModel.OkEvent = () => { UploadCourseware(0); };
            messageViewModel.CancelEvent = () => { UploadCourseware(1); };
            MainViewModel.GetInstance().ShowExamConfirm(messageViewModel);
        }

        /// <summary>
        /// 上传课件
        /// </summary>
        /// <param name="type"></param>
        public void UploadCourseware(int type)
        {
            IsUploadPopOpen = false;
            System.Windows.Forms.OpenFileDialog _dialog = new System.Windows.Forms.OpenFileDialog();
            _dialog.Multiselect = true;
            if (type == 0)
            {
                _dialog.Filter = @"直播课通用格式|*.ppt;*.pptx;*.doc;*.docx;*.pdf;|PPT文档|*.ppt;*.pptx;|PDF文档|*.pdf;|WORD文档|*.doc;*.docx;";
            }
            else
            {
                _dialog.Filter = @"动态PPT|*.ppt;*.pptx;";
            }
            if (_dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    // All checks run before any tab or queue entry is made, so a rejected
                    // selection changes nothing. The second cap adds the selection to the
                    // courseware list count, separately from the tab count.
                    if (_dialog.FileNames.Length + tabList.Count > 20)
                    {
                        MainViewModel.GetInstance().ShowAlert("文件数量超过上限，请重新选择文档");
                        return;
                    }
                    if (CoursewareListViewModel.GetInstance().CoursewareList.Count + _dialog.FileNames.Length > 20)
                    {
                        MainViewModel.GetInstance().ShowAlert("文件数量超过上限，请重新选择文档");
                        return;
                    }
                    for (int i = 0; i < _dialog.FileNames.Length; i++)
                    {
                        FileInfo fileInfo = new System.IO.FileInfo(_dialog.FileNames[i]);
                        // Sizes are compared in mebibytes: a file of 210,000,000 bytes is about
                        // 200.27 and is rejected. One oversized file rejects the whole selection.
                        if (fileInfo.Length / 1024 / 1024d > 200)
                        {
                            MainViewModel.GetInstance().ShowAlert("请打开小于200M的文档");
                            return;
                        }

                        // The limit applies to the file name without its folder, which becomes the
                        // tab's PageName.
                        if (_dialog.SafeFileNames[i].Length > 100)
                        {
                            MainViewModel.GetInstance().ShowAlert("文件名过长，请重命名后上传");
                            return;
                        }
                    }
                    // Files are copied into a CaltaTo folder under the user's Documents and
                    // uploaded from there, not from where the user picked them.
                    var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\CaltaTo\";
                    for (int i = 0; i < _dialog.FileNames.Length; i++)
                    {
                        var localPath = _dialog.FileNames[i];
                        long timeStamp = TimeConversion.ToUnixDateTime(DateTime.Now);
                        LogHelper.Info($"课件上传：开始上传课件 名称：{localPath} 时间戳：{timeStamp}");
                        // While the key is already queued it is bumped by one.
                        while (RoomInfo.UploadingFileList.Select(w => w.Key).ToList().Contains(timeStamp.ToString()))//时间戳重复，进行时间戳自增
                        {
                            // Files picked together usually get the same timestamp. Each earlier
                            // file is already queued by then, so two such files get T and T+1. The
                            // key is also the tab's CreateTime and its whiteboard PageId, and the
                            // callbacks find the tab by it.
                            timeStamp++;
                        }
                        var tab = new TabPage
                        {
                            PageName = _dialog.SafeFileNames[i],
                            CreateTime = timeStamp,
                            UploadProgress = 0,
                            UploadStatus = CoursewareUploadStatus.WaitUpload,
                            Whiteboard = new Whiteboard { Type = WhiteboardType.Courseware, PageId = timeStamp.ToString() },
                            BaseInfo = new Courseware { type = type }
                        };
                        tabList.Add(tab);
                        tabList[0].IsRightAngle = true;
                        LogHelper.Info($"课件上传：当前上传序列 {JsonConverter.Serialize(RoomInfo.UploadingFileList)}");
                        // Only the first file of the selection is selected, and it alone gets
                        // progress 1, and only when the queue was empty before this batch; every
                        // other file starts at 0.
                        if (i == 0)
                        {
                            selectedItem = tab;
                            if (RoomInfo.UploadingFileList.Count == 0)
                            {
                                UpdateProgress(timeStamp, 1);
                            }
                            else
                            {
                                UpdateProgress(timeStamp, 0);
                            }
                        }
                        else
                        {
                            UpdateProgress(timeStamp, 0);
                        }
                        FileInfo fi = new FileInfo(localPath);
                        // The copy is named by its key plus the original extension, so two picked
                        // files with the same name do not collide.
                        localPath = path + timeStamp.ToString() + fi.Extension;
                        IniHelper.Ini_Create();
                        File.Copy(_dialog.FileNames[i], localPath);
                        // The queue entry is added after the copy, so its Value points at a file
                        // that exists; queue order follows selection order.
                        RoomInfo.UploadingFileList.Add(new KeyValue { Key = timeStamp.ToString(), Value = localPath });
                    }
                    if (RoomInfo.UploadingFileList.Count > 0)
                    {
                        // Both handlers are reassigned on every selection that leaves the queue
                        // non-empty, and each moves its report onto the dispatcher. A report of 0
                        // percent marks the matching tab as Uploading.
                        CosUpload.onUploadProgress = (string timeStamp, int percent) =>
                        {
                            DispatcherManager.BeginInvoke(new Action(() =>
                            {
                                //进度为0可以认为是开始上传
                                if (percent == 0)
                                {
                                    tabList.FirstOrDefault(w => w.CreateTime == timeStamp.ToLong()).UploadStatus = CoursewareUploadStatus.Uploading;
                                }
                                OnUploadProgress(timeStamp.ToLong(), percent);
                            }));
                        };
                        CosUpload.onUploadComplete = (string timeStamp, bool succ, string msg) =>
                        {
                            DispatcherManager.BeginInvoke(new Action(() =>
                            {
                                OnFileUploadResult(timeStamp.ToLong(), succ, msg);
                            }));

                        };
                        // A new upload starts only when no tab is uploading, converting, loading
                        // or failed.
                        // Otherwise the running chain reaches this file later through the queue
                        // head. A failed tab also blocks new starts while its retry prompt is
                        // open.
                        if (!tabList.Any(w => new List<CoursewareUploadStatus>
                            {
                                CoursewareUploadStatus.Uploading,
                                CoursewareUploadStatus.Transfering,
                                CoursewareUploadStatus.Loading,
                                CoursewareUploadStatus.UploadFailed
                            }.Contains(w.UploadStatus)))
                        {
                            // Only the queue head is started, whichever file was just added.
                            CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                        }
                    }
                }));
            }
            SetTabWith();
        }

        /// <summary>
        /// 文件上传进度
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <param name="percent"></param>
        public void OnUploadProgress(long timeStamp, int percent)
        {
            // Progress from CosUpload goes straight to UpdateProgress, keyed by the tab's
            // CreateTime.
            UpdateProgress(timeStamp, percent);
        }

        /// <summary>
        /// 文件上传结果
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <param name="succ"></param>
        /// <param name="msg"></param>
        public void OnFileUploadResult(long timeStamp, bool succ, string msg)
        {
            // The key ties this result to its queue entry, whose Value is the path of the local
            // copy.
            var file = RoomInfo.UploadingFileList.FirstOrDefault(w => w.Key == timeStamp.ToString());

            // A failure for a key that is no longer queued is only logged, and the queue head is
            // restarted so the chain does not stall.
            if (file == null && !succ)
            {
                LogHelper.Error($"文件上传回调,消息：{msg} 时间戳：{timeStamp},是否成功：{succ}");
                if (RoomInfo.UploadingFileList.Any())
                {
                    CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                }
                return;
            }


            var filePath = file.Value;
            var uploadingTab = GetTab(timeStamp);
            if (!succ)
            {
                // Retry re-uploads the same copy under the same key, so the tab and the queue
                // entry are reused. Cancel drops both and starts the next queue head. The tab name
                // is passed to the prompt.
                MainViewModel.GetInstance().ShowConfirm("课件打开失败，请重试", () => { CosUpload.Upload(filePath, timeStamp.ToString()); }, () =>
                {
                    //取消后，删除文件
                    DeleteTab(timeStamp);
                    RemoveFromUploadingList(timeStamp);
                    //删除节点后，继续上传其它文件
                    if (RoomInfo.UploadingFileList.Any())
                    {
                        CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                    }
                }, uploadingTab.PageName);
            }
            else
            {
                LogHelper.Info($"文件上传：COS文件上传成功 进入转码流程");
                // Once the file is uploaded the local copy is deleted; if the delete fails, the
                // error is logged and registration goes on.
                try
                {
                    //上传成功后，删除临时文件
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    LogHelper.Error("删除临时文件错误！" + e.Message);
                }
                try
                {
                    uploadingTab.UploadStatus = CoursewareUploadStatus.Transfering;
                    UpdateUploadText(uploadingTab);
                    // The registered address is msg cut after its last slash plus the URL-encoded
                    // copy name: for msg "a/b/x" and a copy "123.pdf" it is "a/b/123.pdf". The
                    // suffix is the extension without its dot, "pdf"; FileInfo reads it from the
                    // path, so it still works after the delete.
                    var locFileName = filePath.Substring(filePath.LastIndexOf("\\") + 1);
                    dynamic cosFile = HttpRequest.AddCourseware(JsonConverter.Serialize(new
                    {
                        name = uploadingTab.PageName,
                        roomNo = RoomInfo.RoomNo,
                        remoteAddress = $"{ msg.Substring(0, msg.LastIndexOf("/") + 1)}{System.Web.HttpUtility.UrlEncode(locFileName)}",
                        suffix = new FileInfo(filePath).Extension.Replace(".", ""),
                        type = uploadingTab.BaseInfo.ToCourseware().type
                    }));
                    LogHelper.Info($"文件上传：服务器文件更新成功");
                    // The server's id is stored on the tab's Courseware and used to poll the
                    // transfer result. The callback hands the key, msg, the server reply and the
                    // tab to OnFileTransfereResult; the queue entry is not removed on this path.
                    string tid = cosFile["id"];
                    uploadingTab.BaseInfo.ToCourseware().id = cosFile["id"];
                    HttpRequest.GetCoursewareTransferResult(tid, (bool transferSucc, string transferMsg) =>
                    {
                        OnFileTransfereResult(transferSucc, transferMsg, timeStamp, msg, cosFile, uploadingTab);
                    });
                }
                catch (Exception e)
                {
                    // Any failure in registration removes the tab and its queue entry, then the
                    // next queued file is uploaded.
                    MainViewModel.GetInstance().ShowAlert("上传文件失败,请重新上传");
                    LogHelper.Info($"文件上传：上传失败 {e.Message}");
                    DeleteTab(timeStamp);
                    RemoveFromUploadingList(timeStamp);
                    if (RoomInfo.UploadingFileList.Any())
                    {
                        CosUpload.Upload(RoomInfo.UploadingFileList[0].Value, RoomInfo.UploadingFileList[0].Key);
                    }
                }
            }
        }
    }
}
