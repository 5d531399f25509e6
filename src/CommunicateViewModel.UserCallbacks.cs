/*
 * Handles the server's replies to removing, muting and unmuting room members; each reply carries a
 * result code, a message and the affected users. On success every user key is resolved to a Member
 * by checking the online view first and the offline view second. The member store, the bound
 * NormalStudentList and the LectureLiveConnection lists are then updated to match. Result codes
 * 4200 to 4205 show a dialog asking to refresh the room and log the message, and any other code is
 * ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using CaltaTo.CustomControl;
using CaltaTo.DAL;
using System.Windows.Controls;
using CaltaTo.Client;
using CaltaTo.Pages;
using System.Windows.Interop;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel
    {
        // The room's members by id, split by whether they are online now.
        private Dictionary<string, Member> OnlineStudentList => RoomInfo.MemberDictionary.Where(w => w.Value.IsOnline).ToDictionary(w => w.Key, w => w.Value);
        /// <summary>
        /// Each read builds a new dictionary by filtering RoomInfo.MemberDictionary, so every
        /// ContainsKey and indexer call in the callbacks filters again and sees the current online
        /// flags.
        /// </summary>
        private Dictionary<string, Member> OfflineStudentList => RoomInfo.MemberDictionary.Where(w => !w.Value.IsOnline).ToDictionary(w => w.Key, w => w.Value);

        private void DelUserCallBack(int errCode, string errMessage, List<KeyValue> users)
        {
            switch (errCode)
            {
                case 0:
                    {
                        users.ForEach(user =>
                        {
                            // The member is resolved first, so the Member reference is in hand
                            // before the removal calls that follow.
                            Member member = null;
                            if (OnlineStudentList.ContainsKey(user.Key))
                            {
                                member = OnlineStudentList[user.Key];
                            }
                            else if (OfflineStudentList.ContainsKey(user.Key))
                            {
                                member = OfflineStudentList[user.Key];
                            }
                            MemberOperation.RemoveMember(user.Key);

                            // Removing the instance from the bound list drops its row, and the
                            // OnlineStudentCount notice makes the view read the count again.
                            NormalStudentList.Remove(member);
                            this.NotifyOfPropertyChange(() => OnlineStudentCount);

                            // The connection's UserList entries whose userId equals the member's
                            // ID are dropped before GetOnlineUserList runs.
                            LectureLiveConnection.UserList.RemoveAll(w => w.userId == member.ID);
                            LectureLiveConnection.GetOnlineUserList();
                        });
                        LogHelper.Info("移除用户成功");
                    }
                    break;
                case 4200:
                case 4201:
                case 4202:
                case 4203:
                case 4204:
                case 4205:
                    // Codes 4200 to 4205 share one dialog for the user, and errMessage goes only
                    // to the log.
                    UC.ShowMessageDialog("移除失败，请刷新直播间再次尝试");
                    LogHelper.Error($"移除失败{errMessage}");
                    break;
                default:
                    break;
            }
        }

        private void GagUserCallBack(int errCode, string errMessage, List<KeyValue> users)
        {
            switch (errCode)
            {
                case 0:
                    {
                        users.ForEach(user =>
                        {
                            Member member = null;

                            if (OnlineStudentList.ContainsKey(user.Key))
                            {
                                member = OnlineStudentList[user.Key];
                            }
                            else if (OfflineStudentList.ContainsKey(user.Key))
                            {
                                member = OfflineStudentList[user.Key];
                            }

                            // IsShutup marks a muted student; ResumeUserCallBack clears it.
                            member.IsShutup = true;
                            // The changed member is written back to MemberOperation, and Refresh
                            // makes the bound NormalStudentList re-read its items, since changing
                            // IsShutup alone need not update the rows.
                            MemberOperation.AddOrUpdateMember(member);
                            NormalStudentList.Refresh();

                            // GetUserSpeakList is called after each member's update, so it runs
                            // once per user in the reply.
                            LectureLiveConnection.GetUserSpeakList();
                        });
                        LogHelper.Info("禁言用户成功");
                    }
                    break;
                case 4200:
                case 4201:
                case 4202:
                case 4203:
                case 4204:
                case 4205:
                    UC.ShowMessageDialog("禁言失败，请刷新直播间再次尝试");
                    LogHelper.Error($"禁言失败{errMessage}");
                    break;
                default:
                    break;
            }
        }

        private void ResumeUserCallBack(int errCode, string errMessage, List<KeyValue> users)
        {
            switch (errCode)
            {
                case 0:
                    {
                        users.ForEach(user =>
                        {
                            Member member = null;

                            if (OnlineStudentList.ContainsKey(user.Key))
                            {
                                member = OnlineStudentList[user.Key];
                            }
                            else if (OfflineStudentList.ContainsKey(user.Key))
                            {
                                member = OfflineStudentList[user.Key];
                            }

                            // Clearing IsShutup allows speaking again, undoing GagUserCallBack.
                            member.IsShutup = false;
                            // This is the same write-back and refresh as muting, so both paths
                            // leave MemberOperation and the list in step for the cleared flag.
                            MemberOperation.AddOrUpdateMember(member);
                            NormalStudentList.Refresh();

                            LectureLiveConnection.GetUserSpeakList();
                        });
                        LogHelper.Info("恢复用户发言成功");
                    }
                    break;
                case 4200:
                case 4201:
                case 4202:
                case 4203:
                case 4204:
                case 4205:
                    UC.ShowMessageDialog("解禁失败，请刷新直播间再次尝试");
                    LogHelper.Error($"解禁失败{errMessage}");
                    break;
                default:
                    break;
            }
        }


    }
}
