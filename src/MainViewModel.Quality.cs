/*
 * Keeps the main window's live-session status current from server config, a periodic heartbeat and
 * media quality callbacks. ReportRuntimeInfo reads numeric settings into AppStatus, and
 * LiveHeartbeat reads AppStatus.LiveHeartBeatInterval once, so the config should be loaded before
 * the heartbeat starts. The voice and network callbacks share one pattern: set the local indicator
 * on MediaControlViewModel, then reconcile a RoomInfo list against the incoming list by key and
 * update the matching members in RoomInfo.MemberDictionary. Bad network readings open a closeable
 * toast and good ones close it by the same title; speed test results are passed on unchanged.
 */
using ControlModel;
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace CaltaTo.Pages
{
    public partial class MainViewModel : Conductor<IScreen>
    {
        /// <summary>
        /// 上报系统版本和应用程序版本 
        /// </summary>
        public void ReportRuntimeInfo()
        {
            // The error callback discards any error, so a failed request reaches the try block
            // with whatever the call returned. A key missing from the config leaves the current
            // AppStatus value in place.
            dynamic config = HttpRequest.getAppConfig(errMsg => { });
            try
            {
                if (DynamicUtil.IsPropertyExist(config,"excellentAnswerLevel"))
                {
                    // Both conversions share one try, so a value that cannot be converted here
                    // also skips the heartbeat interval below; the exception is logged together
                    // with the serialized config.
                    AppStatus.ExcellentAnswerLevel = Convert.ToInt32(config["excellentAnswerLevel"]);
                }
                if (DynamicUtil.IsPropertyExist(config, "liveHeartBeatInterval"))
                {
                    AppStatus.LiveHeartBeatInterval = Convert.ToInt32(config["liveHeartBeatInterval"]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"ReportRuntimeInfo config={JsonConverter.Serialize(config)} \n exception={ex.ToString()}");
            }
        }

        /// <summary>
        /// 直播心跳
        /// </summary>
        public void LiveHeartbeat()
        {
            // One heartbeat is sent at once so the server does not wait a full interval for the
            // first one.
            HttpRequest.liveHeartbeat(errMsg => {
                LogHelper.Info(errMsg);
            });

            // The interval is in seconds and is converted to milliseconds, for example 30 becomes
            // 30000 ms; a value of zero or less makes the System.Timers.Timer constructor throw
            // ArgumentException. The timer repeats because AutoReset defaults to true, and each
            // call to this method starts another independent timer.
            var timer = new System.Timers.Timer(AppStatus.LiveHeartBeatInterval * 1000);
            // Elapsed runs on a thread-pool thread, not the UI thread.
            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) => {
                HttpRequest.liveHeartbeat(errMsg => {
                    LogHelper.Info(errMsg);
                });
            };
            timer.Enabled = true;
        }

        /// <summary>
        /// 设置话筒音量传输状况
        /// </summary>
        /// <param name="retList"></param>
        public void onUserVoiceVolume(List<KeyValue> retList)
        {
            // The lock keeps overlapping volume callbacks from changing RoomInfo.VoiceList and
            // member levels at the same time.
            lock (voiceLocker)
            {
                var voiceQuality = retList.FindValue("voiceQuality");
                // Only levels 0 to 5 are copied into the indicator; for example level 3 sets
                // VoiceQuality to 3, while level 7 leaves the previous value showing.
                var level =   CommonBLL.GetInstance().CalVoliceVolume(voiceQuality);
                switch (level)
                {
                    case 5:
                        MediaControlViewModel.GetInstance().VoiceQuality = 5;
                        break;
                    case 4:
                        MediaControlViewModel.GetInstance().VoiceQuality = 4;
                        break;
                    case 3:
                        MediaControlViewModel.GetInstance().VoiceQuality = 3;
                        break;
                    case 2:
                        MediaControlViewModel.GetInstance().VoiceQuality = 2;
                        break;
                    case 1:
                        MediaControlViewModel.GetInstance().VoiceQuality = 1;
                        break;
                    case 0:
                        MediaControlViewModel.GetInstance().VoiceQuality = 0;
                        break;
                    default:
                        break;
                }
                // When the voice list cannot be read, the method returns after updating only the
                // local level, and RoomInfo.VoiceList stays as it was.
                List<KeyValue> VoiceList = JsonConverter.Deserialize<List<KeyValue>>(retList.FindValue("voiceList"));
                if (VoiceList == null)
                {
                    return;
                }
                
                // Removals are gathered first and applied after the loop, because removing from
                // RoomInfo.VoiceList while enumerating it would throw InvalidOperationException.
                var delList = new List<KeyValue>();
                // A known key that is still reported takes the new raw value; a key that is no
                // longer reported is marked for removal.
                foreach (var item in RoomInfo.VoiceList)
                {
                    var first = VoiceList.FirstOrDefault(w => w.Key == item.Key);
                    if (first != null)
                    {
                        item.Value = first.Value;
                    }
                    else
                    {
                        delList.Add(item);
                    }
                }
                foreach (var item in delList)
                {
                    // RemoveAll drops every entry with that key, including duplicates. The silent
                    // member's level goes to 0, and its tag is cleared unless it holds a pending
                    // mic request.
                    RoomInfo.VoiceList.RemoveAll(w => w.Key == item.Key);
                    if (RoomInfo.MemberDictionary.ContainsKey(item.Key))
                    {
                        var member = RoomInfo.MemberDictionary[item.Key];
                        member.VoiceQuality = 0;
                        if (member.Tag != MemberTagType.RequestMic)
                        {
                            member.Tag = MemberTagType.None;
                        }
                    }
                }

                var addList = new List<KeyValue>();
                // Entries are added and member levels updated when at least one entry
                // arrives. A single entry still updates values and removes missing members above.
                if (VoiceList.Count > 0)
                {
                    foreach (var item in VoiceList)
                    {
                        // Entries with an empty key are neither scored nor added.
                        if (string.IsNullOrEmpty(item.Key))
                        {
                            continue;
                        }
                        if (RoomInfo.MemberDictionary.ContainsKey(item.Key))
                        {
                            // Each member's level is recalculated from its own raw value, with the
                            // same conversion used for the local microphone.
                            RoomInfo.MemberDictionary[item.Key].VoiceQuality = CommonBLL.GetInstance().CalVoliceVolume(item.Value);
                        }
                        // The check is made against RoomInfo.VoiceList before addList is appended,
                        // so a new key that appears twice in one callback is added twice.
                        if (RoomInfo.VoiceList.FirstOrDefault(w => w.Key == item.Key) == null)
                        {
                            addList.Add(item);
                        }
                    }

                    RoomInfo.VoiceList.AddRange(addList);
                }
            }
        }

        /// <summary>
        /// 设置网络状况
        /// </summary>
        /// <param name="retList"></param>
        public void onNetworkQuality(List<KeyValue> retList)
        {
            // Values 0, 5 and 6 count as bad and open the network toast; 1 to 4 close it. Any
            // other value changes neither the indicator nor the toast.
            var localQuality = retList.FindValue("localQuality").ToInt32();
            switch (localQuality)
            {
                case 0:
                    //设备网络为未知可能不通
                    MediaControlViewModel.GetInstance().NetworkQuality = 0;
                    ShowCloseableToast("网络状况波动，易造成直播卡顿请尝试更换网络!", "网络提醒");
                    break;
                case 1:
                    MediaControlViewModel.GetInstance().NetworkQuality = 1;
                    CloseCloseableToast("网络提醒");
                    break;
                case 2:
                    MediaControlViewModel.GetInstance().NetworkQuality = 2;
                    CloseCloseableToast("网络提醒");
                    break;
                case 3:
                    MediaControlViewModel.GetInstance().NetworkQuality = 3;
                    CloseCloseableToast("网络提醒");
                    break;
                case 4:
                    MediaControlViewModel.GetInstance().NetworkQuality = 4;
                    CloseCloseableToast("网络提醒");
                    break;
                case 5:
                    //不能通信
                    MediaControlViewModel.GetInstance().NetworkQuality = 5;
                    ShowCloseableToast("网络状况波动，易造成直播卡顿请尝试更换网络!", "网络提醒");
                    break;
                case 6:
                    //不能通信
                    MediaControlViewModel.GetInstance().NetworkQuality = 6;
                    ShowCloseableToast("网络状况波动，易造成直播卡顿请尝试更换网络!", "网络提醒");
                    break;
                default:
                    break;
            }
            // Unlike the voice path, a missing remote list is treated as empty, so every entry in
            // RoomInfo.NetworkList is then removed below.
            var remoteQualityList = JsonConverter.Deserialize<List<KeyValue>>(retList.FindValue("remoteQualityList"));
            if (remoteQualityList == null)
            {
                remoteQualityList = new List<KeyValue>();
            }
            var delList = new List<KeyValue>();
            foreach (var item in RoomInfo.NetworkList)
            {
                var first = remoteQualityList.FirstOrDefault(w => w.Key == item.Key);
                if (first != null)
                {
                    item.Value = first.Value;
                }
                else
                {
                    delList.Add(item);
                }
            }
            // Members that drop out of the report lose their quality value and indicator; a
            // pending mic request tag is kept.
            foreach (var item in delList)
            {
                RoomInfo.NetworkList.RemoveAll(w => w.Key == item.Key);
                if (RoomInfo.MemberDictionary.ContainsKey(item.Key))
                {
                    var member = RoomInfo.MemberDictionary[item.Key];
                    if (member.Tag != MemberTagType.RequestMic)
                    {
                        member.Tag = MemberTagType.None;
                    }
                    member.NetworkQuality = 0;
                    member.IsNetworkQualityDisplay = false;
                }              
            }

            var addList = new List<KeyValue>();
            if (remoteQualityList.Count > 0)
            {
                foreach (var item in remoteQualityList)
                {
                    if (!string.IsNullOrEmpty(item.Key))
                    {
                        if (RoomInfo.MemberDictionary.ContainsKey(item.Key))
                        {
                            var member = RoomInfo.MemberDictionary[item.Key];
                            // A reported quality is used only after the member has been connected
                            // for more than 5 seconds. For example, a member connected 3 seconds
                            // ago on the microphone shows quality 1, while one connected 8 seconds
                            // ago shows the reported value.
                            if (member.ConnectMicTime.HasValue&& (DateTime.Now - Convert.ToDateTime(member.ConnectMicTime)).TotalSeconds > 5)
                            {
                                // A zero audio bitrate forces quality 0, which ShowBadNetworkHint
                                // counts as bad, whatever the reported value.
                                if (member.AudioBitrate == 0)
                                    member.NetworkQuality = 0;
                                else
                                    member.NetworkQuality = item.Value.ToInt32();
                                // The hint is for a student linked now.
                                if (ConnectInfo.Connecting.Any(c => c.UserId == member.ID))
                                    ShowBadNetworkHint(member);
                                // The indicator is turned on only for microphone connections; for
                                // other statuses the flag keeps its earlier value.
                                if (member.ConnectStatus == ConnectStatus.ConnectMicroPhone)
                                {
                                    member.IsNetworkQualityDisplay = true;
                                }
                            }
                            else
                            {
                                if (member.ConnectStatus == ConnectStatus.ConnectMicroPhone)
                                {
                                    member.NetworkQuality = 1;
                                    member.IsNetworkQualityDisplay = true;
                                }
                            }

                        }
                        // As in the voice path, only keys not yet in RoomInfo.NetworkList are
                        // appended, once the loop has finished.
                        var memberExsit = RoomInfo.NetworkList.FirstOrDefault(w => w.Key == item.Key);
                        if (memberExsit == null)
                        {
                            addList.Add(item);
                        }
                    }
                }
                RoomInfo.NetworkList.AddRange(addList);
            }
        }

        /// <summary>
        /// 是否显示报弱窗体
        /// </summary>
        /// <param name="member"></param>
        public void ShowBadNetworkHint(Member member)
        {
            // Remote video members show their quality inside the video dialog, and no toast is
            // shown for them.
            if (member.ConnectType == ConnectType.RemoteVideo)
            {
                //远程视频
                UserVideoDialogViewModel.GetInstance().UpdateNetworkQuality(member.NetworkQuality);
            }
            else
            {
                // Quality 5, 6 or 0 counts as unstable, the same set that raises the local network
                // toast; for example quality 2 closes the mic-link toast.
                List<int> list = new List<int>() { 5, 6, 0 };
                if (list.Contains(member.NetworkQuality))
                {
                    ShowCloseableToast($"该同学网络不稳定!", "连麦提醒");
                }
                else
                {
                    CloseCloseableToast($"连麦提醒");
                }
            }
        }

        /// <summary>
        /// Speed test results go unchanged to the hardware check view model, which handles them.
        /// </summary>
        public void onSpeedTest(List<KeyValue> retList)
        {
            SystemHardWareCheckViewModel.GetInstance().OnSpeedTest(retList);
        }
    }
}
