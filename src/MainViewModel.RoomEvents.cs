/*
 * Handles the live room's callbacks from the classroom SDK, whiteboard and media players, and
 * implements class dismissal, program shutdown and the shared dialog helpers. Most callbacks read
 * fields from their List<KeyValue> by key and forward them to singleton view models or managers.
 * Dismissal and closing share one teardown chain: quit the classroom, log out, uninitialize TIC,
 * then ExecExit. ExecExit deletes temporary files and settings on the dispatcher and kills the
 * CaltaTo process. When the launcher started the client, a ShowWindow pipe message goes to it
 * before teardown. The dialog helpers build a MessageBoxInfo and queue its display through
 * windowManager on the dispatcher at Send priority.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System.Timers;
using WindowState = System.Windows.WindowState;
using static CaltaTo.Model.Const;
using System.CodeDom;
using System.Windows.Interop;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 直播间主页面
    /// </summary>
    public partial class MainViewModel : Conductor<IScreen>
    {
        #region IM聊天室事件

        /// <summary>
        /// 应用在前后台状态发生切换后的回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBStatusChanged(List<KeyValue> retList)
        {
            // Passes "type" as a string and "avaliable", converted with ToBool, to the whiteboard
            // singleton's SetOperationStatus; the lookup uses that exact key spelling.
            WhiteBoardViewModel.GetInstance().SetOperationStatus(retList.FindValue("type"), retList.FindValue("avaliable").ToBool());
        }

        /// <summary>
        /// 白板矩形选中回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBRectSelected(List<KeyValue> retList)
        {
            // The outcome depends on the whiteboard singleton's IsRectSelectedDraws flag; the
            // callback's own retList is never read.
            var status = WhiteBoardViewModel.GetInstance().IsRectSelectedDraws;
            LogHelper.Info("OnTEBRectSelected-> status:" + status.ToString());
            if (status)
            {
                // Drawings are cleared only when that flag is true; when it is false the callback
                // only logs.
                WhiteboardManager.ClearDraws(false, true);
            }
        }

        /// <summary>
        /// 帐号重复登录被T掉
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICForceOffline(List<KeyValue> retList)
        {
            // The embedded browser is closed first, then the alert is shown, and everything else
            // runs from the alert's OK action.
            LogHelper.Info("教师账号被顶，离开教室");
            CloseBrowser();
            MessageBoxInfo info = new MessageBoxInfo
            {
                MessageType = MessageType.Alert,
                ShowText = string.Format("账号被顶确认离开"),
                Opcity = 0,
            };
            // ShowDialog is modal, so the process is killed only after the alert is acknowledged.
            // When started by the launcher, its window is reshown through the pipe first.
            windowManager.ShowDialog(new MessageViewModel(info, new Action(() =>
            {
                // Without braces this if governs only the SendMessage statement, so KillProgress
                // below runs for every invoke type.
                if(Const.InvokeType == InvokeType.CreateByLauncher)
                PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage
                {
                    Moudle = "MainWindow",
                    Action = "ShowWindow"
                }));

                // Kills by the process name "CaltaTo" as the last step of the OK action.
                ProcessManager.KillProgress("CaltaTo");
            }), null));
        }

        /// <summary>
        /// 用户签名过期回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTICUserSigExpired(List<KeyValue> retList)
        {
            // The whole retList is serialized into the log line.
            LogHelper.Info("用户签名过期，离开教室" + JsonConverter.Serialize(retList));
            MessageBoxInfo info = new MessageBoxInfo
            {
                MessageType = MessageType.Alert,
                ShowText = string.Format("直播间已过期，请重新进入"),
                Opcity = 0,
            };
            // Unlike the forced-offline path, no pipe message is sent to the launcher and the
            // browser is not closed; acknowledging the alert only kills the CaltaTo process.
            windowManager.ShowDialog(new MessageViewModel(info, new Action(() =>
            {
                ProcessManager.KillProgress("CaltaTo");
            }), null));
        }

        /// <summary>
        /// 直播断开
        /// </summary>
        /// <param name="retList"></param>
        public void OnLiveVideoDisconnect(List<KeyValue> retList)
        {
            //断开重连
            CommunicateViewModel.GetInstance().ReConnect();
        }

        /// <summary>
        /// 直播恢复
        /// </summary>
        /// <param name="retList"></param>
        public void OnConnectionRecovery(List<KeyValue> retList)
        {

        }

        /// <summary>
        /// 播放媒体文件退出
        /// </summary>
        /// <param name="retList"></param>
        public void OnPlayMediaClose(List<KeyValue> retList)
        {
            // Media-file exit goes to the exam view model, the same handler OnPlayBGMComplete
            // calls while MediaPlayerHelper reports a playing state.
            ExamInfoViewModel.GetInstance().OnPlayingClose();
        }

        /// <summary>
        /// 摄像头和麦克状态发生改变
        /// </summary>
        /// <param name="retList"></param>
        public void OnDevicePluginInOut(List<KeyValue> retList)
        {
            string typeText = string.Empty;
            // The "type" value is converted to an int and cast to TRTCDeviceType; a value with no
            // named case falls to default and leaves typeText empty in the log.
            var deviceTYpe = (TRTCDeviceType)(int)retList.FindValue("type").ToInt32();
            switch (deviceTYpe)
            {
                case TRTCDeviceType.TRTCDeviceTypeUnknown:
                    typeText = "未知设备";
                    break;
                case TRTCDeviceType.TRTCDeviceTypeMic:
                    typeText = "麦克";
                    break;
                case TRTCDeviceType.TRTCDeviceTypeSpeaker:
                    typeText = "扬声器";
                    break;
                case TRTCDeviceType.TRTCDeviceTypeCamera:
                    typeText = "摄像头";
                    break;
                default:
                    break;
            }
            var stateText = string.Empty;
            // The state is cast the same way; an unlisted value leaves stateText empty.
            var state = (TRTCDeviceState)retList.FindValue("state").ToInt32();
            switch (state)
            {
                //插入
                case TRTCDeviceState.TRTCDeviceStateAdd:
                    stateText = "插入";
                    break;
                //拔出
                case TRTCDeviceState.TRTCDeviceStateRemove:
                    // The camera check compares the display text, so it matches only
                    // TRTCDeviceTypeCamera. It also requires SdkManager to report the removed
                    // deviceId as the active device, so unplugging a camera that is not in use
                    // changes nothing.
                    if (typeText == "摄像头" && SdkManager.IsDeviceActive(retList.FindValue("deviceId")))
                    {
                        // The camera is turned off in the SDK, then the media-control toggle and
                        // the video panel flag are reset so the UI matches the closed camera.
                        SdkManager.OpenCamera(false);
                        MediaControlViewModel.GetInstance().IsOpenCamera = false;
                        vedioPanelVisible = false;
                    }
                    stateText = "拔出";
                    break;
                //激活
                case TRTCDeviceState.TRTCDeviceStateActive:
                    stateText = "激活";
                    break;
                default:
                    break;
            }
            // Every plug event is logged; mic and speaker changes take no other action here.
            LogHelper.Info(string.Format("设备操作：设备ID:{0},类型:{1},状态：{2}", retList.FindValue("deviceId"), typeText, stateText));
        }

        /// <summary>
        /// 添加文件返回(音视频文件)
        /// </summary>
        /// <param name="retList"></param>
        public void OnTEBAddTranscodeFile(List<KeyValue> retList)
        {
            // The raw retList is passed through unchanged; WhiteBoardListViewModel reads the
            // add-file result itself.
            WhiteBoardListViewModel.GetInstance().OnAddFileResult(retList);
        }

        /// <summary>
        /// 麦克风测试的音量回调
        /// </summary>
        /// <param name="retList"></param>
        public void OnTestMicVolume(List<KeyValue> retList)
        {
            //获取音量大小
            string volume = retList.FindValue("volume");
            // The volume arrives as a string. CalVoliceVolume turns it into an int, which drives
            // the wave animation in the mic-test view.
            int nTSecVolume = CommonBLL.GetInstance().CalVoliceVolume(volume);
            MicDetectiveView.GetInstance().PlayVolumeWave(nTSecVolume);
        }

        #endregion

        #region 播放器相关
        /// <summary>
        /// 背景音乐播放完毕时的回调（当系统麦上有音频在播放请忽略本通知）
        /// </summary>
        /// <param name="retList"></param>
        public void OnPlayBGMComplete(List<KeyValue> retList)
        {
            // When MediaPlayerHelper's status counts as playing, the completion is treated as the
            // end of exam media playback and the pocket player is not told.
            if (MediaPlayerHelper.IsPalyingStatus(MediaPlayerHelper.Status))
            {
                ExamInfoViewModel.GetInstance().OnPlayingClose();
                // Returning here leaves the pocket player's button state unchanged for this
                // completion.
                return;
            }
            //播放结束时，更改播放按钮状态
            PocketPlayerManager.OnPlayBGMComplete(retList);
        }

        /// <summary>
        /// 音频播放开始，此时可立即获取音频总时长
        /// </summary>
        /// <param name="retList"></param>
        public void OnStartPlayAudio(List<KeyValue> retList)
        {
            // Start, progress, pause, resume and stop events for BGM and on-demand playback are
            // forwarded unchanged to PocketPlayerManager, which keeps the player state.
            PocketPlayerManager.OnStartPlayAudio(retList);
        }

        /// <summary>
        /// 音频文件播放进度，可以根据此回调实时展示进度条 retList   duration 音频总时长   progress 已经播放的时长
        /// </summary>
        /// <param name="retList"></param>
        public void OnPlayAudioProgress(List<KeyValue> retList)
        {
            PocketPlayerManager.OnPlayAudioProgress(retList);
        }

        /// <summary>
        /// 音频播放完成
        /// </summary>
        /// <param name="retList"></param>
        public void OnPlayAudioComplete(List<KeyValue> retList)
        {
            // Audio completion only clears the interaction voice status text; PocketPlayerManager
            // is not involved.
            InteractionViewModel.GetInstance().InteractVoiceStatus = "";
        }
        /// <summary>
        /// 背景音乐的当前播放进度（单位：毫秒）
        /// </summary>
        /// <param name="retList"></param>
        public void OnPlayBGMProgress(List<KeyValue> retList)
        {
            PocketPlayerManager.OnPlayBGMProgress(retList);
        }
        /// <summary>
        /// 点播文件开始播放事件
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerStarted(List<KeyValue> retList)
        {
            PocketPlayerManager.OnVodPlayerStarted(retList);
        }
        /// <summary>
        /// 点播播放进度
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerProgress(List<KeyValue> retList)
        {
            PocketPlayerManager.OnVodPlayerProgress(retList);
        }

        /// <summary>
        /// 点播暂停播放
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerPaused(List<KeyValue> retList)
        {
            PocketPlayerManager.OnVodPlayerPaused(retList);
        }

        /// <summary>
        /// 点播重新开始播放
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerResumed(List<KeyValue> retList)
        {

            PocketPlayerManager.OnVodPlayerResumed(retList);
        }

        /// <summary>
        /// 点播停止
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerStoped(List<KeyValue> retList)
        {
            PocketPlayerManager.OnVodPlayerStoped(retList);
        }

        /// <summary>
        /// 播放错误
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerError(List<KeyValue> retList)
        {
            // Player errors and warnings are only logged; the "reason" value from retList is not
            // shown to the user.
            LogHelper.Error(retList.FindValue("reason").ToString());
        }

        /// <summary>
        /// 播放警告
        /// </summary>
        /// <param name="retList"></param>
        public void OnVodPlayerWarn(List<KeyValue> retList)
        {
            LogHelper.Warn(retList.FindValue("reason").ToString());
        }

        #endregion

        #region 下课逻辑

        /// <summary>
        /// Runs the dismissal sequence at once if the scheduled end time has passed; otherwise it
        /// runs only after the user confirms early dismissal.
        /// </summary>
        public void ClassDismiss()
        {
            // canClassDismiss holds the whole sequence so both branches below can run it. The IM
            // notice and the whiteboard reset happen immediately; the server call and SDK teardown
            // wait for the timer.
            var canClassDismiss = new Action(() =>
            {
                //1.发送IM消息通知学生
                IMManager.SendClassExit();

                //2.白板切换到缺省页
                WhiteboardManager.SwitchPage("#DEFAULT", 1);

                // A delay of 1, in TimerHelper's unit, separates the IM notice and whiteboard
                // switch from the server call; the HTTP step is not issued until the timer fires.
                TimerHelper.SetTimeOut(1, new Action(() =>
                {
                    // An exception while issuing the request shows the same retry alert as the
                    // failure callback, so the user can press dismiss again.
                    try
                    {
                        //3.通知后台下课
                        HttpRequest.SendClassStatus("CLOSE", new Action(() =>
                        {
                            //4.停止录制
                            HttpRequest.onlineRecordStop();
                            // Only after the CLOSE status succeeds and recording stop is requested
                            // is the client-side teardown queued through DispatcherManager at Send
                            // priority.
                            DispatcherManager.BeginInvoke(new Action(() =>
                            {
                                // When the launcher started the client, its window is shown again
                                // over the pipe before this process tears down.
                                if (Const.InvokeType == InvokeType.CreateByLauncher)
                                    PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage
                                    {
                                        Moudle = "MainWindow",
                                        Action = "ShowWindow"
                                    }));

                                //5.退出课堂, 登出SDK;反初始化TIC
                                try
                                {
                                    // The teardown is strictly nested. QuitClassroom's callback
                                    // starts Logout, whose callback starts UninitTIC, and ExecExit
                                    // is called from whichever of these callbacks ends the chain.
                                    SdkManager.QuitClassroom(new Action(() =>
                                    {
                                        SdkManager.Logout(new Action<int, int, string>((ticModule, errCode, errMsg) =>
                                        {
                                            // errCode 0 means logout succeeded and
                                            // uninitialization follows; any other code skips
                                            // uninitialization and exits directly.
                                            if (errCode == 0)
                                            {
                                                LogHelper.Info("登出成功");
                                                //反初始化,释放资源
                                                TICWrapper.UninitTIC(new TicWrapperCallback((ticMo, errorCode, errorMsg) =>
                                                {
                                                    if (errorCode == 0)
                                                    {
                                                        LogHelper.Info("反初始化成功");
                                                    }
                                                    else
                                                    {
                                                        LogHelper.Error(string.Format("反初始化失败 {0} {1}", errorCode, errorMsg));
                                                    }
                                                    // ExecExit runs whether uninitialization succeeded
                                                    // or failed; the result only changes what is logged.
                                                    ExecExit();
                                                }));
                                            }
                                            else
                                            {
                                                LogHelper.Error(string.Format("登出失败 {0} {1}", errCode, errMsg));
                                                ExecExit();
                                            }
                                        }));
                                    }));
                                }
                                catch
                                {

                                }
                            }), DispatcherPriority.Send);
                        }), new Action(() =>
                        {
                            // This is the failure callback of SendClassStatus. The IM notice and
                            // the whiteboard switch have already been sent, but no SDK teardown
                            // has started, so the alert asks the user to retry.
                            ShowAlert("当前网络波动，下课异常，请重新点击下课");
                        }));
                    }
                    catch
                    {
                        ShowAlert("当前网络波动，下课异常，请重新点击下课");
                    }
                }));
            });
            // endTime is read from Argument.Args and multiplied by 1000 before
            // TimeConversion.ToDateTime, so a value of 1,600 becomes 1,600,000.
            DateTime endTime = TimeConversion.ToDateTime(Convert.ToDouble(Argument.Args["endTime"]) * 1000);
            // It is compared against the local clock through DateTime.Now.
            if (DateTime.Now < endTime)
            {
                var info = new MessageBoxInfo
                {
                    MessageType = MessageType.Confirm,
                    ShowText = "提示！",
                    SubText = "下课时间未到，现在下课直播间关闭，所有老师学生都无法进入课堂，确定立即下课?",
                    Opcity = 0,
                    Width = 400,
                    Height = 200,
                    IsShowClose = false,
                    OkText = "继续上课",
                    CancelText = "立即下课",

                };
                // Button mapping: OkText "继续上课" is bound to the empty first action, so continuing
                // only closes the dialog. CancelText "立即下课" is bound to canClassDismiss as the
                // cancel action.
                windowManager.ShowDialog(new MessageViewModel(info, new Action(() =>
                {
                }), canClassDismiss));
            }
            //立即下课
            else
            {
                // At or after endTime no confirmation is asked and the sequence starts at once.
                canClassDismiss();
            }
        }
        #endregion

        #region 关闭程序

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="type"></param>
        public void CloseProgramAPP(string type)
        {
            LogHelper.Info("CloseProgram 关闭程序");
            // canClose is shared by every path below and is only ever run by a dialog button.
            var canClose = new Action(() =>
            {
                // The capture timer is disabled, made non-repeating, stopped and closed so no
                // further Elapsed tick is scheduled during teardown; a null timer is skipped.
                if (videoCaptureTimer != null)
                {
                    videoCaptureTimer.Enabled = false;
                    videoCaptureTimer.AutoReset = false;
                    videoCaptureTimer.Stop();
                    videoCaptureTimer.Close();
                }
                // The pending chat text is cleared before leaving.
                CommunicateViewModel.GetInstance().chatMsg = "";
                // Only the TEACHER role broadcasts leave and connection-close messages, revokes
                // mic connection and turns link-mic off on the server. Other roles go straight to
                // the pipe message and SDK teardown.
                if (Const.Role == "TEACHER")
                {
                    //解散课堂，发送IM消息退出课堂
                    IMManager.SendingLeaveRoomMsg();
                    //老师关闭聊天区域
                    IMManager.SendCloseAllConnectMsg();
                    CommunicateViewModel.GetInstance().RefreshConnectStatus();
                    //老师需要关闭上麦
                    UserActionManager.AllowMicConnectAction(1);
                    //发送IM消息,禁止联系老师上麦
                    IMManager.SendSwitchMultiConnectAllowanceMsg(false);
                    // The local flag is set to match the disallow message just broadcast, and
                    // toggleLinkMic(false) sends the same state to the server.
                    ConnectInfo.IsAllowConnect = false;
                    HttpRequest.toggleLinkMic(false);
                }

                // This is the same launcher pipe message as in dismissal, sent before the SDK
                // teardown starts.
                if (Const.InvokeType == InvokeType.CreateByLauncher)
                    PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage
                    {
                        Moudle = "MainWindow",
                        Action = "ShowWindow"
                    }));

                //退出课堂，登出SDK;反初始化TIC
                try { 

                    // The same nested quit, logout and uninit chain as in ClassDismiss, ending in
                    // ExecExit.
                    SdkManager.QuitClassroom(new Action(() =>
                    {
                        SdkManager.Logout(new Action<int, int, string>((ticModule, errCode, errMsg) =>
                        {
                            if (errCode == 0)
                            {
                                LogHelper.Info("登出成功");
                                //反初始化,释放资源
                                TICWrapper.UninitTIC(new TicWrapperCallback((ticMo, errorCode, errorMsg) =>
                                {
                                    if (errorCode == 0)
                                    {
                                        LogHelper.Info("反初始化成功");
                                    }
                                    else
                                    {
                                        LogHelper.Error(string.Format("反初始化失败 {0} {1}", errorCode, errorMsg));
                                    }
                                    ExecExit();
                                }));
                            }
                            else
                            {
                                LogHelper.Error(string.Format("登出失败 {0} {1}", errCode, errMsg));
                                ExecExit();
                            }
                        }));
                    }));
                
                } catch
                {

                }
            });
            // A null or empty type selects the ordinary close path, whose prompt differs before
            // and after the class end time; CloseProgram always takes this path.
            if (string.IsNullOrEmpty(type))
            {
                DateTime endTime = TimeConversion.ToDateTime(Convert.ToDouble(Argument.Args["endTime"]) * 1000);
                // At or after endTime, a dismissal prompt replaces the plain leave prompt.
                if (DateTime.Now >= endTime)
                {
                    var info2 = new MessageBoxInfo
                    {
                        MessageType = MessageType.Confirm,
                        ShowText = "提示！",
                        SubText = "下课时间到了，是否立即下课，结束直播?",
                        Opcity = 0,
                        Width = 400,
                        Height = 200,
                        OkText = "去下课",
                        CancelText = "暂时离开",
                    };
                    // OkText "去下课" is bound to the empty first action, so it only closes the
                    // dialog; "暂时离开" is the cancel action and runs canClose.
                    windowManager.ShowDialog(new MessageViewModel(info2, new Action(() =>
                    {
                    }), canClose));
                }
                else
                {
                    var info = new MessageBoxInfo
                    {
                        MessageType = MessageType.Confirm,
                        ShowText = "你确定要离开本次课程吗?",
                        Opcity = 0,
                        Width = 300,
                        Height = 200
                    };
                    // Before endTime, OK runs canClose and there is no cancel action.
                    windowManager.ShowDialog(new MessageViewModel(info, canClose, null));
                }

                
            }
            else
            {
                // A non-empty type closes the capture timer right away, before the user answers;
                // the fuller timer shutdown in canClose still runs if the user confirms.
                if (videoCaptureTimer != null)
                {
                    videoCaptureTimer.Close();
                }
                MessageBoxInfo Winfo = new MessageBoxInfo
                {
                    MessageType = MessageType.Confirm,
                    ShowText = "你确定要离开本次课程吗?",
                    Opcity = 0,
                    Width = 300,
                    Height = 200
                };
                // The same plain leave prompt is shown whatever the end time.
                windowManager.ShowDialog(new MessageViewModel(Winfo, canClose, null));
            }
        }



        public void CloseProgram()
        {
            LogHelper.Info("CloseProgram 关闭程序");
            // The empty type string selects the end-time-aware prompt in CloseProgramAPP.
            CloseProgramAPP("");
        }

        /// <summary>
        /// isDismiss decides whether the log uploader is started before the process is killed. The
        /// AllowUploadLog config can force it on but never off.
        /// </summary>
        public void ExecExit(bool isDismiss = false)
        {
            // Example: ExecExit() with AllowUploadLog true behaves as ExecExit(true); with it
            // false, the value passed in is kept.
            if (ConfigHelper.GetAppConfig("AllowUploadLog").ToBool())
            {
                isDismiss = true;
            }
            // All cleanup is marshalled to the dispatcher because this is reached from SDK
            // callbacks. Both branches end by closing the window and killing the CaltaTo process.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The local temporary audio, the XML file and the screenshot cache are
                    // removed, and the "Argument" ini section is deleted, before the window
                    // closes.
                    MediaPlayerHelper.DeleteAudioFile();
                    OralAssessmentAnalyzer.DeleteXMLFile();
                    ScreenshotUtils.DeleteCache();
                    CommunicateViewModel.GetInstance().chatMsg = "";
                    IniHelper.Ini_Del_Section("Argument");
                    CloseBrowser();
                    if (isDismiss)
                    {
                        // The uploader receives the teacher id, user id, token, production flag
                        // and SDK app id as one space-separated string of key:value pairs.
                        string arg = string.Format("tearcherId:{0} userId:{1} token:{2} isProduction:{3} sdkAppId:{4}", RoomInfo.TeacherId, RoomInfo.UserId, RoomInfo.Token, RoomInfo.IsProduction, RoomInfo.SdkAppId);
                        // StartProcess's result only decides whether IsManual is written; the
                        // window closes and the process is killed whether or not the uploader
                        // started.
                        if (ProcessManager.StartProcess("UploadLogNew.exe", arg, false, false))
                        {
                            //启动成功，标记为手动退出的话，下次进直播间时候会删除持久化文件
                            IniHelper.Ini_Write("Exit", "IsManual", "1");
                        }
                        CloseWindow("");
                        ProcessManager.KillProgress("CaltaTo");
                    }
                    else
                    {
                        CloseWindow("");
                        ProcessManager.KillProgress("CaltaTo");
                    }
                }
                catch (Exception e)
                {
                    // An exception at any step is logged, and the steps after it in the try block
                    // are skipped.
                    LogHelper.Error($"下课出错ExecExit->Exception:{e.ToString()}");
                }
                
            }), DispatcherPriority.Send);
        }

        #endregion

        #region 全局控件

        /// <summary>
        /// 显示遮罩以及loading
        /// </summary>
        public void ShowCover()
        {
            // The cover uses 0.7 opacity and has no actions. It is shown with ShowDialog, which
            // does not return until the cover window is closed.
            var info = new MessageBoxInfo
            {
                MessageType = MessageType.Cover,
                Opcity = 0.7,
            };
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                windowManager.ShowDialog(new MessageViewModel(info, null, null));
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// 显示警告框
        /// </summary>
        /// <param name="txt"></param>
        public void ShowAlert(string txt, Action okAction = null)
        {
            // Alerts have a fixed 382 by 156 size and are shown non-modally with ShowWindow, so
            // queuing the alert does not block the dispatcher.
            var info = new MessageBoxInfo
            {
                MessageType = MessageType.Alert,
                ShowText = txt,
                Opcity = 0,
                Width = 382,
                Height = 156

            };
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                windowManager.ShowWindow(new MessageViewModel(info, okAction, null));
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// 显示警告框
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="subText"></param>
        /// <param name="okAction"></param>
        public void ShowAlertWithSubText(string txt, string subText, Action okAction = null)
        {
            // Sizing and non-modal display match ShowAlert; the AlertWithSubText type carries the
            // extra SubText.
            var info = new MessageBoxInfo
            {
                MessageType = MessageType.AlertWithSubText,
                ShowText = txt,
                Opcity = 0,
                SubText = subText,
                Width = 382,
                Height = 156
            };
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                windowManager.ShowWindow(new MessageViewModel(info, okAction, null));
            }), DispatcherPriority.Send);
        }


        /// <summary>
        /// 展示考试确认弹窗
        /// </summary>
        /// <param name="messageViewModel"></param>
        public void ShowExamConfirm(MessageViewModel messageViewModel)
        {
            // The caller builds the view model; this method only queues a modal ShowDialog on the
            // dispatcher.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                windowManager.ShowDialog(messageViewModel);
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// 确认弹窗
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="action"></param>
        /// <param name="subText"></param>
        public void ShowConfirm(string txt, Action action, Action cancelAction = null, string subText = "",int Width = 300,string okText = "", string cancelText = "",bool isStop = false)
        {

            // Height is fixed at 200, while Width is chosen by the caller and defaults to 300.
            var info = new MessageBoxInfo
            {
                MessageType = MessageType.Confirm,
                ShowText = txt,
                Opcity = 0,
                Width = Width,
                Height = 200,
                SubText = subText,
            };
            // An empty string keeps MessageBoxInfo's default label, so a caller cannot set a blank
            // button text.
            if (okText != "")
            {
                info.OkText = okText;
            }
            if(cancelText != "")
            {
                info.CancelText = cancelText;
            }
            DispatcherManager.BeginInvoke(new Action(() =>
            {

                // isStop chooses a modal ShowDialog; otherwise the confirm is non-modal and other
                // windows stay usable.
                if (isStop)
                {
                    windowManager.ShowDialog(new MessageViewModel(info, action, cancelAction));
                }
                else {
                    windowManager.ShowWindow(new MessageViewModel(info, action, cancelAction));
                }
              
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// 显示toast
        /// </summary>
        /// <param name="txt"></param>
        public void ShowToast(string txt)
        {
            // Toasts are 450 wide and shown non-modally with no actions.
            var info = new MessageBoxInfo
            {
                MessageType = MessageType.Toast,
                ShowText = txt,
                Opcity = 0,
                Width = 450
            };
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                windowManager.ShowWindow(new MessageViewModel(info, null, null));
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// 使用异常toast
        /// </summary>
        /// <param name="txt"></param>
        public void ShowConnectToast(string txt)
        {
            MessageBoxInfo info = new MessageBoxInfo();
            info.MessageType = MessageType.Toast;
            info.ShowText = txt;
            info.Opcity = 0;
            LogHelper.Error(txt);
            DispatcherManager.BeginInvoke(new Action(() =>
            {
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// 显示可关闭的toast
        /// </summary>
        /// <param name="txt"></param>
        public void ShowCloseableToast(string txt, string title)
        {
            // The title labels the toast and is also the key for the duplicate check and for
            // CloseCloseableToast, which compare it with each open window's Title.
            var info = new MessageBoxInfo
            {
                MessageType = MessageType.CloseableToast,
                ShowText = txt,
                Width = 500,
                Opcity = 0,
                Title = title
            };
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                foreach (Window window in Application.Current.Windows)       //窗体遍历
                {
                    // The return exits the queued lambda, so ShowWindow is skipped when any open
                    // window already has this exact, case-sensitive title.
                    if (window.Title.Equals(title))
                    {
                        //已存在相同标题的窗口时不再重复显示
                        return;
                    }
                }
                windowManager.ShowWindow(new MessageViewModel(info, null, null));
            }), DispatcherPriority.Send);
        }

        public void CloseCloseableToast(string title)
        {
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                // Every open window whose Title matches exactly is closed, not only the first;
                // nothing happens when none matches.
                foreach (Window window in Application.Current.Windows)       //窗体遍历
                {
                    if (window.Title.Equals(title))
                    {
                        window.Close();
                    }
                }
            }), DispatcherPriority.Send);
        }
        #endregion

        public void OpenAnswerSheet()
        {
            // The answer sheet plugin opens as a modal dialog.
            windowManager.ShowDialog(new PluginViewModel());
        }
        #region 在线考试
        public void OpenExamPreview(ClassQuestion examination)
        {
            // The preview opens non-modally, with its view model obtained from GetInstance for the
            // given question.
            windowManager.ShowWindow(ExamPreviewViewModel.GetInstance(examination));
        }
        #endregion
    }
}
