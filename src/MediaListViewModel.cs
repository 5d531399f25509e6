/*
 * Manages the course media list for the current room: loading, adding, deleting and playing audio
 * and video files. Files come from a file dialog or a drag-and-drop. Both pass their paths to
 * AddMediaFile, which checks each file's metadata, size, extension and whether it is already
 * listed. It then saves the accepted files through MediaFileAccesser and adds them to MediaList
 * only after saving succeeds. UpdateMediaListFromCache reloads the whole list on a background
 * task. PlayMedia checks screen sharing and the other players before it gives MediaSelectItem to
 * PocketPlayerManager, and MenuClick deletes the selected file once the user confirms.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Sentry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace CaltaTo.Pages
{
    public class MediaListViewModel : Stylet.Screen
    {
        public Stylet.IWindowManager windowManager;
        /// <summary>
        /// Controls whether the drop area is shown. It is set back to false after each add attempt
        /// and after a failed drop.
        /// </summary>
        private bool _DropAreaDisplay;
        public bool DropAreaDisplay
        {
            get
            {
                return _DropAreaDisplay;
            }
            set
            {
                if (_DropAreaDisplay == value)
                {
                    return;
                }
                _DropAreaDisplay = value;
                OnPropertyChanged(nameof(DropAreaDisplay));

            }
        }
        private ObservableCollection<MediaFile> _MediaList = new ObservableCollection<MediaFile>();

        public ObservableCollection<MediaFile> MediaList
        {
            get
            {
                return _MediaList;
            }
            set     //课程资料列表
            {
                if (object.Equals(MediaList, value))
                {
                    return;
                }
                _MediaList = value;
                OnPropertyChanged(nameof(MediaList));
            }

        }
        /// <summary>
        /// Starts as an empty MediaFile instead of null, so PlayMedia and MenuClick can read its
        /// properties before anything is selected.
        /// </summary>
        private MediaFile _MediaSelectItem = new MediaFile();
        /// <summary>
        /// 选中的多媒体项
        /// </summary>
        public MediaFile MediaSelectItem
        {
            get
            {
                return _MediaSelectItem;
            }
            set
            {
                if (object.Equals(_MediaSelectItem, value))
                {
                    return;
                }
                _MediaSelectItem = value;
                OnPropertyChanged(nameof(MediaSelectItem));

            }
        }
        private static MediaListViewModel _instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// Creates an instance only when none is stored, and returns the stored one on later calls.
        /// </summary>
        public static MediaListViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MediaListViewModel();
                }
            }
            return _instance;
        }
        private bool _IsEnableButton = true;
        /// <summary>
        /// 多媒体列表按钮启用
        /// </summary>
        public bool IsEnableButton
        {
            get
            {
                return _IsEnableButton;
            }
            set
            {
                if (_IsEnableButton == value)
                {
                    return;
                }
                _IsEnableButton = value;
                OnPropertyChanged(nameof(IsEnableButton));
            }
        }

        public void MediaListLoaded(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 刷新课程资料列表
        /// </summary>
        public void UpdateMediaListFromCache()
        {
            // The database read runs on a worker task. The new collection is assigned through
            // DispatcherManager.BeginInvoke instead of on the worker thread. The room number is
            // turned into an int to use as the room key.
            Task.Run(() =>
            {
                var mediaDataList = MediaFileAccesser.GetMediaFiles(RoomInfo.RoomNo.ToInt32());
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    MediaList = new ObservableCollection<MediaFile>(mediaDataList);
                }));
            });
        }
        /// <summary>
        ///播放选择的多媒体文件
        /// </summary>
        public void PlayMedia()
        {
            #region 验证
            // Playback is blocked while the screen is being shared. The toast closes after 3
            // seconds, and the same key string links the show call to the close call.
            if (InteractionViewModel.GetInstance().IsScreenCapture)
            {
                MainViewModel.GetInstance().ShowCloseableToast("播放多媒体失败，屏幕共享时不支持该功能!", "屏幕共享提醒MediaList");
                TimerHelper.SetTimeOut(3.0, () =>
                {
                    DispatcherManager.BeginInvoke(new Action(() =>
                    {
                        MainViewModel.GetInstance().CloseCloseableToast("屏幕共享提醒MediaList");
                    }));
                });
                return;
            }
            // A file whose Type is 1 cannot start while a whiteboard tab named "多媒体视频" is open.
            if (WhiteBoardListViewModel.GetInstance().tabList.Where(w => w.PageName == "多媒体视频").FirstOrDefault() != null && MediaSelectItem.Type == 1)
            {
                MainViewModel.GetInstance().ShowAlert("请先关闭正在播放的多媒体视频标签");
                return;
            }
            // Blocks a video while the media tool is showing a file that is not a video.
            if (MediaPlayerViewModel.GetInstance().MediaToolDisplay == true && MediaSelectItem.Type == (int)PocketPlayMediaType.Video && PocketPlayerManager.File.Type != (int)PocketPlayMediaType.Video)
            {
                MainViewModel.GetInstance().ShowAlert("请先关闭正在播放的多媒体音频");
                return;
            }
            // Resets the media player helper to Idle, with no file and no reference data, before
            // the audio check and before playing.
            MediaPlayerHelper.Close();
            MediaPlayerHelper.Status = MediaPlayerStatus.Idle;
            MediaPlayerHelper.FileName = "";
            MediaPlayerHelper.RefData = null;
            if (MediaPlayerHelper.IsPalyingStatus(MediaPlayerHelper.Status))
            {
                if (MediaSelectItem.Type == (int)PocketPlayMediaType.Audio)
                {
                    MainViewModel.GetInstance().ShowAlert("请先关闭正在播放的口语原音");
                    return;
                }
            }
            // The saved list keeps only paths, so a file may have been moved or deleted since it
            // was added.
            if (!File.Exists(MediaSelectItem.Path))
            {
                MainViewModel.GetInstance().ShowAlert("文件不存在，请重新选择");
                return;
            }
            #endregion
            // The UpdateUI callback is connected before Play so that playback updates reach
            // MediaPlayerViewModel. Errors from playback are shown as alerts.
            PocketPlayerManager.UpdateUI = MediaPlayerViewModel.GetInstance().UpdateUI;
            PocketPlayerManager.Play(MediaSelectItem, (errMsg) =>
            {
                MainViewModel.GetInstance().ShowAlert(errMsg);
            });
            // A video also opens the video page on the whiteboard. After that the selection is
            // marked active, the bottom panel is refreshed, and the manual-position and
            // video-complete flags are cleared.
            if (MediaSelectItem.Type == (int)PocketPlayMediaType.Video)
            {
                WhiteBoardListViewModel.GetInstance().ActiveVideoPage();
            }
            MediaFileExtend.Active(MediaList, MediaSelectItem);
            WhiteBoardViewModel.GetInstance().SetBottomPanel();
            PocketPlayerManager.IsManulUpdatePosition = false;
            CoverViewModel.GetInstance().IsVideoComplete = false;
        }

        public void SelectMediaFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            // The filter entries are all formats, video only and audio only. They match the mp4,
            // flv, mp3 and aac formats named in the unsupported-format alert.
            openFileDialog.Filter = "多媒体通用格式|*.mp4;*.flv;*.mp3;*.aac;|视频文件|*.mp4;*.flv;|音频文件|*.mp3;*.aac;";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<string> pathList = new List<string>();
                // Rejects the whole selection before any paths are copied when more than 20 files
                // are chosen.
                if(openFileDialog.FileNames.Length > 20)
                {
                    MainViewModel.GetInstance().ShowAlert("只支持一次最多添加20个文件");
                    return;
                }
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    pathList.Add(openFileDialog.FileNames[i].ToString());
                }
                AddMediaFile(pathList);
            }
        }
        public void AddMediaFile(List<string> paths)
        {
            List<MediaFile> fileList = new List<MediaFile>();
            // The same limit applies here for drag-and-drop. With 21 paths, nothing at all is
            // added.
            if (paths.Count > 20)
            {
                MainViewModel.GetInstance().ShowAlert("只支持一次最多添加20个文件");
                return;
            }
            foreach (string path in paths)
            {
                string filePath = System.IO.Path.GetDirectoryName(path);
                // Metadata from TICWrapper is parsed into a key/value list. When it cannot be
                // parsed, the file is skipped without an alert.
                var info = TICWrapper.GetVodFileInfo(path).ToContentString().Deserialize<Dictionary<string, string>>().ToKeyValueList();
                if (info == null)
                {//解析不出时 不添加
                    continue;
                }
                int videoWidth = info.FindValue("videoWidth").ToInt32();
                int videoHeight = info.FindValue("videoHeight").ToInt32();
                // Either dimension over the limit rejects the file. 1920x1200 is rejected,
                // 1920x1080 is accepted, and a portrait 1080x1920 is rejected because its height
                // 1920 is over 1080.
                if (videoWidth > 1920 || videoHeight > 1080)
                {
                    MainViewModel.GetInstance().ShowAlert("考虑到播放清晰度过高的视频对师生网络要求很高，可能造成学生大面积卡顿，当前仅支持播放清晰度为1080P以下的视频");
                    continue;
                }
                var file = new MediaFile();
                // Gets the file name by removing the directory from the path and then a leading
                // backslash. For example, C:\m\a.mp4 has directory C:\m, which leaves "\a.mp4" and
                // then "a.mp4".
                file.Name = path.Replace(filePath, "");
                if (file.Name.Substring(0, 1) == @"\")
                {
                    file.Name = file.Name.Substring(1, file.Name.Length - 1);
                }
                file.Path = path;
                // The extension is the lowercased text after the last dot. A name with no dot
                // gives the whole name, which then fails the format check.
                file.Extension = file.Name.Split('.').LastOrDefault();
                file.Extension = file.Extension.ToLower();
                //查询当前项目的扩展名。存在则保留，不存在则删除
                if (!PocketPlayerManager.AudioExtendsions.Contains(file.Extension) && !PocketPlayerManager.VideoExtendsions.Contains(file.Extension))
                {
                    MainViewModel.GetInstance().ShowAlertWithSubText("暂不支持播放此格式多媒体文件!", $"支持的音频格式：mp3、aac\n支持的视频格式：mp4、flv");
                    continue;
                }
                else if (PocketPlayerManager.VideoExtendsions.Contains(file.Extension))
                {
                    file.Type = (long)PocketPlayMediaType.Video;
                    // A video whose videoFps is missing or "0" is rejected, and the alert points
                    // at the file name.
                    if (string.IsNullOrEmpty(info.FindValue("videoFps")) || info.FindValue("videoFps") == "0")
                    {
                        MainViewModel.GetInstance().ShowAlert("请检查文件名，仅支持中文、英文、及相关标点符号。若仍无法解决，请联系技术支持");
                        continue;
                    }
                }
                else
                    file.Type = (long)PocketPlayMediaType.Audio;

                file.RoomId = RoomInfo.RoomNo.ToInt32();
                // A file counts as a duplicate when its Path exactly matches a file already in
                // MediaList. The alert is posted through the dispatcher, and the file is skipped.
                if (MediaList?.FirstOrDefault(w => w.Path == file.Path) != null)
                {
                    DispatcherManager.BeginInvoke(new Action(() =>
                    {
                        MainViewModel.GetInstance().ShowAlert("此多媒体文件已添加，请勿重复添加");
                    }));
                    continue;
                }
                else
                {
                    fileList.Add(file);
                    file.IsActive = true;
                }
            }

            // When no file passes the checks, the drop area is hidden and nothing is saved.
            if (fileList.Count == 0)
            {
                DropAreaDisplay = false;
                return;
            }
            // A non-empty message from the callback means failure, and then MediaList is left
            // unchanged. On success, the saved files are added to MediaList on the dispatcher.
            MediaFileAccesser.AddMediaList(fileList, (msg) =>
            {
                DispatcherManager.BeginInvoke(new Action(() =>
                  {
                      if (!string.IsNullOrEmpty(msg))
                      {
                          MainViewModel.GetInstance().ShowAlert($"添加文件失败：{msg}");
                          Utils.Logger.LogHelper.Error($"添加文件失败：{msg}");
                          return;
                      }
                      else
                          Utils.Logger.LogHelper.Error($"添加文件成功：{fileList.Serialize()}");
                      fileList.ForEach(item => MediaList.Add(item));
                  }));
            });
            // These two calls run right after AddMediaList is called, not inside its callback.
            DropAreaDisplay = false;
            MediaListView.GetInstance().ScrollToEnd();
        }

        public void MenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Deletes only MediaSelectItem and only after the user confirms. The file is removed
            // from MediaList only when RemoveMediaList returns a count above zero. The context
            // menu is closed after either result.
            MainViewModel.GetInstance().ShowConfirm("是否确定删除多媒体?", () =>
            {
                List<MediaFile> list = new List<MediaFile>();
                list.Add(MediaSelectItem);
                Utils.Logger.LogHelper.Info($"删除多媒体文件：{list.Serialize()}");
                int val = MediaFileAccesser.RemoveMediaList(list, msg =>
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MainViewModel.GetInstance().ShowAlert($"删除文件失败：{msg}");
                    }
                });
                if (val > 0)
                {
                    Utils.Logger.LogHelper.Info($"删除多媒体文件成功 个数：{val}");
                    foreach (var item in list)
                    {
                        MediaList.Remove(item);
                    }
                }
                else
                {
                    Utils.Logger.LogHelper.Error($"删除多媒体文件失败");
                }
                MediaListView.GetInstance().RightMenu.IsOpen = false;
            });
        }

        public void FileDrop(object sender, System.Windows.DragEventArgs e)
        {
            var list = new List<string>(); //新建文件队列
            // The dropped data is null when the drag has no file list, and then the drop is
            // rejected with an alert. Each array item is turned into a path with ToString.
            System.Array array = (System.Array)e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if (array != null)
            {
                foreach (var item in array)
                {
                    list.Add(item.ToString());
                }
                AddMediaFile(list);
            }
            else
            {
                DropAreaDisplay = false;
                MainViewModel.GetInstance().ShowAlert("不支持的媒体类型");
            }
        }
    }
}
