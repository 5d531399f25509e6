using CaltaTo.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The room's member records (RoomInfo.MemberDictionary and OnlineCount), member states, and
    /// the paging of the member list: PageSize members a page, with a PrevPage row before and a
    /// NextPage row after when there is more.
    /// </summary>
    public static class MemberOperation
    {
        public const int PageSize = 50;

        private static int pageIndex;

        /// <summary>The class start; a member who entered earlier counts from it.</summary>
        public static DateTime EarliestEnteringTime { get; set; }

        /// <summary>Adds a new member as online; false when there is no id or it is known already.</summary>
        public static bool UpdateMember(Member member)
        {
            if (string.IsNullOrEmpty(member?.ID) || !RoomInfo.MemberDictionary.TryAdd(member.ID, member)) return false;
            if (member.EnterClassTime < EarliestEnteringTime) member.EnterClassTime = EarliestEnteringTime;
            member.IsOnline = true;
            RoomInfo.OnlineCount++;
            return true;
        }

        public static void AddOrUpdateMember(Member member)
        {
            RoomInfo.MemberDictionary[member.ID] = member;
        }

        /// <summary>A known member came back online.</summary>
        public static void OnlineMember(string userId)
        {
            var member = RoomInfo.MemberDictionary.GetMember(userId);
            if (member == null || member.IsOnline) return;
            member.IsOnline = true;
            RoomInfo.OnlineCount++;
        }

        /// <summary>A member went offline; the member, or null when unknown.</summary>
        public static Member OfflineMember(string userId)
        {
            var member = RoomInfo.MemberDictionary.GetMember(userId);
            if (member == null || !member.IsOnline) return member;
            member.IsOnline = false;
            RoomInfo.OnlineCount--;
            return member;
        }

        /// <summary>Drops a member who left the room from the records and from list; a repeat does nothing.</summary>
        public static void RemoveMember(Member member, ObservableCollection<Member> list)
        {
            list.Remove(member);
            RemoveMember(member.ID);
        }

        public static void RemoveMember(string userId)
        {
            if (RoomInfo.MemberDictionary.TryRemove(userId, out Member member) && member.IsOnline) RoomInfo.OnlineCount--;
        }

        /// <summary>Gives the member the status and the flag that goes with it.</summary>
        public static void SetStatus(Member member, MemberStatus status)
        {
            Flag(member, status, true);
            member.Status = status;
        }

        /// <summary>Takes the status and its flag off the member.</summary>
        public static void CancelStatus(Member member, MemberStatus status)
        {
            Flag(member, status, false);
            if (member.Status == status) member.Status = MemberStatus.Normal;
        }

        private static void Flag(Member member, MemberStatus status, bool value)
        {
            switch (status)
            {
                case MemberStatus.Top:
                    member.IsSetTop = value;
                    break;
                case MemberStatus.RequestConnect:
                case MemberStatus.Raise:
                    member.IsWaitMic = value;
                    break;
                case MemberStatus.Shutup:
                case MemberStatus.ShutupTab:
                case MemberStatus.TemporaryBanSpeech:
                    member.IsShutup = value;
                    break;
            }
        }

        /// <summary>Shows the previous page; the callback gets whether the page changed.</summary>
        public static void ShowPrevPage(ObservableCollection<Member> list, Action<bool> onSwitchPage)
        {
            bool switched = pageIndex > 0;
            if (switched)
            {
                pageIndex--;
                RefreshCurrentPage(list);
            }
            onSwitchPage?.Invoke(switched);
        }

        /// <summary>Shows the next page; the callback gets whether the page changed.</summary>
        public static void ShowNextPage(ObservableCollection<Member> list, Action<bool> onSwitchPage)
        {
            bool switched = (pageIndex + 1) * PageSize < Ordered().Count;
            if (switched)
            {
                pageIndex++;
                RefreshCurrentPage(list);
            }
            onSwitchPage?.Invoke(switched);
        }

        /// <summary>Fills list with the current page of the room's members.</summary>
        public static void RefreshCurrentPage(ObservableCollection<Member> list)
        {
            var members = Ordered();
            pageIndex = Math.Max(0, Math.Min(pageIndex, (members.Count - 1) / PageSize));
            list.Clear();
            // The page rows are no members: their role opens no member menu.
            if (pageIndex > 0) list.Add(new Member { Name = "上一页", ListItemType = ListItemType.PrevPage, Role = MemberRoles.普通成员 });
            foreach (var member in members.Skip(pageIndex * PageSize).Take(PageSize)) list.Add(member);
            if ((pageIndex + 1) * PageSize < members.Count) list.Add(new Member { Name = "下一页", ListItemType = ListItemType.NextPage, Role = MemberRoles.普通成员 });
        }

        /// <summary>
        /// The online teacher, the assistants (the newest first, as the member list puts each new
        /// one just after the teacher), then the students in the order they entered.
        /// </summary>
        private static List<Member> Ordered()
        {
            return RoomInfo.MemberDictionary.Values.Where(m => m.IsOnline)
                .OrderBy(m => m.Role == MemberRoles.Teacher ? 0 : m.Role == MemberRoles.Assistant ? 1 : 2)
                .ThenBy(m => m.Role == MemberRoles.Assistant ? -m.EnterClassTime.Ticks : m.EnterClassTime.Ticks).ToList();
        }
    }
}
