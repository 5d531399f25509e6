/*
 * Handles microphone selection and level testing. It caches the device list from SdkManager, maps
 * the SDK's current microphone to an index in that list, and switches or tests devices through
 * TICWrapper. Only SetMicDeviceList and the two list getters refresh the cache, so index lookups
 * and SetCurrentMicDevice use whatever list was fetched last. startMicVolumeTest records whether
 * MediaControlViewModel had the microphone open, and stopMicVolumeTest reads that flag, so start
 * has to run before stop.
 */
using System.Collections.Generic;

using CaltaTo.Utils.Logger;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 麦克风检测
    /// </summary>
    public class MicDetectiveViewModel : Screen
    {
        /// <summary>
        /// The constructor also writes _instance, so GetInstance returns the most recently
        /// constructed object, not necessarily the first.
        /// </summary>
        private static MicDetectiveViewModel _instance = null;
        private static object _Lock = new object();

        private List<KeyValue> _micDeviceList;
        private KeyValue _currentMicDevice;

        private readonly int _micTestInterval = 200;

        private bool _IsVoiceMicOpenOrigin;

        public bool IsVoiceMicOpenOrigin
        {
            get
            {
                return _IsVoiceMicOpenOrigin;
            }

            set
            {
                if (_IsVoiceMicOpenOrigin == value)
                {
                    return;
                }
                _IsVoiceMicOpenOrigin = value;
                this.OnPropertyChanged("IsVoiceMicOpenOrigin");
            }
        }

        public static IWindowManager WindowManager { get; set; }

        /// <summary>
        /// Stores a non-null window manager in the static property on every call, then creates the
        /// instance only if none exists yet.
        /// </summary>
        public static MicDetectiveViewModel GetInstance(IWindowManager windowManager = null)
        {
            if (windowManager != null)
            {
                WindowManager = windowManager;
            }
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MicDetectiveViewModel();
                }
            }
            return _instance;
        }

        public MicDetectiveViewModel()
        {
            _instance = this;
        }

        /// <summary>
        /// 获取所有麦克风设备
        /// </summary>
        public void SetMicDeviceList()
        {
            _micDeviceList = SdkManager.GetMicDeviceList();
        }

        /// <summary>
        /// 获取当前麦克风设备的索引
        /// </summary>
        /// <returns></returns>
        public int GetCurrentMicIndex()
        {
            // Returns -1 when the list was never loaded, the current device could not be read, or
            // no Key matches. The loop does not stop at a match, so with duplicate keys the last
            // one wins. Example: keys A, B, C with current B gives 1.
            int currentMicIndex = -1;
            _currentMicDevice =  TICWrapper.GetCurrentMic().ToContentString().Deserialize<KeyValue>();
            if (_micDeviceList != null && _currentMicDevice != null)
            {
                for (int i = 0; i < _micDeviceList.Count; i++)
                {
                    if (_micDeviceList[i].Key == _currentMicDevice.Key)
                    {
                        currentMicIndex = i;
                    }
                }
            }
            return currentMicIndex;
        }

        public List<KeyValue> GetMicDeviceList()
        {
            SetMicDeviceList();
            return _micDeviceList;
        }

        /// <summary>
        /// Returns null instead of throwing for a negative or too-large index, or when the list is
        /// not loaded.
        /// </summary>
        public KeyValue GetMicDeviceByIndex(int index)
        {
            KeyValue micDevice = null;
            if (_micDeviceList != null && index >= 0 && _micDeviceList.Count > index)
            {
                micDevice = _micDeviceList[index];
            }
            return micDevice;
        }

        /// <summary>
        /// 获取所有麦克风设备的名称列表
        /// </summary>
        /// <returns></returns>
        public List<string> GetMicDeviceNameList()
        {
            SetMicDeviceList();
            List<string> kvList = new List<string>();
            _micDeviceList.ForEach((x) =>
            {
                kvList.Add(x.Value);
            });
            return kvList;
        }

        /// <summary>
        /// 开始麦克风音量检测
        /// </summary>
        public void startMicVolumeTest()
        {
            TICWrapper.StartMicDeviceTest(_micTestInterval);
            // Records the state before opening the microphone, so stopMicVolumeTest can tell
            // whether the test was the one that opened it.
            IsVoiceMicOpenOrigin = MediaControlViewModel.GetInstance().IsOpenMic;
            if(!IsVoiceMicOpenOrigin)
            {
                MediaControlViewModel.GetInstance().OpenMic();
            }
        }

        /// <summary>
        /// 停止麦克风音量检测
        /// </summary>
        public void stopMicVolumeTest()
        {
            // Stops the device test started by startMicVolumeTest, then acts on the flag recorded
            // there.
            TICWrapper.StopMicDeviceTest();
            if(!IsVoiceMicOpenOrigin)
            {
                MediaControlViewModel.GetInstance().OpenMic();
            }
        }

        /// <summary>
        /// 设置成所选中的麦克风
        /// </summary>
        /// <param name="index"></param>
        public void SetCurrentMicDevice(int index)
        {
            // Only the device Key is sent. An index outside the cached list is ignored without
            // error.
            if (index >= 0 && _micDeviceList !=null && _micDeviceList.Count > index)
            {
                TICWrapper.SetCurrentMic(_micDeviceList[index].Key);
            }
        }
    }
}
