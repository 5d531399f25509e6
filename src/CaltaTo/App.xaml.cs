/*
 * Runs the client's startup for the operation named in the launch arguments and installs the
 * process-wide error handlers. OnStartup hooks the exception handlers, then Application_Startup
 * sets up logging and the log folder, parses the launch URL and saved arguments into
 * Argument.Args, and picks production or test settings from them. For "login" it then prepares
 * crash reporting, the local database, the renderer, the launcher pipe, login, role permissions,
 * the single-instance check, updates and the disk check before opening the login window. Shared
 * state lives in static holders such as Argument.Args, RoomInfo and Const, so later steps rely on
 * earlier ones having filled them.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Model.Systems;
using CaltaTo.Model.UserActions;
using CaltaTo.Pages;
using CaltaTo.Utils;
using CaltaTo.Utils.Http;
using CaltaTo.Utils.Logger;
using Microsoft.Win32;
using Sentry;
using Stylet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CaltaTo
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a field for the life of the App so the named instance mutex taken in
        /// CheckIsStartup stays reachable.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// Set only on the "login" path by SetSplashScreen and closed just before the login window
        /// opens.
        /// </summary>
        public SplashScreen SplashScreen;

        public App()
        {

            // Initialised in the constructor so crash reporting is active before any startup step
            // runs.
            SentrySdk.Init("https://00000000000000000000000000000000@sentry.example/5");
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Comes first because later steps and the pipe callback marshal work onto this
                // dispatcher.
                DispatcherManager.Init(Current.Dispatcher);
                SetLog();
                SetCachePath();
                LogHelper.Info("初始化：程序响应");
                LogHelper.Info("初始化：开始解析打开链接");
                // Must run before InitConfig, which reads the roomId, userId and zbptAppId entries
                // that this step loads into Argument.Args.
                SetParameter(e);
                LogHelper.Info("初始化：开启崩溃收集");
                InitConfig();
                // Runs after InitConfig because that is where RoomInfo.UserId and RoomNo are
                // filled; a room number that isn't numeric makes Convert.ToInt64 throw, which the
                // catch below turns into an error dialog and exit.
                LogHelper.UpdateGlobalInfo(RoomInfo.UserId, Convert.ToInt64(RoomInfo.RoomNo), RoomInfo.IsProduction ? "prod" : "dev");
                switch (Argument.Args["Operation"] as string)
                {
                    case "detectDevice":
                        // Opens the login window without the splash, pipe or login setup of the
                        // "login" branch.
                        ShowLoginView();
                        break;
                    case "login":
                        // Comes first so Const.InvokeType is already known if a later step fails
                        // and ShowError has to notify the launcher.
                        SetSplashScreen(e);
                        InitDumpService();
                        InitCrashServer();
                        SetDatabase();
                        InitRender();
                        DeleteImConfig();
                        LogHelper.Info("初始化：打开通信管道");
                        // Must precede CheckIsStartup, whose cancel path sends messages through
                        // PipeInfo.LivingRoomClient.
                        InitLivingRoomClent();
                        // A login failure goes through ShowError, which shows the message and ends
                        // the process.
                        HttpRequest.CommonLogin((errMsg) =>
                        {
                            ShowError(errMsg);
                        }, "", "", "");
                        SetSdkLogPath();
                        TEuBoardWrapper.CreateBoardController();
                        HttpRequest.SetStartUp(Argument.Args["key"]);
                        LogHelper.Info("初始化：开始配置客户端");
                        // Sets Const.InstanceName, which CheckIsStartup uses as the mutex name, so
                        // the order of these two calls matters.
                        SetClientInfo();
                        LogHelper.Info("初始化：检测是否已有实例启动");
                        CheckIsStartup();
                        LogHelper.Info("初始化：设置右键菜单位置（强制显示在右侧）");
                        SetMenuAlignment();
                        LogHelper.Info("初始化：执行检测更新流程");
                        CheckUpdate();
                        LogHelper.Info("初始化：检测当前系统盘占用");
                        CheckUsageOfSystemDisk();
                        // A zero timespan closes the splash at once, without a fade, right before
                        // the login window shows.
                        SplashScreen.Close(TimeSpan.FromSeconds(0));
                        ShowLoginView();
                        break;
                    case "checkUpdate":
                        CheckUpdate();
                        // The "checkUpdate" operation only runs the update check and then ends the
                        // process.
                        Environment.Exit(0);
                        break;
                    default:
                        LogHelper.Error($"不识别的操作类型：{Argument.Args["Operation"]}");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any startup exception ends in ShowError, which exits, so the log call after it
                // is only reached if the dialog or exit itself fails.
                ShowError(ex.Message);
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Opens LoginView with LoginViewModel, made with the program's WindowManager; the view's
        /// Loaded runs the model's WindowsLoaded, which logs in or, for detectDevice, checks the
        /// devices.
        /// </summary>
        private void ShowLoginView()
        {
            // A new WindowManager is passed to LoginViewModel.GetInstance so the view model can
            // open further windows through it.
            IWindowManager windowManager = new WindowManager();
            windowManager.ShowWindow(LoginViewModel.GetInstance(windowManager));
        }

        /// <summary>
        /// Keeps a working copy of the bundled CaltaToCache.db under ProgramData on the system
        /// drive and widens its access rules.
        /// </summary>
        public void SetDatabase()
        {
            //数据库操作 从应用到ProgramData目录,避免修改权限过大
            string databaseFile = Environment.GetEnvironmentVariable("systemdrive") + @"\ProgramData\CaltaToCache.db";
            if (!File.Exists(databaseFile))
            {
                File.Copy(Path.Combine(EnvironmentHelper.GetRootDir(), "CaltaToCache.db"), databaseFile);
            }
            else
            {
                var fileInfo = new FileInfo(databaseFile);
                // A copy under 100 bytes is treated as empty and replaced by the bundled file.
                if (fileInfo.Length < 100)
                {
                    var file = Path.Combine(EnvironmentHelper.GetRootDir(), "CaltaToCache.db");
                    File.Delete(databaseFile);
                    File.Copy(file, databaseFile);
                }
            }
            //添加允许访问权限
            FileInfo df = new FileInfo(databaseFile);
            var accessControl = df.GetAccessControl();
            // Both rules grant full control so other accounts on the machine can open and write
            // the shared database copy.
            accessControl.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
            accessControl.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow));
            df.SetAccessControl(accessControl);
        }

        /// <summary>
        /// Tags every later crash report with version, room, user and environment, and writes the
        /// user to the ini file.
        /// </summary>
        public void InitDumpService()
        {
            // Read outside the scope callback so the lambda only captures a string.
            var roomId = (string)Argument.Args["roomId"];
            SentrySdk.ConfigureScope(scope =>
            {
                scope.SetTag("clientVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                scope.SetTag("clientName", "Teacher");
                scope.SetTag("roomId", roomId);
                scope.SetTag("userId", RoomInfo.UserId);
                scope.SetTag("isProduction", RoomInfo.IsProduction.ToString());
                scope.SetTag("userName", Environment.UserName);
                scope.User.Id = RoomInfo.UserId;
                scope.User.Username = (string)Argument.Args["userName"];
            });
            IniHelper.Ini_Write("userInfo", "userName", Argument.Args["userName"]);
            IniHelper.Ini_Write("userInfo", "userId", RoomInfo.UserId);

        }

        /// <summary>
        /// Maps three known error keys to fuller retry messages and passes any other text through,
        /// shows a modal alert, and always ends the process with exit code 0.
        /// </summary>
        public void ShowError(string errMsg)
        {
            var showText = "无法进入直播间:";
            switch (errMsg)
            {
                case "网络波动":
                    showText += "网络出现波动，请重新进入课堂";
                    break;
                case "调用不支持":
                    showText += "调用不支持，请重新进入课堂";
                    break;
                case "网络超时":
                    showText += "网络超时，请重新进入课堂";
                    break;
                default:
                    showText += errMsg;
                    break;
            };

            MessageBoxInfo messInfo = new MessageBoxInfo()
            {
                MessageType = MessageType.Alert,
                ShowText = showText,
                Opcity = 0,
                Width = 382,
                Height = 170
            };
            var mView = new MessageView(new MessageViewModel(messInfo));
            mView.ShowDialog();
            // When started by the launcher, the launcher is notified before this process exits.
            if (Const.InvokeType == InvokeType.CreateByLauncher)
            {
                ProcessManager.SendLauncherMsg();
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Connects to the launcher's "LauncherServerPipe"; each received message is logged, run
        /// under MutexLock.MutexExec, and marshalled to the UI thread before dispatch.
        /// </summary>
        public void InitLivingRoomClent()
        {

            PipeInfo.LivingRoomClient = new PipeClent("LauncherServerPipe", (msg) =>
            {
                LogHelper.Info("接受到服务端消息" + msg);
                MutexLock.MutexExec(MutexLock.GetFilePathMutexKey(new Guid().ToString()), () =>
                {
                    DispatcherManager.Invoke(() => OnPipeServerMessage(msg));
                });
            });
        }
        /// <summary>
        /// Dispatches a pipe message by reflection: Moudle names a type in CaltaTo.Pages with a
        /// public static GetInstance, and Action names an instance method on it. For example
        /// {Moudle:"MainWindow", Action:"ShowWindow"} with no MsgData calls
        /// CaltaTo.Pages.MainWindow.GetInstance().ShowWindow().
        /// </summary>
        public void OnPipeServerMessage(string msg)
        {
            var message = JsonConverter.Deserialize<PipeMessage>(msg);
            // A message that doesn't deserialize is dropped silently.
            if (message == null)
            {
                return;
            }
            var method = message.Action;

            var t = Type.GetType("CaltaTo.Pages." + message.Moudle);
            object wndInstance = t.InvokeMember("GetInstance",
                                  System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.OptionalParamBinding,
                                  null, null, new object[0]);
            System.Reflection.MethodInfo wndMethodInfo;
            if (message.MsgData != null)
            {
                // The overload is chosen by the runtime type of MsgData, so the target method must
                // take exactly that type as its single parameter.
                wndMethodInfo = t.GetMethod(method, new Type[] { message.MsgData.GetType() });
            }
            else
            {
                wndMethodInfo = t.GetMethod(method, new Type[0]);
            }
            object[] param;
            if (message.MsgData != null)
            {
                param = new object[] { message.MsgData };
            }
            else
            {
                param = new object[0];
            }
            // Only the invocation is guarded: a failing target method, or no method matching the
            // name and signature, is logged as a warning with the raw message.
            try
            {
                wndMethodInfo.Invoke(wndInstance, param);
            }
            catch (Exception ex)
            {
                LogHelper.Warn("处理Pipe消息异常 信息：" + JsonConverter.Serialize(msg) + "异常信息：" + ex.ToString());
            }

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeCef()
        {
        }
        /// <summary>
        /// Picks the log root once and stores it in the ini: the first ready fixed drive other than
        /// the system drive with at least 1 GB free, else Documents\CaltaTo\, then creates a folder
        /// for today under it.
        /// </summary>
        public void SetCachePath()
        {
            string logFilePath = IniHelper.Ini_Read("LogFilePathConfig", "LogFilePath");

            if (string.IsNullOrEmpty(logFilePath))
            {
                var drives = DriveInfo.GetDrives();
                if (drives.Length > 1)
                {
                    foreach (DriveInfo drive in drives)
                    {
                        // The free-space test uses integer division, so 900 MB free gives 0 and
                        // the drive is skipped, while 1.5 GB gives 1 and it is used.
                        if (drive.IsReady == true && drive.DriveType == DriveType.Fixed
                            && !Environment.GetEnvironmentVariable("systemdrive").Substring(0, 1).Equals(drive.Name.Substring(0, 1))
                            && !(drive.TotalFreeSpace / 1024 / 1024 / 1024 < 1))
                        {
                            // drive.Name ends with a backslash, so this builds a path on that
                            // drive's root ending in a separator.
                            logFilePath = Path.Combine(drive.Name, "ZhiXueLog\\");
                            IniHelper.Ini_Write("LogFilePathConfig", "LogFilePath", logFilePath);
                            break;
                        }
                    }
                }
                if (drives.Length == 0)
                {
                    LogHelper.Error("读取分区列表错误");
                }
                // One drive, or no second fixed drive with room: the documents folder.
                else if (string.IsNullOrEmpty(logFilePath))
                {
                    logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\CaltaTo\\";
                    IniHelper.Ini_Write("LogFilePathConfig", "LogFilePath", logFilePath);
                }
            }
            var cachePath = $@"{logFilePath}\{DateTime.Now:yyyyMMdd}";
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
        }
        /// <summary>
        /// Needs the LogFilePath that SetCachePath stored, and relies on it ending in a backslash
        /// because the day folder is appended directly.
        /// </summary>
        public void SetSdkLogPath()
        {
            string logFilePath = IniHelper.Ini_Read("LogFilePathConfig", "LogFilePath");

           
            var cachePath = $@"{logFilePath}{DateTime.Now:yyyyMMdd}\{RoomInfo.SdkAppId}";
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            // The SDK gets a per-day folder under the log root with a subfolder named by
            // RoomInfo.SdkAppId.
            SdkManager.InitLogFilePath(cachePath);
        }
        /// <summary>
        /// Starts CrashServer.exe only when no process of that name is running.
        /// </summary>
        public void InitCrashServer()
        {
            Process[] proceses = Process.GetProcessesByName("CrashServer");
            foreach (Process process in proceses)
            {
                if (process != null)
                {
                    return;
                }
            }

            ProcessManager.StartProcess("CrashServer.exe", "", true, true);
        }

        /// <summary>
        /// Returns true only if the highest .NET Framework version in the registry compares greater
        /// than version.
        /// </summary>
        public bool CheckDotNetVersion(string version)
        {
            using (RegistryKey rk = RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "")
                .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
            {
                string needVersion = "0";
                foreach (string skName in rk.GetSubKeyNames())
                {
                    if (skName.StartsWith("v"))
                    {
                        // Keys with no Version value of their own are searched one level deeper,
                        // and the greatest value found there counts too.
                        RegistryKey sk = rk.OpenSubKey(skName);
                        string fullVersion = (string)sk.GetValue("Version", "");
                        // The comparison is textual, character by character, so "4.8.04084" beats
                        // "4.0" because '8' follows '0' in the third position.
                        if (string.Compare(fullVersion, needVersion) > 0)
                        {
                            needVersion = fullVersion;
                        }
                        if (fullVersion == "")
                        {
                            foreach (var skey in sk.GetSubKeyNames())
                            {
                                fullVersion = (string)sk.OpenSubKey(skey).GetValue("Version", "");
                                if (string.Compare(fullVersion, needVersion) > 0)
                                {
                                    needVersion = fullVersion;
                                }
                            }
                        }
                    }
                }
                if (string.Compare(needVersion, version) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads launch parameters into Argument.Args and copies mode, role and token into Const
        /// and RoomInfo.
        /// </summary>
        public void SetParameter(StartupEventArgs e)
        {
            string url = string.Empty;
            foreach (var arg in e.Args)
            {
                // If several arguments start with "caltato", the last one wins because the loop
                // doesn't stop at a match.
                if (arg.StartsWith("caltato"))
                {
                    url = arg;
                    // Only the part before '?' is logged, so the query parameters stay out of the
                    // log.
                    LogHelper.Info($"直播地址：{url.Split('?')[0]}");
                }
            }
            if (string.IsNullOrEmpty(url))
            {
                // Without a link argument, the URL saved in the ini file is used instead.
                url = IniHelper.Ini_Read("Configration", "teacherUrl");
            }
            if (!string.IsNullOrEmpty(url))
            {
                Argument.SetParameter(url);
                LogHelper.Info("初始化：解析打开链接完毕");
            }
            Const.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var serailizedArgument = IniHelper.Ini_Read("Argument", "Argument");
            if (!string.IsNullOrEmpty(serailizedArgument))
            {
                LogHelper.Info("初始化：读取ini文件获得更新前保存的参数");
                // Arguments saved before an update are restored here and then deleted from the
                // ini, so they are applied only on the first start after that update.
                Argument.DeserializeArgs(serailizedArgument);
                LogHelper.Info("初始化：删除ini文件中保存的参数");
                IniHelper.Ini_Del_Section("Argument");
            }
          

            LogHelper.Info("初始化：初始化程序配置");
            if (Enumerable.Contains(Argument.Args.Keys, "mode"))
            {
                RoomInfo.Mode = (string)Argument.Args["mode"];
            }
            // With no "role" key, FirstOrDefault yields a default pair and Const.Role becomes
            // null.
            Const.Role = (string)Argument.Args.Where(w => w.Key == "role").FirstOrDefault().Value;
            if (Argument.Args.ContainsKey("token"))
            {
                RoomInfo.Token = (string)Argument.Args["token"];
            }
        }

        /// <summary>
        /// Any argument starting with "Launcher" marks the process as started by the launcher,
        /// which changes how ShowError and CheckIsStartup end.
        /// </summary>
        public void SetSplashScreen(StartupEventArgs e)
        {
            foreach (var arg in e.Args)
            {
                if (arg.StartsWith("Launcher"))
                {
                    Const.InvokeType = InvokeType.CreateByLauncher;
                }
            }
            SplashScreen = new SplashScreen("/Styles/Images/SplashScreenFromLauncher.png");
            // With autoClose true the splash would also close once the app finishes loading; the
            // login path closes it explicitly anyway.
            SplashScreen.Show(true);
        }

        /// <summary>
        /// Sets the instance name, window title and permission list for the role; without a role it
        /// only shows a browser-only notice and returns.
        /// </summary>
        private void SetClientInfo()
        {
            if (Enumerable.Where(Argument.Args, w => w.Key == "role").Count() == 0)
            {
                var messInfo = new MessageBoxInfo
                {
                    MessageType = MessageType.Alert,
                    ShowText = "只能通过网页启动",
                    Opcity = 0,
                    Width = 382,
                    Height = 170,
                };
                var mView = new MessageView(new MessageViewModel(messInfo));
                mView.ShowDialog();
                return;
            }
            switch (Const.Role)
            {
                // TEACHER gets all seven permissions, ASSISTANT only Speak, STUDENT none; any
                // other role string leaves the previous values unchanged.
                case "TEACHER":
                    Const.InstanceName = "CaltaToTeacherClient";
                    Const.AppTtile = "智学网校教师端";
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.Laser, true);
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.DrawingTools, true);
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.Undo, true);
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.Eraser, true);
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.Speak, true);
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.PushStream, true);
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.FullMode, true);
                    LogHelper.Info("初始化：客户端配置为教师端，拥有全部权限");
                    break;
                case "ASSISTANT":
                    Const.InstanceName = "CaltaToAsistanceClient";
                    PermissionExtend.AddPermission(Const.PermissionList, PermissionType.Speak, true);
                    Const.AppTtile = "智学网校助教端";
                    LogHelper.Info("初始化：客户端配置为助教端，拥有禁言权限");
                    break;
                case "STUDENT":
                    Const.InstanceName = InstanceType.Student.ToString();
                    Const.AppTtile = "智学网校学生端";
                    LogHelper.Info("初始化：客户端配置为学生端，暂无权限配置");
                    break;
            }
            if (((Dictionary<string, object>)Argument.Args).ContainsKey("userName"))
            {
                RoomInfo.UserName = (string)Argument.Args["userName"];
                // Assumes a "userId" entry is present whenever "userName" is, because both are
                // read here.
                Const.CurrentMember = new Member()
                {
                    Name = (string)((Dictionary<string, object>)Argument.Args)["userName"],
                    ID = (string)((Dictionary<string, object>)Argument.Args)["userId"],
                };
            }
            if (((Dictionary<string, object>)Argument.Args).ContainsKey("teacherName"))
            {
                RoomInfo.TeacherName = (string)((Dictionary<string, object>)Argument.Args)["teacherName"];
            }
            LogHelper.Info("初始化：客户端配置权限配置完成");
        }

        /// <summary>
        /// Removes a cached IM SDK config file under ProgramData before the SDK starts; a failed
        /// delete is logged and startup goes on.
        /// </summary>
        private void DeleteImConfig()
        {
            try
            {
                //c:\ProgramData\Tencent\TICLog\imsdk_config
                var imConfigPath = Environment.GetEnvironmentVariable("systemdrive") + @"\ProgramData\Tencent\TICLog\imsdk_config";
                if (File.Exists(imConfigPath))
                {
                    File.Delete(imConfigPath);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("删除IM配置文件失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Routes the shared Log delegates to both LogHelper and the console, and routes database
        /// errors to LogHelper.
        /// </summary>
        private void SetLog()
        {
            Log.Info = (msg) =>
            {
                LogHelper.Info(msg);
                Console.WriteLine(msg);
            };
            Log.Error = (msg) =>
            {
                LogHelper.Error(msg);
                Console.WriteLine(msg);
            };
            Log.Warn = (msg) =>
            {
                LogHelper.Warn(msg);
                Console.WriteLine(msg);
            };
            DAL.DataAccessManager.OnDBError = (errMsg) =>
            {
                LogHelper.Error(errMsg);
            };
        }

        /// <summary>
        /// When Windows is set for right-aligned menu drops, overwrites WPF's non-public static
        /// cache of that setting so context menus open to the right.
        /// </summary>
        private void SetMenuAlignment()
        {
            if (SystemParameters.MenuDropAlignment)
            {
                var B = typeof(SystemParameters).GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                B.SetValue(null, false);
                var yy = SystemParameters.MenuDropAlignment;
            }
        }

        public void CheckIsStartup()
        {
            //已经有实例标识被注册
            bool instanceExits;
            // instanceExits comes back true when this call created the mutex, so false means
            // another process already owns the instance name.
            mutex = new Mutex(true, Const.InstanceName, out instanceExits);
            if (!instanceExits)
            {
                LogHelper.Info("初始化：已经有同名进程，执行程序关闭流程");
                var process = ProcessManager.GetExistProcess();
                MessageBoxInfo messageBoxInfo = new MessageBoxInfo()
                {
                    MessageType = MessageType.Confirm,
                    ShowText = "已有课程正在进行中,是否关闭进行中的课程，并开始当前课程",
                    SubText = $"进行中课程：[{process.MainWindowTitle}]",
                    Opcity = 0,
                    Width = 400,
                    Height = 200
                };
                var viewModel = new MessageViewModel(messageBoxInfo);
                var view = new MessageView(viewModel);
                // OK kills the other processes named "CaltaTo" and startup continues in this
                // process.
                viewModel.OkEvent += () =>
                {
                    LogHelper.Info("初始化：关闭其他实例");
                    ProcessManager.KillOtherProgress("CaltaTo");
                };
                viewModel.CancelEvent += () =>
                {
                    LogHelper.Info("初始化：关闭当前实例");
                    if (Const.InvokeType == InvokeType.CreateByLauncher)
                    {
                        // On cancel, a launcher-started instance asks the launcher's MainWindow to
                        // show itself and remove its cover before this process exits.
                        PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage()
                        {
                            Moudle = "MainWindow",
                            Action = "ShowWindow",
                        }));
                        PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage()
                        {
                            Moudle = "MainWindow",
                            Action = "HideCover",
                        }));
                    }
                    Environment.Exit(0);
                };
                view.ShowDialog();
            }
        }

        /// <summary>
        /// Deletes a leftover Updater.exe, asks the server for update info, and runs an optional or
        /// forced update; any exception is logged at Info level and startup continues.
        /// </summary>
        public void CheckUpdate()
        {
            try
            {
                string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\CaltaTo\\", "Updater.exe");
                if (File.Exists(cachePath))
                {
                    LogHelper.Info("初始化：更新完成，删除临时更新包");
                    File.Delete(cachePath);
                }
                var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                var appIsUpdateUrl = string.Empty;
                var appIsVersion = string.Empty;
                var appIsForce = string.Empty;
                var appIsUpdateTips = string.Empty;
                var appIsNeedUpdate = string.Empty;

                // The locals are read right after this call, so they hold the server values only
                // if the callback has run by then; otherwise appIsNeedUpdate stays empty and the
                // method returns below.
                HttpRequest.GetUpdateInfoByServer((isUpdateUrl, isVersion, isForce, isUpdateTips, isNeedUpdate) =>
                {
                    appIsUpdateUrl = isUpdateUrl;
                    appIsVersion = isVersion;
                    appIsForce = isForce;
                    appIsUpdateTips = isUpdateTips;
                    appIsNeedUpdate = isNeedUpdate;

                }, currentVersion.ToString());
                LogHelper.Info($"appIsNeedUpdate:{appIsNeedUpdate}");
                LogHelper.Info($"appIsForce:{appIsForce}");
                LogHelper.Info($"appIsUpdateTips{appIsUpdateTips}");
                LogHelper.Info($"appIsUpdateUrl{appIsUpdateUrl}");
                LogHelper.Info($"appIsVersion{appIsVersion}");

                if (string.IsNullOrEmpty(appIsNeedUpdate) || appIsNeedUpdate == "0")
                {
                    return;
                }
                LogHelper.Info("初始化：检测到高版本，执行更新");
                Action action = () =>
                {
                    LogHelper.Info("初始化：保存现场，执行更新");
                    var url = appIsUpdateUrl;
                    //修改更新文件名称
                    var fileName = url.Substring(url.LastIndexOf("/") + 1);
                    var newFilename = System.Web.HttpUtility.UrlEncode(fileName);
                    url = url.Replace(fileName, newFilename);
                    LogHelper.Info("初始化：打开更新程序");
                    OpenUpadater(url);

                };
                // Only "0" makes the update optional; any other value, including an empty one,
                // forces it without asking.
                if (appIsForce == "0")
                {
                    LogHelper.Info("初始化：选择更新");
                    var messageBoxInfo = new MessageBoxInfo()
                    {
                        MessageType = MessageType.Confirm,
                        ShowText = "最新版客户端更新啦，是否更新？",
                        SubText = "教师需使用最新客户端进行授课",
                        OkText = "立即更新",
                        CancelText = "暂不更新",
                        Opcity = 0,
                        Width = 300,
                        Height = 200
                    };
                    var texInfo = new MessageViewModel(messageBoxInfo);
                    texInfo.OkEvent += () => action();
                    var view = new MessageView(texInfo);
                    view.ShowDialog();
                }
                else
                {
                    LogHelper.Info("初始化：强制更新");
                    action();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("更新流程失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Receives the download URL from CheckUpdate and passes "role[#]url" to updater.exe; the
        /// renderer, launcher and CaltaTo processes are killed only if the updater started.
        /// </summary>
        public void OpenUpadater(string updateVersion)
        {
            if ((ProcessManager.StartProcess("updater.exe", Const.Role + "[#]" + updateVersion, true, false)))
            {
                ProcessManager.KillAllProcess("智学网校渲染进程");
                ProcessManager.KillAllProcess("ZxLauncher");
                ProcessManager.KillAllProcess("CaltaTo");
            }
        }
  


        /// <summary>
        /// The handlers are attached before base.OnStartup raises the Startup event, so failures
        /// during startup handling are already caught.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += (s, args) =>
             {
                 LogHelper.Error(args.Exception.ToString());
                 // Marking the exception observed keeps an unobserved task fault from escalating
                 // further.
                 args.SetObserved();
             };
            base.OnStartup(e);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errMsg = e.Exception.Message + "\r\n" + e.Exception.StackTrace;
            // Setting Handled keeps the application running after any UI-thread exception; the
            // exception is only logged.
            e.Handled = true;
            // Matches by type name, then logs at the level carried by the CustomException.
            if (e.Exception.GetType().Name == "CustomException")
            {
                switch (((BLL.CustomException)e.Exception).Level)
                {
                    case BLL.ExceptionLevel.Error:
                        LogHelper.Error(errMsg);
                        break;
                    case BLL.ExceptionLevel.Warn:
                        LogHelper.Warn(errMsg);
                        break;
                    case BLL.ExceptionLevel.Information:
                        LogHelper.Info(errMsg);
                        break;

                }
            }
            else
            {
                LogHelper.Error(errMsg);
            }
        }


        /// <summary>
        /// Writes the crash text to the ini, logs it and sends it to Sentry; these exceptions can't
        /// be marked handled here.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            IniHelper.Ini_Write("CrashInfo", "Info", e.ExceptionObject.ToString());

            LogHelper.Error("无法处理异常：" + e.ExceptionObject.ToString());

            SentrySdk.CaptureException((Exception)e.ExceptionObject);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            LogHelper.Info("Application_Exit 发送离开IM");
            // Tells the room this user is leaving whenever the application exits.
            IMManager.SendingLeaveRoomMsg();
        }

        /// <summary>
        /// Settles production versus test from zbptAppId, or from the ini IsTest flag when it is
        /// absent, then loads the matching server address, action-log URL and sign key.
        /// </summary>
        public void InitConfig()
        {
            #region 参数兼容
            if (!((Dictionary<string, object>)Argument.Args).ContainsKey("zbptAppId"))
            {
                // Without a zbptAppId the matching id is added to the arguments, but RoomNo and
                // UserId are left unset on this path.
                if (IniHelper.Ini_Read("Configration", "IsTest") == "1")
                {
                    RoomInfo.IsProduction = false;
                    Argument.AddParam((Dictionary<string, object>)Argument.Args, "zbptAppId", "<test-zbpt-app-id>");
                }
                else
                {
                    RoomInfo.IsProduction = true;
                    Argument.AddParam((Dictionary<string, object>)Argument.Args, "zbptAppId", "<prod-zbpt-app-id>");
                }
            }
            else
            {
                RoomInfo.RoomNo = (string)((Dictionary<string, object>)Argument.Args)["roomId"];
                RoomInfo.UserId = (string)((Dictionary<string, object>)Argument.Args)["userId"];

                // An id matching neither known literal leaves IsProduction at its prior value.
                switch (((Dictionary<string, object>)Argument.Args)["zbptAppId"])
                {
                    case "<test-zbpt-app-id>":
                        RoomInfo.IsProduction = false;
                        break;
                    case "<prod-zbpt-app-id>":
                        RoomInfo.IsProduction = true;
                        break;
                }
            }
            #endregion

            if (RoomInfo.IsProduction)
            {
                LogHelper.Info("初始化：切换到正式环境配置");
                var adress = ConfigHelper.GetAppConfig("ServerAdress");
                RequestUrl.adress = adress;
                UserActionManager.posturl = ConfigHelper.GetAppConfig("UserActionLogUrl");
                MD5Encrypt.Key = ConfigHelper.GetAppConfig("SignKey");

            }
            else
            {
                LogHelper.Info("初始化：切换到测试环境配置");
                var adress = ConfigHelper.GetAppConfig("TestServerAdress");
                RequestUrl.adress = adress;
                UserActionManager.posturl = ConfigHelper.GetAppConfig("TestUserActionLogUrl");
                MD5Encrypt.Key = ConfigHelper.GetAppConfig("TestSignKey");
            }
            if (!((Dictionary<string, object>)Argument.Args).ContainsKey("t"))
            {
                // A missing "t" argument is filled with the current Unix time.
                Argument.AddParam((Dictionary<string, object>)Argument.Args, "t", TimeConversion.ToUnixDateTime(DateTime.Now));
            }
            // Registers the handler for expired authentication; it is posted to the UI thread and
            // its OK button kills all "CaltaTo" processes.
            LiveHttpRequestUtil.UpdateGlobalInfo(RoomInfo.Token, RoomInfo.RoomNo, RoomInfo.UserId,
                RequestUrl.adress, () => DispatcherManager.BeginInvoke(() =>
            {
                var messageBoxInfo = new MessageBoxInfo
                {
                    MessageType = MessageType.Alert,
                    ShowText = "当前客户端鉴权已过期，\n\r请重新进入教室",
                    OkText="立即重启",
                    Opcity = 0,
                    Width = 300,
                    Height = 200
                };
                var messView = new MessageViewModel(messageBoxInfo);
                var mView = new MessageView(messView);
                messView.OkEvent += () =>
                 {
                     ProcessManager.KillAllProcess("CaltaTo");
                 };
                mView.ShowDialog();
            }));
            LogHelper.Info("[I]初始化：程序配置完毕");
        }

        /// <summary>
        /// Processes pending dispatcher work on the current thread by pushing a nested frame that a
        /// Background-priority callback closes, so PushFrame returns once higher-priority queued
        /// work has run.
        /// </summary>
        public static void DoEvents()
        {
            // 创建一个DispatcherFrame的实例对象
            DispatcherFrame _frame = new DispatcherFrame();
            // 委托异步执行
            DispatcherOperation dispatcherOperation =
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                exitFrameCallback, _frame);
            Dispatcher.PushFrame(_frame);
            // If the frame ended before the exit callback ran, that queued callback is aborted so
            // it can't fire later.
            if (dispatcherOperation.Status != DispatcherOperationStatus.Completed)
            {
                dispatcherOperation.Abort();
            }
        }
        /// <summary>
        /// Cached as a static delegate so each DoEvents call doesn't allocate a new one.
        /// </summary>
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(
            ExitFrame);

        private static object ExitFrame(object state)
        {
            // 强制释放当前线程的DispatcherFrame控制，
            //这个函数会在_frame.Continue为false的时候执行
            (state as DispatcherFrame).Continue = false;
            return null;
        }

        /// <summary>
        /// 检测当前系统盘是否不足1GB，若不足则通知用户并强制使其退出
        /// </summary>
        private void CheckUsageOfSystemDisk()
        {
            // 取得当前系统根目录
            string sysDirPath = Environment.SystemDirectory;
            // Without a system directory the check is skipped.
            if (sysDirPath == null || sysDirPath.Length == 0)
                return;

            // 取得根目录“C: 或 D:”
            string sysDirRoot = sysDirPath.Substring(0, 3);

            // 根据目录取得剩余空间
            long freeSpace = 0;
            DriveInfo[] userDrives = System.IO.DriveInfo.GetDrives();
            if (userDrives == null || userDrives.Length == 0)
                return;
            foreach (DriveInfo curDrive in userDrives)
            {
                // 只需检测系统所在盘
                if (curDrive.Name == sysDirRoot)
                {
                    // If no drive matches the system root, freeSpace stays 0 and the check below
                    // treats the disk as full.
                    freeSpace = curDrive.TotalFreeSpace;
                    break;
                }
            }

            // 确定是否小于1GB
            long lOneGB = 1 * 1024 * 1024 * 1024;
            if (freeSpace >= lOneGB)
                return;

            // 提示用户不足1GB
            string sysDirLetter = sysDirRoot.Substring(0, 1);
            string oneLineText = sysDirLetter + "盘空间不足！";
            string msgBoxText = "您的电脑" + sysDirLetter + "盘空间已不足1GB，请清理后再上课";
            MessageBoxInfo messInfo = new MessageBoxInfo()
            {
                MessageType = MessageType.AlertWithSubText,
                ShowText = oneLineText,
                SubText = msgBoxText,
                Opcity = 0,
                Width = 382,
                Height = 170,
                OkText = "好的"
            };
            var mView = new MessageView(new MessageViewModel(messInfo));
            mView.ShowDialog();

            // A low system disk always ends the process after the notice is closed.
            Environment.Exit(0);
        }

        /// <summary>
        /// 连接到渲染进程
        /// </summary>
        private void InitRender()
        {
            // The render process is started with empty arguments only when it isn't already
            // running.
            if (!BrowserClientManager.IsBrowserStarted())
            {
                //启动渲染进程
                BrowserClientManager.StartBrowserProcess("");
            }
        }
    }
}
