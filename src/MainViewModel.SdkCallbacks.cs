/*
 * Handles the events that the real-time class SDK reports back, plus a few restore and window
 * hooks for the main view model. ListenerCallBack parses each raw JSON callback into a key/value
 * list and reads its "Action" entry. It then reflects on MainViewModel for a public method of that
 * name taking a List<KeyValue>, and runs it on the singleton through DispatcherManager. The
 * handlers update camera and mic flags, show or hide the teacher video and sub-stream areas, store
 * per-member quality, or pass the list on to the whiteboard and communication view models. They
 * share RoomInfo, the vedioPanelVisible flag and IsInit, which the video handlers poll until it
 * turns false before they bind a render window.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Microsoft.Win32;
using Sentry;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;

namespace CaltaTo.Pages
{
    public partial class MainViewModel : Conductor<IScreen>
    {
        #region 直播间信息恢复
        /// <summary>
        /// 恢复点名信息
        /// </summary>
        public void RecoverCallOver()
        {
            // Roll-call state is restored only when the room has a sign-in id; with an empty id
            // nothing is fetched.
            if (!string.IsNullOrEmpty(RoomInfo.UserSignId))
            {
                Task.Run(() =>
                {
                    // The HTTP call runs on a worker thread so the UI thread is not blocked; the
                    // "students" and "studentSigns" entries are then read on the dispatcher,
                    // because the popup view model is UI-bound.
                    var result = HttpRequest.GetUserCount();
                    DispatcherManager.BeginInvoke(() =>
                    {
                        //总人数
                        int userCount = (int)result["students"];
                        //已签到人数
                        int callOverCount = (int)result["studentSigns"];
                        CalloverPopViewModel.GetInstance().RecoveryCallOverInfo(userCount,callOverCount);
                    });
                });
            }
        }

        /// <summary>
        /// 恢复抢答视频
        /// </summary>
        public void RecoveryLightMSC()
        {
            // Restarting the quick-answer view is marshalled to the dispatcher, so callers may
            // invoke this from any thread.
            DispatcherManager.BeginInvoke(() =>
            {
                LightMSCViewModel.GetInstance().RestartRecovery();
            });
        }
        #endregion
        #region 窗体事件

        /// <summary>
        /// 窗体渲染完毕事件
        /// </summary>
        /// <param name="e"></param>
        public void WindowRenderd(EventArgs e)
        {
            //设置Tab位置
            WhiteBoardListViewModel.GetInstance().SetTabWith();
            //将遮罩设置到竞赛模式
            CoverView.GetInstance().SetWindowPosition();
        }
        #endregion
        #region USB插拔事件
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")//增加USB
            {
            }
            else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")//移除USB
            {
            }
        }
        #endregion
        #region 监听回调接收

        /// <summary>
        /// 监听回调接收
        /// </summary>
        /// <param name="retStr"></param>
        public void ListenerCallBack(string retStr)
        {
            // The outer try covers parsing, list conversion and the reflection lookup; any failure
            // there is logged together with the raw payload and the callback is dropped.
            try
            {
                // The payload must be a flat JSON object whose values are all strings. A null
                // result is logged at info level and ignored.
                var dic = JsonConverter.Deserialize<Dictionary<string, string>>(retStr);
                if (dic == null)
                {
                    LogHelper.Info("监听回调 信息：" + retStr);
                    return;
                }
                var retList = dic.ToKeyValueList();
                if (retList == null)
                {
                    return;
                }
                // "Action" stays inside retList, so the handler receives it along with its own
                // fields. For example, {"Action":"OnOpenCamera","retCode":"0"} calls OnOpenCamera
                // with both pairs.
                string action = retList.FindValue("Action");
                if (string.IsNullOrEmpty(action))
                {
                    LogHelper.Error("异常回调 调用信息不完整 信息：" + retStr);
                    return;
                }

                // The lookup matches only public methods whose single parameter is exactly
                // List<KeyValue>. If none matches, method is null, and the Invoke below throws
                // inside the inner try, where it is logged as an unhandled callback.
                var method = typeof(MainViewModel).GetMethod(action, new Type[] { typeof(List<KeyValue>) });
                var parameters = new object[] { retList };
                // The handler is invoked on GetInstance() rather than this, and the action name is
                // passed along with it. Exceptions thrown by the handler are caught here and
                // logged as warnings with the payload.
                DispatcherManager.InvokeCallback(action, () =>
                {
                    try
                    {
                        method.Invoke(GetInstance(), parameters);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Warn(string.Format("未处理的回调 信息：{0} \n\r 异常信息：{1}", retStr,e.ToString()));
                    }
                });
            }
            catch (Exception e)
            {
                LogHelper.Error(string.Format("监听执行异常:{0}\n\r异常信息:{1}", e.ToString(),retStr));
            }
        }
        #endregion

        #region TiKi SDK 响应
        /// <summary>
        /// TiKi SDK 警告信息
        /// </summary>
        /// <param name="retList"></param>

        public void OnTEBWarning(List<KeyValue> retList)
        {
            // SDK warnings are only logged; neither "code" nor "msg" changes any state.
            LogHelper.Warn("SDK 警告 Code:" + retList.FindValue("code") + " 信息:" + retList.FindValue("msg"));
        }
        #endregion

        #region Ti Rtc 视频部分
        /// <summary>
        /// 打开摄像头响应
        /// </summary>
        /// <param name="retList"></param>
        public void OnOpenCamera(List<KeyValue> retList)
        {
            // A retCode of 0 means the camera opened. On success both the panel flag and the media
            // control's camera flag are set; on failure only a toast is shown.
            if (retList.FindValue("retCode").ToInt32() == 0)//打开成功
            {
                vedioPanelVisible = true;
                MediaControlViewModel.GetInstance().IsOpenCamera = true;
                LogHelper.Info("设备操作：打开摄像头成功");
            }
            else
            {
                LogHelper.Info("设备操作：打开摄像头失败 Code:" + retList.FindValue("retCode").ToInt32() + retList.FindValue("errMsg"));
                ShowCloseableToast("无法打开摄像头设备\n请检查是否插入摄像头，或摄像头是否被其他软件占用","设备异常");
            }
        }

        /// <summary>
        /// SDK 通知老师视频流状态变更
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICUserVideoAvailable(List<KeyValue> retList)
        {
            // Only the teacher's stream, or a user id beginning with "999", is handled here. For
            // example "999123" passes, while any other student id falls through and nothing
            // happens.
            if (retList.FindValue("userId") == RoomInfo.TeacherId || retList.FindValue("userId").StartsWith("999"))//白板、老师的上课摄像头
            {
                if (retList.FindValue("available").ToBool())//打开显示视频
                {
                    vedioPanelVisible = true;
                    // A worker thread spins in 1 ms sleeps while IsInit is true, then binds the
                    // record window handle to the stream on the dispatcher. This keeps rendering
                    // from starting before initialisation ends.
                    Task.Run(() =>
                    {
                        while (IsInit)
                        {
                            System.Threading.Thread.Sleep(1);
                        }
                        DispatcherManager.BeginInvoke(() =>
                        {
                            SdkManager.ViewTeacherVedio(MainView.GetInstance().GetRecordWnd().ToInt32(), retList.FindValue("userId"));
                        });
                    });

                }
                else
                {
                    // When the stream becomes unavailable, rendering is stopped first and the
                    // panel flag is then cleared.
                    SdkManager.StopViewTeacherVedio();
                    vedioPanelVisible = false;
                }
            }
        }

        /// <summary>
        /// SDK 通知远端语音可用
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICUserAudioAvailable(List<KeyValue> retList)
        {

        }
        
        /// <summary>
        /// SDK 通知远端辅流可用
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICUserSubStreamAvailable(List<KeyValue> retList)
        {

        }

        /// <summary>
        /// SDK 通知远端辅流（标准课件）可用
        /// </summary>
        /// <param name="retList"></param>
        public void OnUserSubStreamAvailable(List<KeyValue> retList)
        {
            // Uses the same teacher/"999" filter as the main stream. Availability swaps the two
            // board borders, hiding BoardBorder and showing BoardBorder2 so the sub-stream area
            // shows; unavailability swaps them back.
            if (retList.FindValue("userId") == RoomInfo.TeacherId || retList.FindValue("userId").StartsWith("999"))//白板、老师的上课摄像头
            {
                if (retList.FindValue("available").ToBool())//打开显示视频
                {
                    WhiteBoardView.GetInstance().BoardBorder.Visibility = System.Windows.Visibility.Hidden;
                    WhiteBoardView.GetInstance().BoardBorder2.Visibility = System.Windows.Visibility.Visible;
                    // Like the main stream, this waits for IsInit to clear before it binds the
                    // video info handle on the dispatcher.
                    Task.Run(() =>
                    {
                        while (IsInit)
                        {
                            System.Threading.Thread.Sleep(1);
                        }
                        DispatcherManager.BeginInvoke(() =>
                        {
                            SdkManager.ViewTeacherSubVedio(WhiteBoardView.GetInstance().GetVideoInfo().Handle, retList.FindValue("userId"));
                        });
                    });

                }
                else
                {
                    SdkManager.StopViewTeacherSubVedio();
                    WhiteBoardView.GetInstance().BoardBorder.Visibility = System.Windows.Visibility.Visible;
                    WhiteBoardView.GetInstance().BoardBorder2.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }


        /// <summary>
        /// 关闭摄像头响应
        /// </summary>
        /// <param name="retList"></param>
        public void OnCloseCamera(List<KeyValue> retList)
        {
            // A successful close clears both camera flags; a failure keeps them as they were and
            // shows a device toast.
            if (retList.FindValue("retCode").ToInt32() == 0)//关闭成功
            {
                MediaControlViewModel.GetInstance().IsOpenCamera = false;
                vedioPanelVisible = false;
                LogHelper.Info("设备操作：关闭摄像头成功");
            }
            else
            {
                LogHelper.Info("设备操作：关闭摄像头失败 Code:" + retList.FindValue("retCode").ToInt32());
                ShowCloseableToast("无法关闭摄像头设备\n请检查是否插入摄像头，或摄像头是否被其他软件占用", "设备异常");
            }
        }


        #region 音频
        /// <summary>
        /// 打开麦克风响应
        /// </summary>
        /// <param name="retList"></param>
        public void OnOpenMic(List<KeyValue> retList)
        {
            if (retList.FindValue("retCode").ToInt32() == 0)//打开成功
            {
                // Noise suppression is turned on only after the mic reports success. A failed open
                // is logged but, unlike a failed close, shows no toast.
                SdkManager.EnableAudioNS(); //打开降噪
                LogHelper.Info("设备操作：进入房间自动打开麦克成功");
            }
            else
            {
                LogHelper.Info("设备操作：自动打开麦克失败 Code:" + retList.FindValue("retCode").ToInt32());
            }
        }

        /// <summary>
        /// 关闭麦克风响应
        /// </summary>
        /// <param name="retList"></param>
        public void OnCloseMic(List<KeyValue> retList)
        {
            if (retList.FindValue("retCode").ToInt32() == 0)//关闭成功
            {
                MediaControlViewModel.GetInstance().IsOpenMic = false;
                // After the mic closes, the media control flag is cleared and voice is disabled
                // with 0.
                SdkManager.enableVoice(0);
                LogHelper.Info("设备操作：关闭麦克成功");
            }
            else
            {
                LogHelper.Info("设备操作：关闭麦克失败 Code:" + retList.FindValue("retCode").ToInt32());
                ShowCloseableToast("无法关闭麦克设备\n请检查是否插入麦克，或麦克是否被其他软件占用", "设备异常");
            }
        }


        /// <summary>
        /// 远端用户语音可用
        /// </summary>
        /// <param name="retList"></param>
        public void OnUserAudioAvailable(List<KeyValue> retList)
        {
            // Remote audio and video events are passed on unfiltered, unlike the OnTIC* handlers,
            // which act only for the teacher or "999" ids.
            CommunicateViewModel.GetInstance().OnUserAudioAvailable(retList);
        }

        #endregion

        #region 画面
        /// <summary>
        /// 远端画面
        /// </summary>
        /// <param name="retList"></param>
        public void OnUserVideoAvailable(List<KeyValue> retList)
        {
            CommunicateViewModel.GetInstance().OnUserVideoAvailable(retList);
        }

        #endregion
        #endregion
        #region 录制
        /// <summary>
        /// 录制开始回调
        /// </summary>
        public void OnTICSendOfflineRecordInfo(List<KeyValue> retList)
        {
           
            // Any non-zero code is logged with its "desc" text, and nothing else is done; code 0
            // only logs success.
            if(retList.FindValue("code").ToInt32()!=0)
            {
                LogHelper.Error("录制启动失败：Code " + retList.FindValue("code") + " Msg" + retList.FindValue("desc"));
                return;
            }
            LogHelper.Info("录制启动成功");
        }
        #endregion
        #region 线路质量情况，供老师使用

        /// <summary>
        /// 线路质量情况
        /// </summary>
        /// <param name="retList"></param>
        public void OnGetRuntimeQuality(List<KeyValue> retList)
        {
            // System CPU usage is forwarded, with 0 as the second argument.
            ResourceMonitor.UpdateResourceInfo(retList.FindValue("systemCpu").ToDouble(), 0);

            //用户端质量监听
            var json = retList.FindValue("remoteQualityList");
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            // "remoteQualityList" is itself a JSON string nested inside the string-valued payload,
            // so it is parsed a second time into key/value pairs keyed by member id.
            var remoteQualityList = JsonConverter.Deserialize<List<KeyValue>>(json);
            if (remoteQualityList == null)
            {
                return;
            }
            foreach (var item in remoteQualityList)
            {
                // Ids not in MemberDictionary are skipped. An entry with key "u1" and value "48"
                // sets member u1's AudioBitrate to 48.
                if (RoomInfo.MemberDictionary.ContainsKey(item.Key))
                {
                    var member = RoomInfo.MemberDictionary[item.Key];
                    int value = item.Value.ToInt32();
                    member.AudioBitrate = value;
                }
            }

        }
        #endregion
        #region 白板相关
        /// <summary>
        /// 白板初始化完成
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBInit(List<KeyValue> retList)
        {
            WhiteBoardViewModel.GetInstance().OnBoardInit(retList);
        }

        /// <summary>
        /// 添加文件回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBAddFile(List<KeyValue> retList)
        {
            WhiteBoardListViewModel.GetInstance().OnAddFileResult(retList);
        }

        /// <summary>
        /// 白板发生异常，需要重新初始化白板
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBError(List<KeyValue> retList)
        {
            // The error code and message are logged before the alert, so they are recorded even if
            // the user never confirms it.
            LogHelper.Error(string.Format("白板发生异常:错误代码{0} 错误信息{1}", retList.FindValue("code"), retList.FindValue("msg")));
            // Confirming the alert kills every process named "CaltaTo", which includes this
            // application.
            ShowAlert("网络异常，请关闭当前直播间，重新进入！", () =>
            {
                ProcessManager.KillAllProcess("CaltaTo");
            });
        }

        /// <summary>
        /// 跳转到指定页响应
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBGotoBoard(List<KeyValue> retList)
        {
            WhiteBoardViewModel.GetInstance().OnGoToPage(retList);
        }
        /// <summary>
        /// 切换文件回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBSwitchFile(List<KeyValue> retList)
        {
            WhiteBoardViewModel.GetInstance().OnSwitchFile(retList);
        }
        /// <summary>
        /// Updates animation step counters, but only for standard-courseware tabs; normal
        /// whiteboards and frames ignore the event. Any exception, including the one raised when no
        /// courseware page matches the current board id, is swallowed by the empty catch.
        /// </summary>
        public void OnTEBGotoStep(List<KeyValue> retList)
        {
            try
            {
                //获取当前TAB
                TabPage currentTab = WhiteBoardListViewModel.GetInstance().selectedItem;

                // With no tab selected there is no page to update.
                if(currentTab==null)
                {
                    return;
                }
                //根据当前TAB的类型展示不同的动画步数
                switch (currentTab.Whiteboard.Type)
                {
                    case WhiteboardType.NormalWhiteboard:
                        break;
                    case WhiteboardType.Frame:
                        break;
                    // The page is matched by WhiteBoardId against the current board page. With
                    // totalStep "5" and currentStep "2", its AnimationData becomes TotalIndex 5
                    // and CurrentIndex 2.
                    case WhiteboardType.StandardCourseware:
                        //获取当前Page
                        var pageId = WhiteboardManager.GetCurrentPage();
                        //根据Page获取标准课件页
                        var standardCoursewarePage = StandardCoursewareListViewModel.GetInstance().StandardCoursewarePages.FirstOrDefault(w => w.WhiteBoardId == pageId);
                        //为标准课件当前页赋值
                        standardCoursewarePage.AnimationData.TotalIndex = retList.FindValue("totalStep").ToInt32();
                        standardCoursewarePage.AnimationData.CurrentIndex = retList.FindValue("currentStep").ToInt32();
                        break;
                    default:
                        LogHelper.Error("未知课件类型翻页");
                        break;
                }
            }
            catch
            { }
           
        }

        /// <summary>
        /// 新增白板页
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBAddBoard(List<KeyValue> retList)
        {
            
        }

        #endregion
        #region 通信相关内容
        /// <summary>
        ///  收到消息。对方调用 sendMessage 给当前连接的组发送消息，onRecvTextMessage 收到文本消息的通知回调。
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <param name="msg"></param>
        /// <param name="msgSeq"></param>
        /// <param name="msgUniqueId"></param>
        public void OnTICRecvGroupTextMessage(string fromUserId, string msg, string msgSeq, string msgUniqueId)
        {
            // This handler takes four strings rather than a List<KeyValue>, so the reflection
            // lookup in ListenerCallBack cannot dispatch to it; it is reached through a direct
            // call. It passes the message straight on to the communication view model.
            CommunicateViewModel.GetInstance().OnTICRecvGroupTextMessage(fromUserId, msg, msgSeq, msgUniqueId);
        }

        /// <summary>
        /// 接收到其他用户加入房间的通知回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICMemberJoin(List<KeyValue> retList)
        {
            // Member join, member info and member quit events are all passed on unchanged to the
            // communication view model, which owns the room member handling.
            CommunicateViewModel.GetInstance().OnTICMemberJoin(retList);
        }

        /// <summary>
        /// 获取房间内成员信息
        /// </summary>
        /// <param name="retList"></param>
        public void OnGetMemberInfo(List<KeyValue> retList)
        {
            CommunicateViewModel.GetInstance().OnGetMemberInfo(retList);
        }

        /// <summary>
        /// 接收到其他用户离开房间的通知回调
        /// </summary>
        public void OnTICMemberQuit(List<KeyValue> retList)
        {
            CommunicateViewModel.GetInstance().OnTICMemberQuit(retList);
        }
        #endregion

    }
}
