/*
 * Holds the main view model's user-triggered actions: stepping back in the player or whiteboard,
 * switching custom video capture, opening help and settings, confirming a forced vote stop, and
 * leaving the class. Several actions notify the launcher process through pipe messages, and most
 * of those are sent only when the launcher started this client. GetWindowCapture copies a window's
 * pixels through GDI into a managed image and saves it to disk. CloseBrowser either ends the
 * browser process or closes specific browser windows, depending on how the client was started.
 */
using CaltaTo.Model;
using System;
using System.Collections.Generic;
using Stylet;
using System.Runtime.InteropServices;
using CaltaTo.Utils.Logger;
using CaltaTo.BLL;
using CaltaTo.Utils;
using System.Drawing;
using System.Timers;
using System.Windows;
using System.Windows.Interop;

namespace CaltaTo.Pages
{
    #region MainViewModel
    /// <summary>
    /// MainViewModel
    /// </summary>
    public partial class MainViewModel : Conductor<IScreen>
    {
        #region 导出图片自动标注信息

        /// <summary>
        /// Win32 GDI entry points that GetWindowCapture uses to copy a window's pixels into an
        /// off-screen bitmap.
        /// </summary>
        public class GDI32
        {
            public const int SRCCOPY = 0x00CC0020; /* dest = source                   */
            /// <summary>
            /// When combined with SRCCOPY in BitBlt, layered windows drawn over the source window
            /// are included in the copy.
            /// </summary>
            public const int CAPTUREBLT = 0x40000000;

