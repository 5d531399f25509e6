/*
 * Backs a settings page whose MenuIndex picks among the log-folder, diagnostics and display pages.
 * The log folder is read from the ini file at construction, defaulting to Documents\CaltaTo\.
 * EditLogFilePath changes it after checking free space on the chosen drive, writes it to the ini
 * and offers to end the process. ClearCache prunes files and folders under both the default folder
 * and the configured folder, and reports the result through MainViewModel alerts. ScaleStatus
 * reads and writes RoomInfo.ScaleStatus and saves it to the ini. UploadLog starts an external
 * uploader with the room's identifiers and token.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;

namespace CaltaTo.Pages
{
    public class SettingInfoViewModel : Screen
    {
        /// <summary>
        /// Shared instance. The constructor stores itself here and also loads the log path.
        /// </summary>
        private static SettingInfoViewModel _instance = null;
        private static object _Lock = new object();
        public static SettingInfoViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new SettingInfoViewModel();
                }
            }
            return _instance;
        }

        private int _MenuIndex;
        /// <summary>
        /// 0：日志保存设置 1：系统诊断 2：画面设置
        /// </summary>
        public int MenuIndex { 
            get => _MenuIndex;
            set
            {
                if (_MenuIndex == value)
                    return;
                _MenuIndex = value;
                OnPropertyChanged(nameof(MenuIndex));
            }
        }

        /// <summary>
        /// 打开文件夹编辑文件保存地址
        /// </summary>
        public void EditLogFilePath()
        {
            // The path is read only when the dialog returns OK; cancelling leaves everything
            // unchanged.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The drive letter is the first character of the selected path. A path that starts
                // with a backslash gives "\", which matches no drive, so GetHardDiskSpace returns
                // 0 and the low-space message is shown.
                string driver = dialog.SelectedPath.Substring(0,1);
                // GetHardDiskSpace returns whole megabytes, so this requires more than 1 GB. For
                // example, 2048 MB passes and exactly 1024 MB fails.
                if (GetHardDiskSpace(driver) > 1024)
                {
                    logFilePath = dialog.SelectedPath + @"\";
                    // The new folder is written to the ini, and the message says it takes effect
                    // on the next start. Pressing OK ends the CaltaTo process.
                    IniHelper.Ini_Write("LogFilePathConfig", "LogFilePath", logFilePath);
                    //如果指定文件夹不存在，则创建
                    if (!Directory.Exists(logFilePath))
                    {
                        Directory.CreateDirectory(logFilePath);
                    }
                    var messageBoxInfo = new MessageBoxInfo()
                    {
                        MessageType = MessageType.Confirm,
                        ShowText = "设置完成",
                        SubText = "设置保存成功，下次启动时生效，是否马上重启软件？",
                        Opcity = 0,
                        Width = 500,
                        Height = 180,
                        OkText = "立即重启",
                        CancelText = "稍后重启"
                    };
                    var messageViewModel = new MessageViewModel(messageBoxInfo);
                    var MessageView = new MessageView(messageViewModel);
                    // The handler is attached before ShowDialog, which blocks until the message
                    // window closes.
                    messageViewModel.OkEvent = () =>
                    {
                        ProcessManager.KillProgress("CaltaTo");
                    };
                    MessageView.ShowDialog();
                }
                else
                {
                    // Both messages are built from the drive letter, for example "D".
                    var _driverTip = driver + "盘空间不足！";
                    var _driverTipDetail = "您的电脑" + driver + "盘空间已不足1GB，请重新选择文件夹！";
                    var messageBoxInfo = new MessageBoxInfo()
                    {
                        MessageType = MessageType.AlertWithSubText,
                        ShowText = _driverTip,
                        SubText = _driverTipDetail,
                        Opcity = 0,
                        Width = 382,
                        Height = 170,
                        OkText = "好的"
                    };
                    var messageViewModel = new MessageViewModel(messageBoxInfo);
                    var MessageView = new MessageView(messageViewModel);
                    MessageView.ShowDialog();
                    return;
                }
            }
        }

        public bool ScaleStatus
        {
            // There is no backing field. The value lives in RoomInfo.ScaleStatus.
            get => RoomInfo.ScaleStatus;
            set
            {
                if (ScaleStatus == value) return;

                // Because the getter reads RoomInfo.ScaleStatus, this test matches the early
                // return above. On a real change, the ini is written as "true" or "false" before
                // RoomInfo is updated.
                if (RoomInfo.ScaleStatus != value)
                {
                    IniHelper.Ini_Write("ScaleStatusConfig", "ScaleStatus", value ? "true" : "false");
                    RoomInfo.ScaleStatus = value;
                }
                NotifyOfPropertyChange(() => ScaleStatus);//隐装更新布局
                OnPropertyChanged(nameof(ScaleStatus)); //静态前端布局更新
            }
        }
        /// <summary>
        /// 日志保存路径
        /// </summary>
        private string _logFilePath = "";
        public string logFilePath
        {
            get { return _logFilePath; }
            set
            {
                if (string.Equals(_logFilePath, value, StringComparison.Ordinal))
                    return;
                _logFilePath = value;
                // Notifies twice on a real change. Assigning an equal string notifies nothing.
                OnPropertyChanged(nameof(logFilePath));
                NotifyOfPropertyChange(() => logFilePath);
            }
        }

        /// <summary>
        /// 在指定盘符下查找硬盘剩余空间，返回以M为单位的剩余空间
        /// </summary>
        /// <param name="str_HardDiskName">硬盘的盘符
        ///                     例如：查找C盘剩余空间  str_HardDiskName = "C"</param>
        /// <returns>硬盘的剩余空间 单位：M</returns>
        public static long GetHardDiskSpace(string str_HardDiskName)
        {
            // Stays 0 when no drive name matches. Names look like "C:\" and == is case-sensitive,
            // so passing "c" finds nothing.
            long totalFreeSpace = 0L;

            str_HardDiskName += @":\";

            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    // Integer division truncates to whole MB. For example, 5,368,709,120 bytes
                    // gives 5120. Reading TotalFreeSpace on a drive that is not ready throws
                    // IOException.
                    totalFreeSpace = drive.TotalFreeSpace / (1024 * 1024);
                }
            }

            return totalFreeSpace;
        }

        public SettingInfoViewModel()
        {
            _instance = this;
            //读取ini，初始化日志地址
            if (IniHelper.Ini_Read("LogFilePathConfig", "LogFilePath") == "")
            {
                // An empty ini value means no custom folder has been set. The default is
                // Documents\CaltaTo\, with the same trailing backslash that EditLogFilePath adds.
                logFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + @"\CaltaTo\"; ;
            }
            else
            {
                // The ini is read a second time here; the stored path is used as it is.
                logFilePath = IniHelper.Ini_Read("LogFilePathConfig", "LogFilePath");
            }
        }

        /// <summary>
        /// 判断文件路径是否有汉字
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Boolean IsHasCHZN(string path)
        {
            // Matches any character in the CJK Unified Ideographs range U+4E00 to U+9FA5. The
            // result is true on the first such character, and a null path throws.
            Regex regex = new Regex("[\u4e00-\u9fa5]");
            return regex.Match(path).Success;
        }


        /// <summary>
        /// 打开诊断
        /// </summary>
        public void SystemCheck()
        {
            // Reuses MainViewModel's window manager and passes it to the diagnostics view model.
            var _windowManager = MainViewModel.GetInstance().windowManager;
            _windowManager.ShowWindow(MicDetectiveViewModel.GetInstance(_windowManager));
        }

        /// <summary>
        /// 清除日志 只保留近三天的日志和配置文件
        /// </summary>
        public void ClearCache()
        {
            try
            {
                // The configured path is compared below both trimmed, against folder names, and
                // untrimmed, against the default path, so the trailing backslash matters in each
                // comparison.
                var SettingLogFilePath = logFilePath;
                var DefaultLogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + @"\CaltaTo\";
                // logFilePath holds the ini value, or the default folder when the ini has none.
                // Trailing backslashes are trimmed so a stored "...\logs\" matches a
                // DirectoryInfo.FullName that has none. A null read becomes empty here.
                var settingDirPath = (SettingLogFilePath ?? "").TrimEnd('\\');

                //删除默认文件夹下的各个文件（排除配置文件）
                if (Directory.Exists(DefaultLogPath))
                {
                    // Every top-level file except LiveConfig.ini is deleted through DeleteLogFile.
                    // A file that fails to delete is logged and skipped and does not abort the
                    // loop.
                    DirectoryInfo aDirectoryInfo = new DirectoryInfo(DefaultLogPath);
                    foreach (FileInfo aFileInfo in aDirectoryInfo.GetFiles())
                    {
                        if (aFileInfo.Name != @"LiveConfig.ini")
                        {
                            DeleteLogFile(aFileInfo.FullName);
                        }
                    }

                    //删除默认文件夹下的子文件夹
                    foreach (DirectoryInfo aSubDirectoryInfo in aDirectoryInfo.GetDirectories())
                    {
                        //跳过用户修改后存储文件夹
                        if (aSubDirectoryInfo.FullName.TrimEnd('\\') == settingDirPath) continue;
                        //跳过dump文件夹
                        if (aSubDirectoryInfo.Name == "Dumps") continue;

                        //未修改路径时，保留当天的日志文件夹
                        if (SettingLogFilePath == DefaultLogPath)
                        {
                            if (aSubDirectoryInfo.Name == DateTime.Now.ToString("yyyyMMdd"))
                            continue;
                        }
                        if (aSubDirectoryInfo.FullName.TrimEnd('\\') == settingDirPath) continue;
                        // A recursive delete that throws, for example on a locked file, escapes to
                        // the outer catch. That stops the rest of the clearing and shows the
                        // failure alert.
                        System.IO.Directory.Delete(aSubDirectoryInfo.FullName, true);
                    }
                }

                //用户所选文件夹下只保留当天及前两天的日志文件夹
                if (Directory.Exists(SettingLogFilePath))
                {
                    // Only subfolders named for today, yesterday or the day before, in yyyyMMdd
                    // format, survive. Top-level files are left alone. When the configured folder
                    // is the default one, this pass walks the same folder again, and any other
                    // subfolder, Dumps included, is deleted here.
                    DirectoryInfo aDirectoryInfoNote = new DirectoryInfo(SettingLogFilePath);
                    foreach (DirectoryInfo aSubDirectoryInfoNote in aDirectoryInfoNote.GetDirectories())
                    {
                        if (aSubDirectoryInfoNote.Name != DateTime.Now.ToString("yyyyMMdd")
                            && aSubDirectoryInfoNote.Name != DateTime.Now.AddDays(-1).ToString("yyyyMMdd")
                            && aSubDirectoryInfoNote.Name != DateTime.Now.AddDays(-2).ToString("yyyyMMdd"))
                        {
                            System.IO.Directory.Delete(aSubDirectoryInfoNote.FullName, true);
                        }
                    }
                }
                // Shown whenever no exception escapes, even if some single-file deletions failed
                // inside DeleteLogFile.
                MainViewModel.GetInstance().ShowAlert("缓存清除成功");
            }
            catch (Exception ex)
            {
                LogHelper.Error("缓存清除失败：" + ex.ToString());
                MainViewModel.GetInstance().ShowAlert("缓存清除失败，请稍后重试");
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath">删除文件路径</param>
        public void DeleteLogFile(string filePath)
        {
            try
            {
                //删除指定路径文件
                System.IO.File.Delete(filePath);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that ClearCache carries on with the next
                // file.
                LogHelper.Error("删除缓存文件失败:" + ex.ToString());
            }
        }

        //日志上传
        public void UploadLog()
        {
            // Passes the teacher id, user id, token, environment flag and SDK app id to the
            // uploader as space-separated key:value pairs, each value formatted by string.Format.
            ProcessManager.StartProcess("UploadLogNew.exe", string.Format("tearcherId:{0} userId:{1} token:{2} isProduction:{3} sdkAppId:{4} isFromLauncher:1", RoomInfo.TeacherId, RoomInfo.UserId, RoomInfo.Token, RoomInfo.IsProduction, RoomInfo.SdkAppId), false, false);
        }
    }
}
