using System.Collections.Generic;
using Stylet;

namespace CaltaTo.Model
{
    /// <summary>
    /// An entry of the chat list: Text is the sender line, SubText the message.
    /// </summary>
    public class Message : ControlModel.ListBoxItem
    {
        private string subText;
        public string SubText
        {
            get { return subText; }
            set { if (subText != value) { subText = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Marks special rows, e.g. "History" for the history header.</summary>
        public string Tag { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public MsgType MsgType { get; set; }
        /// <summary>Sequence number of the IM message; it identifies the message for withdrawal.</summary>
        public string MsgSeq { get; set; }
        public string MsgUniqueId { get; set; }
        public bool IsSync { get; set; }
        /// <summary>Small class the message was sent to, or "all".</summary>
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
        /// <summary>True when the sender is a marked (tagged) user.</summary>
        public bool IsTagUser { get; set; }

        private bool visibility = true;
        /// <summary>False hides the message while the list is filtered.</summary>
        public bool Visibility
        {
            get { return visibility; }
            set { if (visibility != value) { visibility = value; NotifyOfPropertyChange(); } }
        }
    }

    /// <summary>A key and value pair; also the payload of the SDK callbacks (List of KeyValue).</summary>
    public class KeyValue : PropertyChangedBase
    {
        public string Key { get; set; }

        private string value;
        /// <summary>Raises a change: bound counts (the AI study tabs) show the new value.</summary>
        public string Value
        {
            get { return value; }
            set { if (this.value != value) { this.value = value; NotifyOfPropertyChange(); } }
        }

        public string Data { get; set; }
    }

    /// <summary>A small class of the room.</summary>
    public class SmallClass
    {
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
    }

    /// <summary>An online user as the online-user list request returns it.</summary>
    public class MemberData
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public int containsTag { get; set; }
        public string plat { get; set; }
    }

    /// <summary>The user-online notice of the IM group.</summary>
    public class OnlineMember
    {
        public int roomId { get; set; }
        public string userId { get; set; }
        public string userName { get; set; }
        public List<string> bindUserIds { get; set; }
        public int containsTag { get; set; }
        public string plat { get; set; }
    }

    /// <summary>A text message of the IM group as the students' clients send it.</summary>
    public class RecvGroupTextMessage
    {
        public int type { get; set; }
        public string nickName { get; set; }
        public string msg { get; set; }
        public RecvGroupTextMessageExt ext { get; set; }
    }

    /// <summary>Answer streak of the sender: isMVP is 1 for the best answerer.</summary>
    public class RecvGroupTextMessageExt
    {
        public int isMVP { get; set; }
        public int level { get; set; }
    }
}