            [DllImport("gdi32.dll")]
            public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest,
                int nWidth, int nHeight, IntPtr hObjectSource,
                int nXSrc, int nYSrc, int dwRop);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth,
                int nHeight);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteDC(IntPtr hDC);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteObject(IntPtr hObject);

            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        }

        #endregion
        #region 单例
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static MainViewModel instance = null;
        private static object _Lock = new object();
        #endregion

        /// <summary>
        /// 结束屏幕捕捉
        /// </summary>
        public void OnScreenCaptureStoped(List<KeyValue> retList)
        {
            SdkManager.OnStopScreenCaptureStoped.Execute();
        }

        /// <summary>
        /// 帮助
        /// </summary>
        public void Help()
        {
            VersionInformation VersionInformation = new VersionInformation();
            VersionInformation.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            VersionInformation.Show();
            // Show is non-modal, so the version window and the whiteboard both appear without
            // waiting for the user.
            WhiteBoardView.GetInstance().ShowWhiteBoard();
        }

        /// <summary>
        /// 左侧按钮？
        /// </summary>
        public void LeftAction()
        {
            // Assistants cannot step back. If the pocket player's file is a video, the player
            // seeks backward and the selected whiteboard is not checked at all.
            if (Const.Role == "ASSISTANT") return;
            if (PocketPlayerManager.File.Type == (long)PocketPlayMediaType.Video)
            {
                PocketPlayerManager.Backward();
                return;
            }
            // The selected item and its Whiteboard must be non-null here. Courseware and image
            // boards go back one page, video boards seek backward, and any other type does
            // nothing.
            switch (WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type)
            {
                case WhiteboardType.Courseware:
                case WhiteboardType.Image:
                    WhiteBoardViewModel.GetInstance(null).GoToLastPage();
                    break;
                case WhiteboardType.Video:
                    PocketPlayerManager.Backward();
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// 启用自定义视频
        /// </summary>
        public void EnableCustomVideoCapture(bool isEnableCustomVideoCapture)
        {
            // The SDK switch happens first in both branches. The timer only feeds frames and does
            // not change capture mode itself.
            SdkManager.EnableCustomVideoCapture(isEnableCustomVideoCapture);
            if (isEnableCustomVideoCapture)
            {
                if (videoCaptureTimer == null)
                {
                    // A 100 ms interval gives about ten SetLiveFrame calls per second. The handler
                    // is attached only when the timer is first created, so enabling again does not
                    // add duplicate handlers. Elapsed runs on a thread-pool thread.
                    videoCaptureTimer = new Timer(100);
                    videoCaptureTimer.Elapsed += (sender, e) => { SdkManager.SetLiveFrame(); };
                }
                // Starting is deferred through TimerHelper.SetTimeOut. A timer that is already
                // running is not scheduled again.
                if (!videoCaptureTimer.Enabled)
                    TimerHelper.SetTimeOut(4, () => videoCaptureTimer.Enabled = true);
            }
            else
            {
                // Stop keeps the timer and its handler for reuse. The null check covers disabling
                // before capture was ever enabled.
                videoCaptureTimer?.Stop();
            }
        }

        /// <summary>
        /// 设置
        /// </summary>
        public void OpenSetting()
        {
            // Setting Topmost on and then off brings the settings window to the front without
            // pinning it above other windows.
            SettingInfoView.GetInstance().Topmost = true;
            SettingInfoView.GetInstance().Topmost = false;
            windowManager.ShowWindow(SettingInfoViewModel.GetInstance());
        }

        /// <summary>
        /// 已有题目作答中
        /// </summary>
        public void StopTopicAnswer(string serialNum, string txt)
        {
            ShowAlert("已有题目作答中，请稍后重试");
        }
        /// <summary>
        /// 停止投票
        /// </summary>
        public void StopVote(string voteId, string txt)
        {
            string _text = "当前已有投票进行中，是否强制结束？";

            // The vote is stopped only after the user confirms. A failed request shows the
            // response's errorInfo entry, read dynamically, and success shows nothing.
            ShowConfirm(_text, () =>
            {
                HttpRequest.StopVote((isSucc, retData) =>
                {
                    if (!isSucc)
                    {
                        GetInstance().ShowAlert(((dynamic)retData)["errorInfo"]);
                    }
                }, voteId);
            });
        }

        /// <summary>
        /// 返回课程列表
        /// </summary>
        public void BackToCourseList()
        {
            LogHelper.Info("BackToCourseList 返回列表");
            // Order matters: the chat draft is cleared and a teacher sends the leave-room message
            // before the launcher is asked to show its window.
            CommunicateViewModel.GetInstance().chatMsg = string.Empty;
            if (Const.Role == "TEACHER") IMManager.SendingLeaveRoomMsg();
            // Unlike the Hide and Enter actions below, this message is sent whatever the invoke
            // type.
            PipeInfo.LivingRoomClient.SendMessage(new PipeMessage
            {
                Moudle = "MainWindow",
                Action = "ShowWindow"
            }.Serialize());

            // Exit is scheduled before quitting the classroom. Because any exception from
            // QuitClassroom is swallowed, the scheduled exit still runs.
            TimerHelper.SetTimeOut(1, () => ExecExit(false));
            try { SdkManager.QuitClassroom(() => { }); } catch { }

        }

        /// <summary>
        /// 隐藏启动页
        /// </summary>
        public void HideLauncherWindow()
        {
            // Only the launcher listens for these pipe messages; when it didn't start the client,
            // nothing is sent.
            if (Const.InvokeType == InvokeType.CreateByLauncher)
            {
                PipeInfo.LivingRoomClient.SendMessage(new PipeMessage { Moudle = "MainWindow", Action = "HideWindow" }.Serialize());
            }
        }
        /// <summary>
        /// 隐藏正在加载
        /// </summary>
        public void HideLauncherCover()
        {
            if (Const.InvokeType == InvokeType.CreateByLauncher)
            {
                PipeInfo.LivingRoomClient.SendMessage(new PipeMessage { Moudle = "MainWindow", Action = "HideCover" }.Serialize());
            }
        }

        /// <summary>
        /// 进入直播间
        /// </summary>
        public void EnterRoom()
        {
            // Only the launcher is told; no room state changes in this method.
            if (Const.InvokeType == InvokeType.CreateByLauncher)
            {
                PipeInfo.LivingRoomClient.SendMessage(new PipeMessage { Moudle = "MainWindow", Action = "EnterRoom" }.Serialize());
            }
        }

        #region 异常自动保存上课录屏及标注信息
        public void GetScreenCapture()
        {
            // Passes the main window's Win32 handle so the capture covers only that window.
            GetWindowCapture(new WindowInteropHelper(MainView.GetInstance()).Handle);
        }
        public static Image GetWindowCapture(IntPtr handle)
        {

            // A window DC spans the whole window, including borders and title bar, which matches
            // the size GetWindowRect reports.
            IntPtr hscrdc = SystemUser32.GetWindowDC(handle);
            //获得桌面DC
            SystemUser32.ShowWindow(hscrdc, 1);
            SystemUser32.RECT wndRect = new SystemUser32.RECT();
            SystemUser32.GetWindowRect(handle, ref wndRect);
            // For example, a rectangle with left 100 and right 1380 gives a width of 1280. The
            // height is derived from top and bottom in the same way.
            int width = wndRect.right - wndRect.left;
            int height = wndRect.bottom - wndRect.top;
            // The memory DC and bitmap must be compatible with the window DC so BitBlt can copy
            // pixels between them unchanged.
            IntPtr hmemdc = GDI32.CreateCompatibleDC(hscrdc);
            //创建一个与桌面DC兼容的DC
            IntPtr hbitmap = GDI32.CreateCompatibleBitmap(hscrdc, width, height);
            //创建一个与桌面DC兼容的Bitmap
            IntPtr holdbmp = GDI32.SelectObject(hmemdc, hbitmap);
            //把Bitmap选入DC
            GDI32.BitBlt(hmemdc, 0, 0, width, height, hscrdc, 0, 0, GDI32.SRCCOPY | GDI32.CAPTUREBLT);
            //把当前桌面DC的图象Copy到内存DC中去
            GDI32.SelectObject(hmemdc, holdbmp);
            GDI32.DeleteDC(hmemdc);
            SystemUser32.ReleaseDC(handle, hscrdc);
            //释放DC
            Image img = Bitmap.FromHbitmap(hbitmap);
            GDI32.DeleteObject(hbitmap);
            // A relative path resolves against the current working directory, and each capture
            // overwrites the previous file.
            img.Save("ssss.png");
            return img;
        }

        #endregion
        #region 多开时关闭浏览器
        public void CloseBrowser()
        {
            // Unless the launcher started the client, the whole browser process is ended; otherwise
            // only windows with these exact titles are closed.
            if (Const.InvokeType != InvokeType.CreateByLauncher)
                BrowserClientManager.KillProcess();
            else
            {
                // Each title must match the browser window's caption exactly.
                BrowserClientManager.CloseWindow("智学网校-点名详情");
                BrowserClientManager.CloseWindow("daldenix-小班PK");
                BrowserClientManager.CloseWindow("daldenix-测试");
                BrowserClientManager.CloseWindow("智学网校-试卷");
                BrowserClientManager.CloseWindow("智学网校-投票");
            }
        }

        #endregion
    }
    #endregion
}
