/*
 * Microphone test window: it lists the capture devices, starts a volume test and shows the live
 * level as a wave image, then records whether the user judged the mic good. On load with the
 * "detectDevice" operation argument, it first initializes the SDK with two callbacks. The first
 * parses JSON events and routes them: volume events go to the wave image and speed-test events go
 * to the hardware-check view model. The second fills the device list. Otherwise it fills the list
 * at once. Exit, refresh and result buttons each stop the running test, and the result path writes
 * its verdict into SystemHardWareCheckViewModel.
 */
#pragma warning disable CS0067,CS0108,CS1591,CS8123

namespace CaltaTo.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using CaltaTo.BLL;
    using CaltaTo.Utils;
    using CaltaTo.Utils.Logger;
    using CaltaTo.Model;
    using Stylet;

    /// <summary>
    /// MicDetectiveView
    /// </summary>
    public partial class MicDetectiveView
    {
        // SDK app id at the service; set before use
        private const int TicSdkAppId = 0;

        /// <summary>
        /// The constructor also writes this field, so whichever window was built last is the one
        /// GetInstance returns.
        /// </summary>
        private static MicDetectiveView instance = null;
        private static readonly object Lock = new object();
        public static MicDetectiveView GetInstance()
        {
            if (instance == null)
            {
                lock (Lock)
                {
                    instance = new MicDetectiveView();
                }
            }
            return instance;
        }

        public MicDetectiveView()
        {
            instance = this;
            this.InitializeComponent();
        }
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Argument.Args["Operation"] == "detectDevice")
            {
                // The device list is filled from the second callback, whatever ticModule or
                // errCode it receives.
                SdkManager.InitTicSdk(TicSdkAppId, (ret) =>
                {
                    Dictionary<string, string> dict = JsonConverter.Deserialize<Dictionary<string, string>>(ret);
                    // Text that does not parse as a string dictionary is logged raw and dropped.
                    if (dict == null)
                    {
                        LogHelper.Info("监听回调 信息：" + ret);
                        return;
                    }

                    List<KeyValue> content = dict.ToKeyValueList();

                    switch (content.FindValue("Action"))
                    {
                        case "OnTestMicVolume":
                            string volume = content.FindValue("volume");
                            // CalVoliceVolume turns the SDK's volume string into a level that
                            // PlayVolumeWave then clamps to 0–5.
                            int showVolume = CommonBLL.GetInstance().CalVoliceVolume(volume);
                            // Goes through GetInstance() rather than this, so volume events reach
                            // whichever window is current; on the UI thread, as the SDK calls
                            // from its own.
                            DispatcherManager.BeginInvoke(() => GetInstance().PlayVolumeWave(showVolume));
                            break;
                        case "onSpeedTest":
                            // The whole key/value list is passed on, not just the action.
                            SystemHardWareCheckViewModel.GetInstance().OnSpeedTest(content);
                            break;
                        default:
                            LogHelper.Info("未进入直播间的设备检测回调：" + content.FindValue("Action"));
                            break;
                    }
                }, (int ticModule, int errCode, string errMsg) =>
                {
                    InitMicDevice();
                });

                return;
            }

            // SetMicResult uses this window manager to reopen the hardware-check dialog.
            MicDetectiveViewModel.WindowManager = MainViewModel.GetInstance().windowManager;

            InitMicDevice();
        }

        /// <summary>
        /// This fills the device combobox from the view model and starts the volume test on both
        /// branches.
        /// </summary>
        private void InitMicDevice()
        {
            List<string> devNameList = MicDetectiveViewModel.GetInstance().GetMicDeviceNameList();
            if (devNameList == null || devNameList.Count == 0)
            {
                // With no devices, a single placeholder entry is shown and selected. Setting
                // SelectedIndex raises SelectionChanged, which passes 0 to SetCurrentMicDevice.
                devNameList = new List<string> { "无" };
                ComboboxDevice.ItemsSource = devNameList;

                ChangeDeviceTip.Visibility = System.Windows.Visibility.Collapsed;           //更改设备提示
                DisableDeviceTip.Visibility = System.Windows.Visibility.Visible;           //无效设备提示

                ComboboxDevice.SelectedIndex = 0;
            }
            else
            {
                ComboboxDevice.ItemsSource = devNameList;

                ChangeDeviceTip.Visibility = System.Windows.Visibility.Visible;           //更改设备提示
                DisableDeviceTip.Visibility = System.Windows.Visibility.Collapsed;           //无效设备提示

                // A negative index leaves the combobox with no forced selection.
                int currentIndex = MicDetectiveViewModel.GetInstance().GetCurrentMicIndex();
                if (currentIndex >= 0)
                {
                    ComboboxDevice.SelectedIndex = currentIndex;
                }
            }

            MicDetectiveViewModel.GetInstance().startMicVolumeTest();
        }

        private void BtnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MicDetectiveViewModel.GetInstance().stopMicVolumeTest();
            this.Close();
        }

        private void BtnRefreshMic_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The running test is stopped before InitMicDevice rebuilds the list and starts it
            // again.
            MicDetectiveViewModel.GetInstance().stopMicVolumeTest();
            InitMicDevice();
        }

        private void BtnMicOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetMicResult(true);
        }

        private void BtnMicFail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetMicResult(false);
        }

        private void SetMicResult(bool ret)
        {
            int currentIndex = ComboboxDevice.SelectedIndex;
            string devName = null;
            List<string> devNameList = MicDetectiveViewModel.GetInstance().GetMicDeviceNameList();
            // When only the placeholder is listed, the device list is empty, so devName stays null
            // even though index 0 is selected.
            if (currentIndex >= 0 && devNameList != null && devNameList.Count > 0)
            {
                devName = MicDetectiveViewModel.GetInstance().GetMicDeviceByIndex(currentIndex)?.Value;
            }

            // Both the ...Update properties and the plain ones receive the same verdict and device
            // name.
            SystemHardWareCheckViewModel.GetInstance().IsMicQualifiedUpdate = ret ? DeviceQualifiedType.qualified : DeviceQualifiedType.unqualified;
            SystemHardWareCheckViewModel.GetInstance().MicNameUpdate = devName;

            SystemHardWareCheckViewModel.GetInstance().IsMicQualified = ret ? DeviceQualifiedType.qualified : DeviceQualifiedType.unqualified;
            SystemHardWareCheckViewModel.GetInstance().MicName = devName;
            MicDetectiveViewModel.GetInstance().stopMicVolumeTest();
            // This window closes first. The hardware-check dialog is shown modally only if it is
            // not already visible.
            this.Close();

            //仅在麦克风检测操作完成后再打开硬件检测窗口
            if (!SystemHardWareCheckView.GetInstance().IsVisible)
            {
                MicDetectiveViewModel.WindowManager.ShowDialog(SystemHardWareCheckViewModel.GetInstance());
            }

        }

        public void PlayVolumeWave(int volume)
        {
            // Example: 7 becomes 5 and -2 becomes 0, which selects DetectMicWave5.png or
            // DetectMicWave0.png. Six images, 0 to 5, cover the range.
            volume = volume < 0 ? 0 : (volume > 5 ? 5 : volume);
            ImageMicWave.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/CaltaTo;component/Styles/Images/DetectMicWave" + volume.ToString() + ".png"));
        }

        private void ComboboxDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int currentIndex = ComboboxDevice.SelectedIndex;
            // The index is passed as it stands, including -1 when nothing is selected.
            MicDetectiveViewModel.GetInstance().SetCurrentMicDevice(currentIndex);
        }
    }
}
