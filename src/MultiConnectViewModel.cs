/*
 * Holds the state of a window that shows several connection views, kept as one shared instance.
 * ConnectList maps a string id to the SingleConnectControlView shown for it, and IsOpen tracks
 * whether the window has loaded and not yet closed. On load the window runs OnLoadAction, which a
 * caller must set first. CloseWindow clears IsOpen before asking Stylet to close the screen.
 */
using System;
using System.Collections.Generic;

using CaltaTo.Utils.Logger;
using CaltaTo.BLL;
using Stylet;
using CaltaTo.Pages;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 联播视图模型（窗口）
    /// </summary>
    public class MultiConnectViewModel : Screen
    {
        /// <summary>
        /// The constructor also writes _instance, so GetInstance returns the most recently
        /// constructed object.
        /// </summary>
        private static MultiConnectViewModel _instance = null;
        private static object _Lock = new object();

        private Action _OnLoadAction;
        private bool _IsOpen;
        private bool _IsMuteVideoView;
        private bool _IsShowSwitchButton;

        public static MultiConnectViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new MultiConnectViewModel();
                }
            }
            return _instance;
        }

        /// <summary>
        /// 教室id-窗口
        /// </summary>
        private Dictionary<string, SingleConnectControlView> _connectListView = new Dictionary<string, SingleConnectControlView>();
        public Action OnLoadAction
        {
            get
            {
                return _OnLoadAction;
            }

            set
            {
                if (Object.Equals(_OnLoadAction, value))
                {
                    return;
                }
                _OnLoadAction = value;
                this.OnPropertyChanged("OnLoadAction");
            }
        }

        public bool IsOpen
        {
            get
            {
                return _IsOpen;
            }

            set
            {
                if (_IsOpen == value)
                {
                    return;
                }
                _IsOpen = value;
                this.OnPropertyChanged("IsOpen");
            }
        }

        /// <summary>
        /// Exposed as IsMuteVideo but stored in _IsMuteVideoView. The notification uses the public
        /// name.
        /// </summary>
        public bool IsMuteVideo
        {
            get
            {
                return _IsMuteVideoView;
            }

            set
            {
                if (_IsMuteVideoView == value)
                {
                    return;
                }
                _IsMuteVideoView = value;
                this.OnPropertyChanged("IsMuteVideo");
            }
        }

        public bool IsShowSwitchButton
        {
            get
            {
                return _IsShowSwitchButton;
            }

            set
            {
                if (_IsShowSwitchButton == value)
                {
                    return;
                }
                _IsShowSwitchButton = value;
                this.OnPropertyChanged("IsShowSwitchButton");
            }
        }

        /// <summary>
        /// Replacing the whole dictionary raises a change, but adding or removing entries does not,
        /// because Dictionary has no change events.
        /// </summary>
        public Dictionary<string, SingleConnectControlView> ConnectList
        {
            get
            {
                return _connectListView;
            }

            set
            {
                if (Object.Equals(ConnectList, value))
                {
                    return;
                }
                _connectListView = value;
                this.OnPropertyChanged("ConnectList");
            }
        }

        public MultiConnectViewModel()
        {
            _instance = this;
        }
        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void WindowLoaded(object sender, System.EventArgs e)
        {
            IsOpen = true;
            // Invoked without a null check, so OnLoadAction must be assigned before the window
            // loads. Otherwise a NullReferenceException follows, with IsOpen already true.
            OnLoadAction();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindow()
        {
            // IsOpen is cleared before RequestClose, so listeners see the window as closed by the
            // time the close is requested.
            IsOpen = false;
            RequestClose(null);
        }
    }
}
