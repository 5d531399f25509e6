/*
 * Backs one participant tile in a multi-person mic-connect session, holding the member's id,
 * display name, audio and video flags and connect status. Each setter raises a property-change
 * notification only when the stored value actually changes. The constructor copies the shared
 * mute-video mode and looks the member up in the room's member dictionary. Video on and off events
 * start or stop the remote view drawn into VideoPanelHwnd. Ending or closing a connection
 * schedules the tile's removal from the multi-connect view two seconds later.
 */
using System;
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;

namespace CaltaTo.Pages
{
    public class SingleConnectControlViewModel : Screen
    {
        #region 属性

        //用户userId
        private string userId;

        /// <summary>
        /// 用户userId
        /// </summary>
        public string UserId
        {
            get { return userId; }
            set
            {
                // Ordinal comparison is case-sensitive, so "Tom" replacing "tom" counts as a
                // change and raises a notification.
                if (string.Equals(userId, value, StringComparison.Ordinal))
                {
                    return;
                }

                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }

        //用户昵称
        private string userName;

        /// <summary>
        /// 用户昵称
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                if (string.Equals(userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        //音频是否开启
        private bool isAudioOn;

        /// <summary>
        /// 音频是否开启
        /// </summary>
        public bool IsAudioOn
        {
            get { return isAudioOn; }
            set
            {
                if (isAudioOn == value)
                {
                    return;
                }

                isAudioOn = value;
                OnPropertyChanged(nameof(IsAudioOn));
            }
        }

        //视频是否开启
        private bool isVideoOn;

        /// <summary>
        /// 视频是否开启
        /// </summary>
        public bool IsVideoOn
        {
            get { return isVideoOn; }
            set
            {
                if (isVideoOn == value)
                {
                    return;
                }

                isVideoOn = value;
                OnPropertyChanged(nameof(IsVideoOn));
            }
        }

        //是否处于静音模式
        private bool isMuteVideo;

        /// <summary>
        /// OnVideoOn reads this flag to decide whether incoming video is shown or stopped.
        /// </summary>
        public bool IsMuteVideo
        {
            get => isMuteVideo;
            set
            {
                if (isMuteVideo == value)
                {
                    return;
                }

                isMuteVideo = value;
                OnPropertyChanged(nameof(IsMuteVideo));
            }
        }

        //视频横幅panel绑定的窗口句柄
        private int videoPanelHwnd;

        /// <summary>
        /// OnVideoOn passes whatever handle is stored here at that moment to StartRemoteView, so
        /// the panel's handle should be assigned before video is reported on.
        /// </summary>
        public int VideoPanelHwnd
        {
            get => videoPanelHwnd;
            set
            {
                if (this.videoPanelHwnd == value)
                {
                    return;
                }

                this.videoPanelHwnd = value;
                OnPropertyChanged(nameof(VideoPanelHwnd));
            }
        }
        
        //连麦状态信息
        private ConnectStatus connectStatus;

        public ConnectStatus ConnectStatus
        {
            get { return connectStatus; }
            set
            {
                if (connectStatus == value)
                {
                    return;
                }

                connectStatus = value;
                OnPropertyChanged(nameof(ConnectStatus));
            }
        }

        //连麦成员信息
        private Member member;

        /// <summary>
        /// 连麦成员信息
        /// </summary>
        public Member Member
        {
            get { return member; }
            set
            {
                // The static object.Equals treats two nulls as equal, and otherwise uses Member's
                // own Equals, so reassigning an equal member raises no notification.
                if (Equals(member, value))
                {
                    return;
                }

                member = value;
                OnPropertyChanged(nameof(Member));
            }
        }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">用户Id</param>
        public SingleConnectControlViewModel(string userId)
        {
            // Copied once from the shared multi-connect instance when the tile is created, before
            // any video event can arrive.
            IsMuteVideo = MultiConnectViewModel.GetInstance().IsMuteVideo;

            UserId = userId;
            Member = RoomInfo.MemberDictionary[userId];
            // A null entry for this id falls back to a placeholder display name instead of reading
            // Name from a null member.
            if (Member == null)
            {
                UserName = "某同学";
            }
            else
            {
                UserName = Member.Name;
            }
        }

        /// <summary>
        /// 获取该成员视图对应的成员实体
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns></returns>
        public Member GetMember(string userId)
        {
            // Returns the member resolved in the constructor.
            return Member;
        }

        /// <summary>
        /// 更新用户信息（音频、视频状态；连麦状态）
        /// </summary>
        /// <param name="connectStatus"></param>
        public void UpdateConnectInfo(ConnectStatus connectStatus)
        {
            // Every status is stored for binding, but only Ended and Closed lead on to removing
            // the tile.
            this.ConnectStatus = connectStatus;

            if (connectStatus == ConnectStatus.Ended 
                || connectStatus == ConnectStatus.Closed)
            {
                //延迟两秒解除连麦（如果不延迟，过早解除连麦会导致改变状态的IM顺序不一致，从而影响最终体验）
                TimerHelper.SetTimeOut(2, () =>
                {
                    // Runs on the timer two seconds after the status arrives, reading UserId at
                    // that time.
                    MultiConnectView.GetInstance().RemoveConnectView(UserId, true);
                });
            }
        }

        /// <summary>
        /// 视频加载完成事件
        /// </summary>
        public void OnVideoOn()
        {
            // In mute-video mode the remote view is stopped rather than started, and IsVideoOn is
            // left as it was.
            if (IsMuteVideo)
            {
                // 如果是静音模式就关闭
                TICWrapper.StopRemoteView(UserId);
            }
            else
            {
                IsVideoOn = true;
                TICWrapper.StartRemoteView(UserId, VideoPanelHwnd);
            }
        }

        /// <summary>
        /// 视频关闭事件
        /// </summary>
        public void OnVideoOff()
        {
            // The flag is cleared before the SDK call, so the bound view updates even while the
            // stop is in progress.
            IsVideoOn = false;
            TICWrapper.StopRemoteView(UserId);
        }

        /// <summary>
        /// 音频加载完成事件
        /// </summary>
        public void OnAudioOn()
        {
            // Audio events only update the flag for binding; no SDK call is made here.
            IsAudioOn = true;
        }

        /// <summary>
        /// 音频关闭事件
        /// </summary>
        public void OnAudioOff()
        {
            IsAudioOn = false;
        }

        /// <summary>
        /// 关闭当前单个连麦
        /// </summary>
        public void CloseConnect()
        {
            // The member is first marked Ending. If that call returns false the method stops, so
            // no broadcast, status reset, button restore or removal happens. On success the order
            // is: broadcast, local status Closed, member status reset to None, button restored,
            // delayed removal, then the tab update.
            var result = ConnectInfo.SetConnectStatus(Member, ConnectStatus.Ending);
            if (result == false)
            {
                return;
            }
            
            //老师关闭学生连麦的图标
            IMManager.SendMultiConnectBroadcastMsg();

            //老师连麦关闭
            ConnectStatus = ConnectStatus.Closed;

            //接口传类型重置friend默认current  connectStatus
            ConnectInfo.SetConnectStatus(Member, ConnectStatus.None);

            //老师关闭学生连麦的按钮恢复
            UserActionManager.StopMicConnectInLinkSmallDialogAction(UserId);

            //延迟两秒解除连麦（如果不延迟，过早解除连麦会导致改变状态的IM顺序不一致，从而影响最终体验）
            TimerHelper.SetTimeOut(2, () =>
            {
                // This callback fires two seconds later, so the tab update that follows in this
                // method runs before the view is actually removed.
                MultiConnectView.GetInstance().RemoveConnectView(UserId, true);
            });

            // 更改成员在列表中的状态
            CommunicateViewModel.GetInstance().RemoveMemberFromTab(Member, MemberStatus.Connect);
        }
    }
}
