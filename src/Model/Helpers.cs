using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CaltaTo.BLL;

namespace CaltaTo.Model
{
    /// <summary>The small classes of the room, as getSmallClassInfo fills them.</summary>
    public static class ClassInfo
    {
        public static List<SmallClass> SmallClassList { get; set; } = new List<SmallClass>();
    }

    /// <summary>Business ids of the mic-link messages already handled, so a repeat is dropped.</summary>
    public static class ConnectUserList
    {
        public static ConcurrentDictionary<long, long> BizMsgIdList { get; set; } = new ConcurrentDictionary<long, long>();
    }

    /// <summary>
    /// The mic links of the room: who is invited, allowed, on the mic, or being disconnected.
    /// </summary>
    public static class ConnectInfo
    {
        /// <summary>A member in one of the link lists.</summary>
        public class ConnectUser
        {
            public string UserId { get; set; }
        }

        public static List<ConnectUser> Invites { get; set; } = new List<ConnectUser>();
        public static List<ConnectUser> Allow { get; set; } = new List<ConnectUser>();
        public static List<ConnectUser> Connecting { get; set; } = new List<ConnectUser>();
        public static List<ConnectUser> Disconnects { get; set; } = new List<ConnectUser>();
        /// <summary>Most students on the mic at once.</summary>
        public static int MaxLinkMicCount { get; set; } = 6;
        /// <summary>True while students may ask for the mic.</summary>
        public static bool IsAllowConnect { get; set; }

        private static readonly object listLock = new object();

        /// <summary>
        /// Sets a member's link state and moves the member to the list of that state: invited
        /// (Applying is the teacher's invite), allowed, on the mic (connecting or connected), or
        /// being disconnected (Disallowed is the teacher's end); any other state, such as a raised
        /// hand (ApplyingAudio), takes the member off every list. Returns false, changing nothing,
        /// for no member or when the member is already in that state with that type.
        /// </summary>
        public static bool SetConnectStatus(Member member, ConnectStatus status, ConnectType type = ConnectType.None)
        {
            if (member == null || string.IsNullOrEmpty(member.ID))
            {
                return false;
            }
            if (member.ConnectStatus == status && member.ConnectType == type)
            {
                return false;
            }
            lock (listLock)
            {
                Invites.RemoveAll(w => w.UserId == member.ID);
                Allow.RemoveAll(w => w.UserId == member.ID);
                Connecting.RemoveAll(w => w.UserId == member.ID);
                Disconnects.RemoveAll(w => w.UserId == member.ID);
                var list = ListOf(status);
                if (list != null)
                {
                    list.Add(new ConnectUser { UserId = member.ID });
                }
            }
            member.SetConnectStatus(status, type);
            if (status == ConnectStatus.AudioConnecting || status == ConnectStatus.CONNECTED || status == ConnectStatus.ConnectMicroPhone)
            {
                member.ConnectMicTime = DateTime.Now;
            }
            return true;
        }

        private static List<ConnectUser> ListOf(ConnectStatus status)
        {
            switch (status)
            {
                case ConnectStatus.Applying:
                    return Invites;
                case ConnectStatus.Allow:
                    return Allow;
                case ConnectStatus.AudioConnecting:
                case ConnectStatus.ConnectMicroPhone:
                case ConnectStatus.CONNECTED:
                    return Connecting;
                case ConnectStatus.Disallowed:
                case ConnectStatus.Ending:
                case ConnectStatus.STOP:
                case ConnectStatus.Down:
                    return Disconnects;
                default:
                    return null;
            }
        }
    }

    /// <summary>Looks members up in the room's member dictionary.</summary>
    public static class MemberListExtend
    {
        /// <summary>Whether the member lists may be re-sorted as members change.</summary>
        public static bool IsAllowSorting { get; set; } = true;

        /// <summary>The member with the id, or null when the id is unknown or null.</summary>
        public static Member GetMember(this ConcurrentDictionary<string, Member> memberDictionary, string userId)
        {
            if (userId == null)
            {
                return null;
            }
            return memberDictionary.TryGetValue(userId, out var member) ? member : null;
        }
    }
}
