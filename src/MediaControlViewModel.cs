/*
 * Backs the camera and microphone controls of a room screen with bindable flags and device
 * actions. The open states for the mic and camera live in the shared Model.RoomInfo, and each
 * setter also sets its opposite flag, IsMute or IsCloseCamera. OpenCamera either turns the camera
 * off, opens the only camera, or fills DeviceList so the user can choose one. SwitchDevice then
 * opens the chosen entry. Device work goes through SdkManager, and the video panel, custom capture
 * and alerts go through the MainViewModel singleton. Most setters return early when the value is
 * unchanged, so no change notification is raised for repeated writes.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;
using Stylet.Xaml;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Web;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    public class MediaControlViewModel : Stylet.Screen
    {
        private int _NetworkQuality;
        public int NetworkQuality
        {
            get
            {
                return _NetworkQuality;
            }
            set
            {
                if (_NetworkQuality == value)
                {
                    return;
                }
                _NetworkQuality = value;
                OnPropertyChanged(nameof(NetworkQuality));

            }
        }
        private int _VoiceQuality;
        public int VoiceQuality
        {
            get
            {
                return _VoiceQuality;
            }
            set
            {
                if (_VoiceQuality == value)
                {
                    return;
                }
                _VoiceQuality = value;
                OnPropertyChanged(nameof(VoiceQuality));

            }
        }
        public BitmapImage _NetQualitySource;
        public BitmapImage NetQualitySource
        {
            get
            {
                return _NetQualitySource;
            }
            set
            {
                if (object.Equals(_NetQualitySource, value))
                {
                    return;
                }
                _NetQualitySource = value;
                OnPropertyChanged("NetQualitySource");
                this.NotifyOfPropertyChange(() => this.NetQualitySource);

            }
        }
        private bool _IsOver;
        public bool IsOver
        {
            get
            {
                return _IsOver;
            }
            set
            {
                if (_IsOver == value)
                {
                    return;
                }
                _IsOver = value;
                OnPropertyChanged(nameof(IsOver));

            }
        }
        /// <summary>
        /// Has no backing field and reads and writes Model.RoomInfo.IsOpenMic directly, so the
        /// value is shared with other users of that room state. Setting it also sets IsMute to the
        /// opposite: true gives IsMute false.
        /// </summary>
        public bool IsOpenMic
        {
            get
            {
                return Model.RoomInfo.IsOpenMic;
            }
            set
            {
                if (IsOpenMic == value)
                {
                    return;
                }
                Model.RoomInfo.IsOpenMic = value;
                IsMute = !Model.RoomInfo.IsOpenMic;
                this.NotifyOfPropertyChange(() => this.IsOpenMic);
                this.NotifyOfPropertyChange(() => this.IsMute);
                OnPropertyChanged(nameof(IsOpenMic));
            }
        }
        /// <summary>
        /// Works like IsOpenMic but for the camera. It stores its value in
        /// Model.RoomInfo.IsOpenCamera and keeps IsCloseCamera as its opposite.
        /// </summary>
        public bool IsOpenCamera
        {
            get
            {
                return Model.RoomInfo.IsOpenCamera;
            }
            set
            {
                if (IsOpenCamera == value)
                {
                    return;
                }
                Model.RoomInfo.IsOpenCamera = value;
                IsCloseCamera = !Model.RoomInfo.IsOpenCamera;
                this.NotifyOfPropertyChange(() => this.IsOpenCamera);
                this.NotifyOfPropertyChange(() => this.IsCloseCamera);
                OnPropertyChanged(nameof(IsOpenCamera));
            }
        }
        private bool _IsCloseCamera;
        public bool IsCloseCamera
        {
            get
            {
                return _IsCloseCamera;
            }
            set
            {
                if (_IsCloseCamera == value)
                {
                    return;
                }
                _IsCloseCamera = value;
                OnPropertyChanged(nameof(IsCloseCamera));

            }
        }

        private bool _IsMute;
        public bool IsMute
        {
            get
            {
                return _IsMute;
            }
            set
            {
                if (_IsMute == value)
                {
                    return;
                }
                _IsMute = value;
                OnPropertyChanged(nameof(IsMute));

            }
        }
        /// <summary>
        /// Holds the devices the user can pick from. Each entry has the device name in Key and its
        /// kind, "Camera" or "Mic", in Data.
        /// </summary>
        private ObservableCollection<KeyValue> _DeviceList = new ObservableCollection<KeyValue>();
        public ObservableCollection<KeyValue> DeviceList
        { 
            get
            { 
                return _DeviceList;
            } 
            set
            {
                if (object.Equals(DeviceList, value))
                {
                    return ;
                }
                _DeviceList = value;
                OnPropertyChanged(nameof(DeviceList));
            } 
        }

        private bool _CanSwitch;
        /// <summary>
        /// The getter ignores _CanSwitch and gives its answer from the BanMembers permission in
        /// Const.PermissionList. The setter only stores the value and raises change notifications,
        /// which make bindings read the permission again.
        /// </summary>
        public bool CanSwitch
        {
            get
            {
                if (PermissionExtend.HasPermission(Const.PermissionList, PermissionType.BanMembers))
                    return true;
                else
                    return false;
            }
            set
            {
                if (_CanSwitch == value)
                {
                    return;
                }
                _CanSwitch = value;
                OnPropertyChanged("CanSwitch");
                this.NotifyOfPropertyChange(() => this.CanSwitch);

            }
        }
        private static MediaControlViewModel _instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// Creates an instance only when none is stored. The constructor also stores itself in
        /// _instance, so any instance built elsewhere becomes the one this method returns.
        /// </summary>
        public static MediaControlViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MediaControlViewModel();
                }
            }
            return _instance;
        }
        /// <summary>
        /// For the TEACHER role, the camera-closed and muted flags start out set. The open flags in
        /// RoomInfo are left as they are.
        /// </summary>
        public MediaControlViewModel()
        {
            if (Model.Const.Role == "TEACHER")
            {
                IsCloseCamera = true;
                IsMute = true;
            }
            _instance = this;
        }

        /// <summary>
        /// 打开摄像头
        /// </summary>
        public void OpenCamera()
        {
            // Exceptions from the SDK or the UI calls are logged here and not rethrown, so callers
            // of OpenCamera never see them.
            try
            {
                // Clears the earlier picks so the list shows only what this call finds.
                DeviceList.Clear();
                var cameraList = SdkManager.UpdateCameraList();
                // When the camera is already open, this call turns it off. It hides the video
                // panel, closes the SDK camera and turns custom video capture back on.
                if (IsOpenCamera)
                {
                    IsOpenCamera = false;
                    MainViewModel.GetInstance().vedioPanelVisible = false;
                    SdkManager.OpenCamera(false);
                    MainViewModel.GetInstance().EnableCustomVideoCapture(true);
                }
                else if (cameraList.Count == 1)
                {
                    // Custom capture is turned off before the real camera opens, and it is turned
                    // back on below if the camera cannot be opened.
                    MainViewModel.GetInstance().EnableCustomVideoCapture(false);

                    Utils.Logger.LogHelper.Info("打开摄像头");
                    // 当组只有一个摄像头时，直接打开
                    SdkManager.SwitchCamera(cameraList[0]);
                    if (!SdkManager.OpenCamera(true))
                    {
                        MainViewModel.GetInstance().ShowAlert("无法打开摄像头设备\n请检查是否插入摄像头，或摄像头是否被其他软件占用", null);
                        MainViewModel.GetInstance().EnableCustomVideoCapture(true);
                        return;
                    }
                }
                else if (cameraList.Count > 0)
                {
                    // With several cameras, none is opened. Each camera is listed with Data
                    // "Camera", and the user's pick is handled by SwitchDevice.
                    cameraList.ForEach(item => DeviceList.Add(new KeyValue() { Key = item, Data = "Camera" }));
                }
                else
                {
                    // Reached when no camera is found.
                    MainViewModel.GetInstance().ShowAlert("无法打开摄像头设备\n请检查是否插入摄像头，或摄像头是否被其他软件占用", null);
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.LogHelper.Error(string.Format("媒体操作：打开摄像头失败OpenCamera->Exception:{0} ", ex.ToString()));
            }
        }

        /// <summary>
        /// Opens the device picked from DeviceList. Data "Camera" or "Mic" chooses the path; any
        /// other value opens nothing, so phoneCmrActived stays false and the alert is shown.
        /// </summary>
        public void SwitchDevice(KeyValue keyValue)
        {
            bool phoneCmrActived = false;
            MainViewModel.GetInstance().EnableCustomVideoCapture(false);
            if (keyValue.Data == "Camera")
            {
                // The flag is set before the SDK call. If the camera fails to open, the flag is
                // set back and custom capture is turned back on.
                IsOpenCamera = true;
                SdkManager.SwitchCamera(keyValue.Key);
                phoneCmrActived = SdkManager.OpenCamera(true);
                if (!phoneCmrActived)
                {
                    IsOpenCamera = false;
                    MainViewModel.GetInstance().EnableCustomVideoCapture(true);
                }
                Utils.Logger.LogHelper.Info("打开摄像头");
                MainViewModel.GetInstance().vedioPanelVisible = true;
            }
            else if (keyValue.Data == "Mic")
            {
                IsOpenMic = true;
                SdkManager.SwitchMic(keyValue.Key);
                phoneCmrActived = SdkManager.OpenMic(true);
            }
            // On success, an empty collection replaces DeviceList, which clears the picker. On
            // failure the list is kept, and the alert names a camera when Data is "Camera" and a
            // microphone otherwise.
            if (phoneCmrActived)
            {
                DeviceList = new ObservableCollection<KeyValue>();
            }
            else
                MainViewModel.GetInstance().ShowAlert($"无法打开{(keyValue.Data == "Camera" ? "摄像头" : "麦克")}设备\n请检查是否插入{(keyValue.Data == "Camera" ? "摄像头" : "麦克")}，或{(keyValue.Data == "Camera" ? "摄像头" : "麦克")}是否被其他软件占用", null);

        }
        /// <summary>
        /// 打开麦克
        /// </summary>
        public void OpenMic()
        {
            // Flips the mic state, which also flips IsMute, and then passes the new state to the
            // SDK. The result of SdkManager.OpenMic is not checked here.
            IsOpenMic = !IsOpenMic;
            Utils.Logger.LogHelper.Info("打开麦克");
            SdkManager.OpenMic(IsOpenMic);
        }

        public void MediaAreaOver()
        {

        }

        public void MediaAreaLeave()
        {

        }
        public void OpenBeautyWindow()
        {
            BeautyWindow.GetInstance().Show();
        }
    }
}
