using System.Text;
using CaltaTo.Model;
using CaltaTo.Utils;

namespace CaltaTo.BLL
{
    /// <summary>Result of a classroom SDK call: the module that answered, 0 or an error code, its text.</summary>
    public delegate void TicWrapperCallback(int module, int errCode, string errMsg);

    /// <summary>
    /// The SDK's lower calls: ending it, mic tests, remote views and media probes. Strings come
    /// back as the SDK's UTF-8 bytes; read them with ToContentString().
    /// </summary>
    public static class TICWrapper
    {
        public static void UninitTIC(TicWrapperCallback callback)
        {
            SdkManager.UninitTic(callback);
        }

        /// <summary>JSON of strings about a media file (videoWidth, videoHeight, videoFps, ...).</summary>
        public static byte[] GetVodFileInfo(string path)
        {
            return Encoding.UTF8.GetBytes(SdkManager.GetMediaFileInfo(path));
        }

        /// <summary>JSON of the current mic as a KeyValue (Key = device id, Value = name).</summary>
        public static byte[] GetCurrentMic()
        {
            KeyValue mic = SdkManager.GetCurrentMicDevice();
            return Encoding.UTF8.GetBytes(mic == null ? "" : JsonConverter.Serialize(mic));
        }

        /// <summary>Reports the current mic's volume as OnTestMicVolume every intervalMs.</summary>
        public static void StartMicDeviceTest(int intervalMs)
        {
            SdkManager.StartMicTest(intervalMs);
        }

        public static void StopMicDeviceTest()
        {
            SdkManager.StopMicTest();
        }

        public static void SetCurrentMic(string deviceId)
        {
            SdkManager.SwitchMic(deviceId);
        }

        public static void StartRemoteView(string userId, int hwnd)
        {
            SdkManager.StartRemoteView(userId, hwnd);
        }

        public static void StopRemoteView(string userId)
        {
            SdkManager.StopRemoteView(userId);
        }
    }
}
