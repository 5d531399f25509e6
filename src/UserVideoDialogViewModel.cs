/*
 * Backs the dialog for one user's video connection. It holds the user's name and id, a
 * network-quality value and whether to show a network error. CloseVideoConnect finds the member by
 * UserId in RoomInfo.MemberDictionary and moves their video connection to STOP and then to None.
 * It broadcasts over IM when STOP is applied and resets the member's display, end time and quality
 * when None is applied. UpdateNetworkQuality sets the quality and derives the error flag from it.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using System;
using System.Collections.Generic;

namespace CaltaTo.Pages
{
    public class UserVideoDialogViewModel : Stylet.Screen
    {
        public static new UserVideoDialogViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new UserVideoDialogViewModel();
                }
            }
            return _instance;
        }

        string userName;

        /// <summary>
        /// 老师是否可以移到顶层，遮住组合课件或观看状态判断
        /// </summary>
        public bool IsOverDisplay
        {
            get
            {
                // True only when the current role equals the TEACHER name; it is computed on each
                // read and raises no notification.
                return Const.Role == nameof(ConnectRole.TEACHER);
            }
        }

        /// <summary>
        /// 用户
        /// </summary>
        public string UserName
        {
            get => userName;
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

        string userId;

        public string UserId
        {
            get => userId;
            set
            {
                if (string.Equals(userId, value, StringComparison.Ordinal))
                {
                    return;
                }
                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }
        /// <summary>
        /// Starts at 1, the same value CloseVideoConnect restores.
        /// </summary>
        int networkQuality = 1;

        /// <summary>
        /// 监测保存网络质量(针对老师网速慢不看学生视频，后增加的私有对象)
        /// </summary>
        private int _NetworkQuality
        {
            get => networkQuality;
            set
            {
                if (networkQuality == value)
                {
                    return;
                }
                networkQuality = value;
                OnPropertyChanged(nameof(NetworkQuality));
                OnPropertyChanged("_NetworkQuality");
            }
        }

        /// <summary>
        /// 网络质量
        /// </summary>
        public int NetworkQuality
        {
            get => _NetworkQuality;
            set
            {
                // Compares through the getter, which reads the same networkQuality field.
                if (NetworkQuality == value)
                {
                    return;
                }
                _NetworkQuality = value;
                OnPropertyChanged(nameof(NetworkQuality));
            }
        }

        bool isShowNetError;

        /// <summary>
        /// 是否显示连接状态
        /// </summary>
        public bool IsShowNetError
        {
            get => isShowNetError;
            set
            {
                if (isShowNetError == value)
                {
                    return;
                }
                isShowNetError = value;
                OnPropertyChanged(nameof(IsShowNetError));
            }
        }

        #region 构造函数

        public UserVideoDialogViewModel()
        {
            _instance = this;
        }
        #endregion
        #region Instance

        private static UserVideoDialogViewModel _instance = null;

        private static object _Lock = new object();

        /// <summary>
        /// 关闭视频连接
        /// </summary>
        public void CloseVideoConnect()
        {
            // With no member for this UserId there is no connection state to change, so only the
            // view's dialog is closed.
            Member member = null;
            if (RoomInfo.MemberDictionary.ContainsKey(UserId))
                member = RoomInfo.MemberDictionary[UserId];
            if (member == null)
            {
                UserVideoDialogView.GetInstance().CloseVideoDialog();
                return;
            }
            // SetConnectStatus returns whether the status was applied, and the IM broadcast goes
            // out only then.
            if (ConnectInfo.SetConnectStatus(member, ConnectStatus.STOP, ConnectType.Video))
            {
                IMManager.SendConnectionBroadcastMsg(ConnectType.Video);
            }
            // The second transition to None clears the member's quality display, stamps the end
            // time, resets quality to 1 and closes the screen.
            if (ConnectInfo.SetConnectStatus(member, ConnectStatus.None, ConnectType.Video))
            {

                member.IsNetworkQualityDisplay = false;
                member.ConnectEndTime = DateTime.Now;
                UpdateNetworkQuality(1);
                //界面的一致性
                RequestClose();
            }

        }
        /// <summary>
        /// 根据数值更新网络信号量
        /// </summary>
        /// <param name="quality">网络质量</param>
        public void UpdateNetworkQuality(int quality)
        {
            NetworkQuality = quality;
            // The error flag is true only for the BAD, VERY_BAD and NONE values of ConnectNetwork;
            // any other value clears it.
            IsShowNetError = new List<int>() { (int)ConnectNetwork.BAD, (int)ConnectNetwork.VERY_BAD, (int)ConnectNetwork.NONE }.Contains(quality);
        }
        #endregion
    }
}
