/*
 * Window that shows one SingleConnectControlView tile per co-streaming user, kept in ConnectList
 * keyed by user id and laid out in rows of five. SetConnectView adds a tile and RemoveConnectView
 * removes one, and each call resizes the window and refreshes the camera-switch button. Removing
 * the last tile ends the session: it undoes a global video mute, sends the close-all message and
 * closes the window through the view model. Per-user video and audio calls look up the tile's view
 * model and skip users without a tile. Closing from the button asks for confirmation. The
 * closeMethod flag keeps Window_Closing from running the same teardown while that confirmation
 * flow is active.
 */
#pragma warning disable CS0067,CS0108,CS1591,CS8123

namespace CaltaTo.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using CaltaTo.BLL;
    using CaltaTo.Model;
    using CaltaTo.Utils.Logger;
    using Stylet;

    /// <summary>
    /// MultiConnectView
    /// </summary>
    public partial class MultiConnectView
    {
        private static MultiConnectView _instance = null;
        /// <summary>
        /// This is true from a close-button click until its confirm or cancel callback runs. While
        /// true, Window_Closing skips its teardown.
        /// </summary>
        private static bool closeMethod = false;
        private static object _Lock = new object();
        public static MultiConnectView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MultiConnectView();
                }
            }

            return _instance;
        }
        /// <summary>
        /// Once the user has dragged the window, ResizeWindow stops re-centering it.
        /// </summary>
        private bool IsDraged { get; set; }
        /// <summary>
        /// 输出控件集合
        /// </summary>
        public Dictionary<string, SingleConnectControlView> ConnectList { get; set; } = new Dictionary<string, SingleConnectControlView>();
        /// <summary>
        /// MultiConnectView
        /// </summary>
        public MultiConnectView()
        {
            this.InitializeComponent();
            _instance = this;
            this.Topmost = true;
        }

        /// <summary>
        /// 设置连麦视图
        /// </summary>
        public void SetConnectView(string userId)
        {
            // A user who already has a tile is ignored, so repeated calls are harmless.
            if (!this.ConnectList.ContainsKey(userId))
            {
                SingleConnectControlView connectView = new SingleConnectControlView(userId);
                // The tile is 215 wide. ResizeWindow allows 220 per tile across.
                connectView.Height = 200;
                connectView.Width = 215;

                this.ConnectList.Add(userId, connectView);
                // The size is computed from ConnectList, which already counts the new tile.
                ResizeWindow();
                this.ConnectPanel.Children.Add(connectView);

                UpdateSwitchButtonDisplay();
            }
        }

        /// <summary>
        /// 移除连麦视图
        /// </summary>
        public void RemoveConnectView(string userId, bool isNeedDispatch = true)
        {
            // This wraps the removal so it can run either on the UI dispatcher or inline.
            Action action = () =>
            {
                if (!this.ConnectList.ContainsKey(userId))
                {
                    return;
                }

                SingleConnectControlView connectView = this.ConnectList[userId];
                this.ConnectList.Remove(userId);
                this.ResizeWindow();
                this.ConnectPanel.Children.Remove(connectView);

                // Users missing from the member dictionary lose their tile without any end time or
                // tab change.
                Member member = RoomInfo.MemberDictionary.GetMember(userId);
                if (member != null)
                {
                    member.ConnectEndTime = DateTime.Now;
                    //加入到旧成员列表
                    CommunicateViewModel.GetInstance().RemoveMemberFromTab(member, MemberStatus.Connecting);
                }

                // The last tile is gone, so the whole co-streaming session is wound down.
                if (this.ConnectList.Count == 0)
                {
                    MultiConnectViewModel model = this.DataContext as MultiConnectViewModel;
                    if (model == null)
                    {
                        return;
                    }

                    model.IsOpen = false;
                    // If video is globally muted, MuteVideo toggles it back to unmuted before the
                    // window closes.
                    if ((this.DataContext as MultiConnectViewModel).IsMuteVideo)
                    {
                        this.MuteVideo();
                    }

                    IMManager.SendCloseAllConnectMsg();
                    model.RequestClose();
                }

                UpdateSwitchButtonDisplay();
            };
            // The close paths pass false so all removals finish before they refresh status and
            // close. The last removal in their loop also runs the Count == 0 branch above.
            if (isNeedDispatch)
            {
                DispatcherManager.BeginInvoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// 显示隐藏切换摄像头按钮
        /// </summary>
        public void UpdateSwitchButtonDisplay()
        {
            (this.DataContext as MultiConnectViewModel).IsShowSwitchButton = false;
            // The button shows if at least one connected member uses a video connection.
            foreach (var keyValue in ConnectList)
            {
                if (RoomInfo.MemberDictionary.GetMember(keyValue.Key)?.ConnectType == Model.ConnectType.Video)
                {
                    (this.DataContext as MultiConnectViewModel).IsShowSwitchButton = true;
                }
            }
        }

        /// <summary>
        /// 获取连麦视图
        /// </summary>
        /// <param name="userId">连麦用户userId</param>
        /// <returns></returns>
        public SingleConnectControlViewModel GetConnectView(string userId)
        {
            // Unknown users yield null, which VideoOn, AudioOn and AudioOff skip.
            if (!ConnectList.ContainsKey(userId))
            {
                return null;
            }

            return (!ConnectList.ContainsKey(userId) ? null : ConnectList[userId].DataContext as SingleConnectControlViewModel);
        }

        /// <summary>
        /// 更新连麦信息
        /// </summary>
        /// <param name="userId">连主播userId</param>
        /// <param name="connectStatus">连麦状态</param>
        public void UpdateConnecInfo(string userId, ConnectStatus connectStatus)
        {
            // The tile is looked up when the dispatched action runs, so a user removed in between
            // is ignored.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                if (!ConnectList.ContainsKey(userId))
                {
                    return;
                }
                (ConnectList[userId].DataContext as SingleConnectControlViewModel).UpdateConnectInfo(connectStatus);
            }));
        }

        /// <summary>
        /// 打开摄像头
        /// </summary>
        /// <param name="userId">连主播userId</param>
        public void VideoOn(string userId)
        {
            GetConnectView(userId)?.OnVideoOn();
        }

        /// <summary>
        /// 关闭摄像头
        /// </summary>
        /// <param name="userId">连主播userId</param>
        public void VideoOff(string userId)
        {
            // A null result for an unknown user, or any error from OnVideoOff, is swallowed here.
            try
            {
                GetConnectView(userId).OnVideoOff();
            }
            catch { }
        }

        /// <summary>
        /// 打开麦克风
        /// </summary>
        /// <param name="userId">连主播userId</param>
        public void AudioOn(string userId)
        {
            GetConnectView(userId)?.OnAudioOn();
        }

        /// <summary>
        /// 关闭麦克风
        /// </summary>
        /// <param name="userId">连主播userId</param>
        public void AudioOff(string userId)
        {
            var model = this.GetConnectView(userId);
            if (model != null)
            {
                model.OnAudioOff();
            }
        }

        public void ResizeWindow()
        {
            // Examples: 0–1 tiles give 215×310, 3 tiles give 660×310, 7 give 1100×510 and 12 give
            // 1100×710. More than 15 tiles leaves the size unchanged.
            int height = 310;
            int width = 215;

            if (this.ConnectList.Count <= 1)
            {
                this.Width = width;
                this.Height = height;
            } else if (this.ConnectList.Count <= 5)
            {
                this.Width = this.ConnectList.Count * 220;
                this.Height = height;
            }
            else if (ConnectList.Count > 5 && ConnectList.Count <= 10)
            {
                this.Width = 1100;
                this.Height = height + 200;
            }
            else if ( ConnectList.Count > 10 && ConnectList.Count <= 15)
            {
                this.Width = 1100;
                this.Height = height + 400;
            }

            if (!IsDraged)
            {
                // ActualHeight and ActualWidth are layout results, so they can still hold the
                // previous size until the next layout pass.
                this.Top = (SystemInformation.WorkingArea.Height - this.ActualHeight) / 2;
                this.Left = (SystemInformation.WorkingArea.Width - this.ActualWidth) / 2;
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MuteVideoClick(object sender, RoutedEventArgs e)
        {
            MuteVideo();
        }

        /// <summary>
        /// 全部静音/开启主播视频
        /// </summary>
        public void MuteVideo()
        {
            // This toggles the global state. When muted, every tile's flag is cleared, video-type
            // connectors get their video back, and action 1 is reported. When unmuted, the reverse
            // happens with action 0.
            bool isMute = (this.DataContext as MultiConnectViewModel).IsMuteVideo;
            if (isMute)
            {
                foreach (var kvp in this.ConnectList)
                {
                    Member connector = RoomInfo.MemberDictionary.GetMember(kvp.Key);
                    SingleConnectControlViewModel con = kvp.Value.DataContext as SingleConnectControlViewModel;
                    con.IsMuteVideo = false;
                    if (connector.ConnectType == Model.ConnectType.Video)
                    {
                        con.OnVideoOn();
                    }
                }
                UserActionManager.SwitchMicConnectTypeAction(1);
            }
            else
            {
                foreach (var kvp in this.ConnectList)
                {
                    Member connector = RoomInfo.MemberDictionary.GetMember(kvp.Key);
                    SingleConnectControlViewModel con = kvp.Value.DataContext as SingleConnectControlViewModel;
                    con.IsMuteVideo = true;
                    if (connector.ConnectType == Model.ConnectType.Video)
                    {
                        con.OnVideoOff();
                    }
                }
                UserActionManager.SwitchMicConnectTypeAction(0);
            }
            (this.DataContext as MultiConnectViewModel).IsMuteVideo = !isMute;
        }
        
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            closeMethod = true;
            // The confirm and cancel callbacks both reset closeMethod.
            MainViewModel.GetInstance().ShowConfirm("断开所有连麦吗？", () =>
            {
                MultiConnectViewModel model = this.DataContext as MultiConnectViewModel;
                model.IsOpen = false;
                if (model.IsMuteVideo)
                {
                    this.MuteVideo();
                }

                // ToArray takes a snapshot, because RemoveConnectView deletes from ConnectList,
                // and removing entries while enumerating a Dictionary throws.
                foreach (var connect in ConnectList.ToArray())
                {
                    this.RemoveConnectView(connect.Key, false);
                }

                CommunicateViewModel.GetInstance().RefreshConnectStatus();
                model.RequestClose();

                
                // Every connection is stopped only after the tiles and window have been torn down.
                UserActionManager.StopAllMicConnectAction();

                closeMethod = false;
            }, () =>
            {
                closeMethod = false;
            });
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove blocks until the mouse button is released.
            IsDraged = true;
            this.DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The button's confirm flow is already handling the teardown.
            if (closeMethod)
            {
                return ;
            }


            // This repeats the confirmed-close teardown without a prompt and without
            // StopAllMicConnectAction.
            MultiConnectViewModel model = this.DataContext as MultiConnectViewModel;
            model.IsOpen = false;
            if (model.IsMuteVideo)
            {
                this.MuteVideo();
            }

            foreach (var connect in ConnectList.ToArray())
            {
                this.RemoveConnectView(connect.Key, false);
            }

            CommunicateViewModel.GetInstance().RefreshConnectStatus();
            model.RequestClose();
        }
    }
}
