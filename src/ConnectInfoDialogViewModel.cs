/*
 * Drives a connection-request dialog for one member. Callers fetch the shared instance and chain
 * SetConnectUserInfo, SetConnectInfoType and SetClicAction, and the view calls ExecClick. The info
 * type sets the behaviour: INVITE starts a one-second timer that times the invitation out after 15
 * ticks, REJECT closes the dialog after a delay, and CONNECTING closes it at once. ExecClick
 * updates the member's status through ConnectInfo, broadcasts through IMManager when that
 * succeeds, then runs the stored action. SetConnectUserInfo must come first, because the timer and
 * ExecClick read Member.
 */
#region using

using System;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;

#endregion

namespace CaltaTo.Pages
{
    /// <summary>
    /// Derives from Stylet's Screen, which supplies the RequestClose and OnPropertyChanged calls
    /// used throughout.
    /// </summary>
    public class ConnectInfoDialogViewModel : Screen
    {
        /// <summary>
        /// 单例字段
        /// </summary>
        private static ConnectInfoDialogViewModel _instance = null;

        /// <summary>
        /// Guards only the creation step in GetInstance.
        /// </summary>
        private static readonly object _Lock = new object();

        /// <summary>
        /// 获取实例
        /// </summary>
        public static ConnectInfoDialogViewModel GetInstance()
        {
            // An existing instance is returned as is, and the lock is entered only when none
            // exists yet.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ConnectInfoDialogViewModel();
                }
            }
            return _instance;
        }

        /// <summary>
        /// 定时器
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// 构造函数
        /// </summary>

        public ConnectInfoDialogViewModel()
        {
            // Any construction, including one made outside GetInstance, replaces the shared
            // instance that GetInstance and the chained setters return.
            _instance = this;
        }

        /// <summary>
        /// Seconds elapsed in the current invitation, counted up from 0 by the timer.
        /// </summary>
        private int remainTime;

        public int RemainTime
        {
            get => remainTime;
            set
            {
                // Setting the same value raises no PropertyChanged, and the setters below follow
                // the same pattern.
                if (remainTime == value)
                {
                    return;
                }
                remainTime = value;
                this.OnPropertyChanged(nameof(RemainTime));
            }
        }

        /// <summary>
        /// 申请连线的用户
        /// </summary>
        private Member member;

        public Member Member
        {
            get => member;
            set
            {
                if (Equals(member, value))
                {
                    return;
                }
                member = value;
                this.OnPropertyChanged(nameof(Member));
            }
        }

        /// <summary>
        /// 申请连线的人名
        /// </summary>
        private string userName;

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
                this.OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// 申请连线的ID
        /// </summary>
        private string userId;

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
                this.OnPropertyChanged(nameof(UserId));
            }
        }

        private ConnectType connectType;

        /// <summary>
        /// 确认连接的类型
        /// </summary>
        public ConnectType ConnectType
        {
            get => connectType;
            set
            {
                if (connectType == value)
                {
                    return;
                }
                connectType = value;
                this.OnPropertyChanged(nameof(ConnectType));
            }
        }

        /// <summary>
        /// 连线信息类型
        /// </summary>
        private ConnectInfoType connectInfoType;

        public ConnectInfoType ConnectInfoType
        {
            get => connectInfoType;
            set
            {
                if (connectInfoType == value)
                {
                    return;
                }
                connectInfoType = value;
                this.OnPropertyChanged(nameof(ConnectInfoType));
            }
        }

        /// <summary>
        /// 弹框后的相应样式方法
        /// </summary>
        private Action clickAction;

        public Action ClickAction
        {
            get => clickAction;
            set
            {
                if (Equals(clickAction, value))
                {
                    return;
                }
                clickAction = value;
                this.OnPropertyChanged(nameof(ClickAction));
            }
        }

        /// <summary>
        /// 设置连线的用户信息
        /// </summary>
        /// <param name="member">申请连线的用户</param>
        public ConnectInfoDialogViewModel SetConnectUserInfo(Member member)
        {
            // Copies the member's ID, Name and ConnectType into bindable properties. It returns
            // the shared instance so calls can be chained.
            UserId = member.ID;
            UserName = member.Name;
            ConnectType = member.ConnectType;
            Member = member;

            return _instance;
        }

        /// <summary>
        /// 设置连线的信息类型
        /// </summary>
        public ConnectInfoDialogViewModel SetConnectInfoType(ConnectInfoType connectInfoType)
        {
            this.ConnectInfoType = connectInfoType;
            if (this.ConnectInfoType == ConnectInfoType.CONNECTING)
            {
                // A CONNECTING dialog is closed as soon as it is set.
                this.Close();
            }

            if (this.ConnectInfoType == ConnectInfoType.INVITE)
            {
                try
                {
                    // Stops the previous timer and swaps in a new one, so the handler attached to
                    // the old timer cannot keep counting. Any exception from stopping is ignored.
                    timer.Stop();
                    timer = new System.Timers.Timer();
                }
                catch
                {
                }

                RemainTime = 0;
                // Each Elapsed event then adds one second to a count restarted at 0.
                timer.Interval = 1000;

                timer.Elapsed += (s, e) =>
                {
                    RemainTime += 1;
                    // When another call has changed the type away from INVITE, the timer stops
                    // itself at its next tick.
                    if (this.ConnectInfoType != ConnectInfoType.INVITE)
                    {
                        timer.Stop();
                        timer.Dispose();
                    }

                    //15秒连接超时,前提是用户端不弹框
                    if (RemainTime >= 15)
                    {
                        // Example: ticks at 1 s, 2 s and so on until the fifteenth, which brings
                        // RemainTime to 15. The dialog becomes BUSY, the member's status returns
                        // to None, and a broadcast goes out only if that reset succeeded.
                        this.ConnectInfoType = ConnectInfoType.BUSY;

                        if (ConnectInfo.SetConnectStatus(Member, ConnectStatus.None, Member.ConnectType))
                        {
                            IMManager.SendConnectionBroadcastMsg(Member.ConnectType);
                        }

                        timer.Stop();
                        timer.Dispose();
                    }
                };
                // Enabling the timer starts the ticks.
                timer.Enabled = true;
            }

            if (this.ConnectInfoType == ConnectInfoType.REJECT)
            {
                // After TimerHelper's delay of 2, RequestClose is queued on DispatcherManager at
                // Normal priority rather than called directly from the timeout callback.
                TimerHelper.SetTimeOut(2, () =>
                {
                    DispatcherManager.BeginInvoke(() => { this.RequestClose(); }, DispatcherPriority.Normal);
                });
            }

            return _instance;
        }

        /// <summary>
        /// 点击按钮时，执行该用户丢进来的功能
        /// </summary>
        public ConnectInfoDialogViewModel SetClicAction(Action action)
        {
            // Stored here and run at the end of every ExecClick.
            ClickAction = action;

            return _instance;
        }

        /// <summary>
        /// 执行点击功能
        /// </summary>
        public void ExecClick()
        {
            // Types with no case here, such as REJECT, change no status but still reach the click
            // action.
            switch (ConnectInfoType)
            {
                //如果是邀请
                case ConnectInfoType.INVITE:
                    {
                        //设置连线状态
                        if (ConnectInfo.SetConnectStatus(Member, ConnectStatus.None, Member.ConnectType))
                        {
                            //发送广播消息
                            IMManager.SendConnectionBroadcastMsg(Member.ConnectType);
                            // Cancelling an invitation resets the status to None, stops the
                            // countdown and closes the dialog, but only when the status update
                            // succeeded.
                            timer.Stop();
                            GetInstance().Close();
                        }
                    }
                    break;

                //如果是连接中
                case ConnectInfoType.CONNECTING:
                    {
                        //设置连线状态
                        if (ConnectInfo.SetConnectStatus(Member, ConnectStatus.CONNECTED, ConnectType))
                        {
                            IMManager.SendConnectionBroadcastMsg(ConnectType);
                            // After a connection is confirmed, the page holding the communicate
                            // view's NormalStudentList is refreshed.
                            MemberOperation.RefreshCurrentPage(CommunicateViewModel.GetInstance().NormalStudentList);
                        }
                    }
                    break;

                //如果是忙碌状态
                case ConnectInfoType.BUSY:
                    {
                        //设置连线状态
                        if (ConnectInfo.SetConnectStatus(Member, ConnectStatus.BUSY, ConnectType))
                        {
                            IMManager.SendConnectionBroadcastMsg(ConnectType);

                            //并重新呼叫该用户
                            GetInstance().SetConnectUserInfo(Member).SetConnectInfoType(ConnectInfoType.INVITE);
                        }
                    }
                    break;

                //如果是确定
                case ConnectInfoType.ALLOWING:
                    {
                        // Unlike the INVITE case, this resets the status without sending a
                        // broadcast.
                        if (ConnectInfo.SetConnectStatus(Member, ConnectStatus.None, Member.ConnectType))
                        {
                            GetInstance().Close();
                        }
                    }
                    break;
            }

            // Runs whether or not the status update above succeeded.
            ClickAction.Execute();
        }

        /// <summary>
        /// 关闭弹框
        /// </summary>
        public void Close()
        {
            try
            {
                // Any exception from RequestClose is swallowed, so Close can be called whatever
                // state the dialog is in.
                this.RequestClose();
            }
            catch
            {
            }
        }
    }
}
