/*
 * Runs the pre-class device check and exposes each result as a notifying property for the view.
 * WindowRenderd resets every status to checking, starts the SDK speed test and arms a fallback
 * that marks the network unqualified if OnSpeedTest has not set IsNetWork. On a worker task it
 * schedules disk, CPU and memory readings at delays 2, 4 and 6, each of which posts its result to
 * the dispatcher. Microphone status is copied from the *Update properties, and a connectivity
 * check opens a dialog with its message when it fails. One shared instance lives in _instance,
 * which every constructor overwrites.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using CaltaTo.Utils.Logger;
using CaltaTo.Utils.Network;
using System.Threading.Tasks;
using Stylet;

namespace CaltaTo.Pages
{
    public class SystemHardWareCheckViewModel : Screen
    {
        public IWindowManager windowManager;//定义windowManager

        /// <summary>
        /// Network level shown in the view: OnSpeedTest sets 0 to 5, a failed start and the
        /// fallback set 5, and initCheckStatus resets it to 6.
        /// </summary>
        private int _testNetworkQuality;//网速详情

        /// <summary>
        /// 网速详情
        /// </summary>
        public int TestNetworkQuality
        {
            get => _testNetworkQuality;
            set
            {
                if (_testNetworkQuality == value) return;
                _testNetworkQuality = value;
                this.OnPropertyChanged("TestNetworkQuality");
            }
        }

        /// <summary>
        ///网速是否合格
        /// </summary>
        private DeviceQualifiedType _isNetworkQualified;
        /// <summary>
        /// Each Is*Qualified property holds a DeviceQualifiedType: checking after initCheckStatus,
        /// then qualified or unqualified once its measurement arrives.
        /// </summary>
        public DeviceQualifiedType IsNetworkQualified
        {
            get => _isNetworkQualified;
            set
            {
                if (_isNetworkQualified == value) return;
                _isNetworkQualified = value;
                this.OnPropertyChanged("IsNetworkQualified");
            }
        }

        /// <summary>
        /// 磁盘空间是否合格
        /// </summary>
        private DeviceQualifiedType _isSpaceQualified;
        public DeviceQualifiedType IsSpaceQualified
        {
            get => _isSpaceQualified;
            set
            {
                if (_isSpaceQualified == value) return;
                _isSpaceQualified = value;
                this.OnPropertyChanged("IsSpaceQualified");
            }
        }

        /// <summary>
        /// 磁盘剩余空间
        /// </summary>
        private double _spaceRemain;
        /// <summary>
        /// Holds GetHardSpace's result; WindowRenderd treats 1024 or more as qualified.
        /// </summary>
        public double SpaceRemain
        {
            get => _spaceRemain;
            set
            {
                if (_spaceRemain == value) return;
                _spaceRemain = value;
                this.OnPropertyChanged("SpaceRemain");
            }
        }

        /// <summary>
        /// CPU使用率是否合格
        /// </summary>
        private DeviceQualifiedType _isCpuQualified;
        public DeviceQualifiedType IsCpuQualified
        {
            get => _isCpuQualified;
            set
            {
                if (_isCpuQualified == value) return;
                _isCpuQualified = value;
                this.OnPropertyChanged("IsCpuQualified");
            }
        }

        /// <summary>
        /// CPU已使用率
        /// </summary>
        private double _cpuUsagePercent;
        /// <summary>
        /// Whole-number percentage from GetCPURate; 50 or below counts as qualified.
        /// </summary>
        public double CpuUsagePercent
        {
            get => _cpuUsagePercent;
            set
            {
                if (_cpuUsagePercent == value) return;
                _cpuUsagePercent = value;
                this.OnPropertyChanged("CpuUsagePercent");
            }
        }

        /// <summary>
        /// 内存使用情况是否合格
        /// </summary>
        private DeviceQualifiedType _isMemqyQualified;
        public DeviceQualifiedType IsMemoryQualified
        {
            get => _isMemqyQualified;
            set
            {
                if (_isMemqyQualified == value) return;
                _isMemqyQualified = value;
                this.OnPropertyChanged("IsMemoryQualified");
            }
        }

        /// <summary>
        /// 内存剩余可用
        /// </summary>
        private double _memoryRemain;
        /// <summary>
        /// Remaining memory from GetLastMemory, rounded to two decimals; 1 or more counts as
        /// qualified.
        /// </summary>
        public double MemoryRemain
        {
            get => _memoryRemain;
            set
            {
                if (_memoryRemain == value) return;
                _memoryRemain = value;
                this.OnPropertyChanged("MemoryRemain");
            }
        }

        /// <summary>
        /// 音频是否合格
        /// </summary>
        private DeviceQualifiedType _isMicQualified;
        public DeviceQualifiedType IsMicQualified
        {
            get => _isMicQualified;
            set
            {
                if (_isMicQualified == value) return;
                _isMicQualified = value;
                this.OnPropertyChanged("IsMicQualified");
            }
        }

        /// <summary>
        /// 使用的音频设备
        /// </summary>
        private string _micName;
        public string MicName
        {
            get => _micName;
            set
            {
                if (string.Equals(_micName, value, StringComparison.Ordinal)) return;
                _micName = value;
                this.OnPropertyChanged("MicName");
            }
        }

        private static SystemHardWareCheckViewModel _instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// Last device returned by SdkManager.GetCurrentMicDevice, stored here by GetCurrentDevice.
        /// </summary>
        private static KeyValue _micDevice = null;

        /// <summary>
        /// 检查结果是否需要强制重新检查
        /// </summary>
        private bool isNetWork = false;
        /// <summary>
        /// Set true by OnSpeedTest and reset to false by WindowRenderd, so it tells whether a speed
        /// result has arrived since the last render; the network fallback timer reads it.
        /// </summary>
        public bool IsNetWork
        {
            get
            {
                return isNetWork;

            }
            set
            {
                if (isNetWork==value) return;
                isNetWork = value;
                this.OnPropertyChanged("IsNetWork");
            }
        }

        /// <summary>
        /// A call with no arguments binds to this overload rather than the optional-parameter one,
        /// so it creates the instance without a window manager.
        /// </summary>
        public static SystemHardWareCheckViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new SystemHardWareCheckViewModel();
                }
            }
            return _instance;
        }
        // 获取唯一实例
        public static SystemHardWareCheckViewModel GetInstance(IWindowManager windowManager = null)
        {
            // The windowManager argument is used only when no instance exists yet; once one
            // exists, it is ignored.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new SystemHardWareCheckViewModel(windowManager);
                }
            }
            return _instance;
        }

        public SystemHardWareCheckViewModel()
        {
            // Both constructors overwrite _instance, so the view model built most recently becomes
            // the one GetInstance returns.
            _instance = this;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemHardWareCheckViewModel(IWindowManager windowManager)
        {
            _instance = this;
            this.windowManager = windowManager;
        }

        /// <summary>
        /// 是否检查通过
        /// </summary>
        private DeviceQualifiedType _isMicQualifiedUpdate;
        /// <summary>
        /// IsMicQualifiedUpdate and MicNameUpdate are not assigned anywhere in this class;
        /// WindowRenderd copies whatever they hold into IsMicQualified and MicName.
        /// </summary>
        public DeviceQualifiedType IsMicQualifiedUpdate
        {
            get => _isMicQualifiedUpdate;
            set
            {
                if (_isMicQualifiedUpdate == value) return;
                _isMicQualifiedUpdate = value;
                this.OnPropertyChanged("IsMicQualifiedUpdate");
            }
        }

        /// <summary>
        /// 麦克风的名称
        /// </summary>
        private string _micNameUpdate;
        public string MicNameUpdate
        {
            get => _micNameUpdate;
            set
            {
                if (string.Equals(_micNameUpdate, value, StringComparison.Ordinal)) return;
                _micNameUpdate = value;
                this.OnPropertyChanged("MicNameUpdate");
            }
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        public void initCheckStatus()
        {
            // Resets every status to checking and all readings to zero. TestNetworkQuality goes to
            // 6, which lies outside the 0 to 5 range that OnSpeedTest assigns.
            IsNetworkQualified = DeviceQualifiedType.checking;   //初始为正在检查
            IsSpaceQualified = DeviceQualifiedType.checking;
            IsCpuQualified = DeviceQualifiedType.checking;
            IsMemoryQualified = DeviceQualifiedType.checking;
            IsMicQualified = DeviceQualifiedType.checking;
            CpuUsagePercent = MemoryRemain = SpaceRemain = 0;
            TestNetworkQuality = 6;
            MicName = "";
        }

        /// <summary>
        /// 窗口页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void WindowRenderd(object sender, RoutedEventArgs e)
        {
            initCheckStatus();
            
            IsNetWork = false;
            // StartSpeedTest may mark the network unqualified at once if no signature can be
            // obtained; otherwise the result arrives later through OnSpeedTest.
            StartSpeedTest();

            // Fallback for when no speed result has arrived by the time this timer fires.
            // IsNetWork is cleared on each render before the speed test starts and set in
            // OnSpeedTest, so the fallback applies whenever this render gets no result in time.
            TimerHelper.SetTimeOut(10, (() =>
            {
                // If the speed test failed to start, this sets the same unqualified values again,
                // which raises no change.
                if (!IsNetWork)
                {
                    IsNetworkQualified = DeviceQualifiedType.unqualified;
                    TestNetworkQuality = 5;
                }
            }));
            // The work below runs on a thread pool task, and each measurement's result is posted
            // back through DispatcherManager so the properties change on the dispatcher.
            Task.Run(() =>
            {
                TimerHelper.SetTimeOut(2, (() =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        // Space is read when the 2 timer fires, CPU at 4 and memory at 6, so the
                        // view fills in one result after another. For space, 1023 fails and 1024
                        // passes.
                        SpaceRemain = GetHardSpace();
                        if (SpaceRemain >= 1024)
                        {
                            IsSpaceQualified = DeviceQualifiedType.qualified;
                        }
                        else
                        {
                            IsSpaceQualified = DeviceQualifiedType.unqualified;
                        }
                    });
                }));
                TimerHelper.SetTimeOut(4, (() =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        // GetCPURate rounds to a whole number first, so 50.4 becomes 50 and passes
                        // while 50.6 becomes 51 and fails. Math.Round's default rounding to even
                        // turns 50.5 into 50, so it passes.
                        CpuUsagePercent = GetCPURate();
                        if (CpuUsagePercent <= 50)
                        {
                            IsCpuQualified = DeviceQualifiedType.qualified;
                        }
                        else
                        {
                            IsCpuQualified = DeviceQualifiedType.unqualified;
                        }
                    });
                }));
                TimerHelper.SetTimeOut(6, (() =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        // A remaining value of 1.25 passes and 0.5 fails.
                        MemoryRemain = GetLastMemory();
                        if (MemoryRemain >= 1)
                        {
                            IsMemoryQualified = DeviceQualifiedType.qualified;
                        }
                        else
                        {
                            IsMemoryQualified = DeviceQualifiedType.unqualified;
                        }
                    });
                }));
                //SDK赋值有延时,TimerHelper时间长短不确定
                IsMicQualified = IsMicQualifiedUpdate;
                // Copied on the worker task from the *Update properties, so the displayed values
                // are whatever those held when this line ran.
                MicName = MicNameUpdate;

                // The connectivity check runs independently of the speed test. Only a failed
                // result opens a dialog, on the dispatcher, and an exception from the check is
                // logged instead.
                NetworkQualityHelper.CheckQuality().ContinueWith((result) =>
                {
                    if (!result.Result.IsSucc)
                    {
                        DispatcherManager.BeginInvoke(() =>
                        {
                            // The check's message is appended so the user can copy it; the OK
                            // button, labelled for copying, puts the full text on the clipboard.
                            string messageText = $"以下网址无法访问，将影响上课，请点击复制然后发送给技术支持\n\r{result.Result.Msg}";
                            MessageViewModel messageViewModel = new MessageViewModel(new MessageBoxInfo
                            {
                                MessageType = MessageType.Alert,
                                ShowText = messageText,
                                Opcity = 0,
                                Width = 402,
                                Height = 370,
                                OkText = "复制"
                            });
                            messageViewModel.OkEvent += () => { Clipboard.SetDataObject(messageText); };
                            MessageView messageView = new MessageView(messageViewModel);
                            messageView.ShowDialog();
                        });
                    }
                }).Catch(exception =>
                {
                    LogHelper.Error("检查网络通畅发生异常："+ exception);
                });
            });
        }

        /// <summary>
        /// 开始测速
        /// </summary>
        public void StartSpeedTest()
        {

            // A speed test needs an app id, a user id and a user signature. When any is missing,
            // GetCheckDeviceTempSign is tried; if it returns false, the network is marked
            // unqualified with level 5 and no test starts.
            if (RoomInfo.SdkAppId.Equals(0) || string.IsNullOrEmpty(RoomInfo.UserId) || string.IsNullOrEmpty(RoomInfo.UserSig))
            {
                if (!HttpRequest.GetCheckDeviceTempSign())
                {
                    IsNetworkQualified = DeviceQualifiedType.unqualified;
                    TestNetworkQuality = 5;
                    return;
                }
            }
            // RoomInfo is read again here, after the temp-sign request, and the result comes back
            // through OnSpeedTest.
            SdkManager.startSpeedTest(RoomInfo.SdkAppId, RoomInfo.UserId, RoomInfo.UserSig);
        }

        /// <summary>
        /// 获取硬盘剩余空间
        /// </summary>
        /// <returns></returns>
        public long GetHardSpace()
        {
            // Divides the helper's value by 1024 twice using integer division, so any remainder is
            // dropped: 5368709120 becomes 5120.
            return DeviceInfoHelper.GetHardDiskSpace() / 1024 / 1024;
        }

        /// <summary>
        /// 获取系统盘符
        /// </summary>
        /// <returns></returns>
        public string GetSystemPath()
        {
            string sysPath = Environment.SystemDirectory;
            // Returns the first character of the system directory, e.g. "C" for a path starting
            // "C:\", or a fixed label when the path is empty.
            return string.IsNullOrEmpty(sysPath) ? "系统盘" : sysPath.Substring(0, 3).Substring(0, 1);
        }

        /// <summary>
        /// 获取当前cpu使用率
        /// </summary>
        /// <returns></returns>
        public double GetCPURate()
        {
            // Rounds to zero decimals; the CPU threshold in WindowRenderd compares against this
            // whole number.
            return Math.Round(DeviceInfoHelper.GetSystemCpuRate(), 0);
        }

        /// <summary>
        /// 获取当前使用内存
        /// </summary>
        /// <returns></returns>
        public double GetUsedMemory()
        {
            long usedMemory = DeviceInfoHelper.GetMemoryUsed();
            // The value is turned into a float through its string form, divided by 1024 three
            // times and rounded to two decimals: 8589934592 gives 8.
            return Math.Round((float.Parse(usedMemory.ToString()) / 1024 / 1024 / 1024), 2);
        }


        /// <summary>
        /// 获取当前剩余内存
        /// </summary>
        ///
        /// <returns></returns>
        public double GetLastMemory()
        {
            long usedMemory = DeviceInfoHelper.GetMemoryUsed();
            // Remaining memory is PhysicalMemory minus the current usage, scaled the same way as
            // in GetUsedMemory: a difference of 3221225472 gives 3.
            return Math.Round((float.Parse((DeviceInfoHelper.PhysicalMemory-usedMemory).ToString()) / 1024 / 1024/ 1024 ), 2);
            
        }

        /// <summary>
        /// 获取当前使用的音频设备
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDevice()
        {
            // The fetched device is kept in the static _micDevice and its Value is returned as
            // text.
            _micDevice = SdkManager.GetCurrentMicDevice();
            return _micDevice.Value.ToString();
        }

        /// <summary>
        /// 网速测试回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnSpeedTest(List<KeyValue> retList)
        {
            // 没有网或者延时太大
            string netLevelQuality = TypeExtension.FindValue(retList, "rtt"); ;
            // CalTestNetWorkNum turns the "rtt" entry of the SDK result into a level. IsNetWork is
            // set before the switch, so the fallback timer in WindowRenderd no longer overrides
            // this result.
            int netLevel = CommonBLL.GetInstance().CalTestNetWorkNum(netLevelQuality);
            IsNetWork = true;
            // Levels 0 to 3 pass and levels 4 and 5 fail, with TestNetworkQuality set to the
            // level; any other level matches no case and leaves both properties unchanged.
            switch (netLevel)
            {
                case 0:
                    TestNetworkQuality = 0;
                    IsNetworkQualified = DeviceQualifiedType.qualified;
                    break;
                case 1:
                    TestNetworkQuality = 1;
                    IsNetworkQualified = DeviceQualifiedType.qualified;
                    break;
                case 2:
                    TestNetworkQuality = 2;
                    IsNetworkQualified = DeviceQualifiedType.qualified;
                    break;
                case 3:
                    TestNetworkQuality = 3;
                    IsNetworkQualified = DeviceQualifiedType.qualified;
                    break;
                case 4:
                    TestNetworkQuality = 4;
                    IsNetworkQualified = DeviceQualifiedType.unqualified;
                    break;
                case 5:
                    TestNetworkQuality = 5;
                    IsNetworkQualified = DeviceQualifiedType.unqualified;
                    break;
            }
        }
    }
}
