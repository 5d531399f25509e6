using System;
using Stylet;

namespace CaltaTo.Model
{
    /// <summary>
    /// A user of the room as the member lists show it.
    /// </summary>
    public class Member : PropertyChangedBase
    {
        public string ID { get; set; }

        private string name;
        public string Name
        {
            get { return name; }
            set { if (name != value) { name = value; NotifyOfPropertyChange(); } }
        }

        public MemberRoles Role { get; set; }
        public MemberType MemberType { get; set; }
        /// <summary>Device the user joined from, in lower case ("pc", "h5", "share", ...).</summary>
        public string Plat { get; set; }
        /// <summary>One of the MemberTagType values.</summary>
        public string Tag { get; set; }

        private MemberStatus status;
        public MemberStatus Status
        {
            get { return status; }
            set { if (status != value) { status = value; NotifyOfPropertyChange(); } }
        }

        private ConnectStatus connectStatus;
        public ConnectStatus ConnectStatus
        {
            get { return connectStatus; }
            set { if (connectStatus != value) { connectStatus = value; NotifyOfPropertyChange(); } }
        }

        private ConnectType connectType;
        public ConnectType ConnectType
        {
            get { return connectType; }
            set { if (connectType != value) { connectType = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>When the last mic link of this member ended; a new one waits 5 seconds after it.</summary>
        public DateTime? ConnectEndTime { get; set; }
        /// <summary>When this member came on the mic.</summary>
        public DateTime? ConnectMicTime { get; set; }
        public DateTime EnterClassTime { get; set; }

        private bool isOnline;
        public bool IsOnline
        {
            get { return isOnline; }
            set { if (isOnline != value) { isOnline = value; NotifyOfPropertyChange(); } }
        }

        private bool isShutup;
        public bool IsShutup
        {
            get { return isShutup; }
            set { if (isShutup != value) { isShutup = value; NotifyOfPropertyChange(); } }
        }

        public bool IsMarked { get; set; }

        private bool isSetTop;
        public bool IsSetTop
        {
            get { return isSetTop; }
            set { if (isSetTop != value) { isSetTop = value; NotifyOfPropertyChange(); } }
        }

        private bool isWaitMic;
        public bool IsWaitMic
        {
            get { return isWaitMic; }
            set { if (isWaitMic != value) { isWaitMic = value; NotifyOfPropertyChange(); } }
        }

        private bool visibility = true;
        /// <summary>False hides the member while the list is filtered.</summary>
        public bool Visibility
        {
            get { return visibility; }
            set { if (visibility != value) { visibility = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Set on the paging rows of the member list; a member row leaves it at 0.</summary>
        public ListItemType ListItemType { get; set; }

        private int voiceQuality;
        /// <summary>Volume level of the member's microphone.</summary>
        public int VoiceQuality
        {
            get { return voiceQuality; }
            set { if (voiceQuality != value) { voiceQuality = value; NotifyOfPropertyChange(); } }
        }

        private int networkQuality;
        /// <summary>Network quality level of the audio/video SDK (see ConnectNetwork).</summary>
        public int NetworkQuality
        {
            get { return networkQuality; }
            set { if (networkQuality != value) { networkQuality = value; NotifyOfPropertyChange(); } }
        }

        private bool isNetworkQualityDisplay;
        public bool IsNetworkQualityDisplay
        {
            get { return isNetworkQualityDisplay; }
            set { if (isNetworkQualityDisplay != value) { isNetworkQualityDisplay = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Audio bitrate of the member's stream; 0 means no sound arrives.</summary>
        public int AudioBitrate { get; set; }

        /// <summary>Sets the mic-link state and type together.</summary>
        public void SetConnectStatus(ConnectStatus status, ConnectType type)
        {
            ConnectStatus = status;
            ConnectType = type;
        }
    }
}
