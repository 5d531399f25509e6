/*
 * Handles the reply to a group text send, keyed by its result code. On success it reads the msg
 * field from the JSON in SendingMsg, shows it in the chat as the sender's own line and clears
 * SendingMsg. When the reply flags sensitive words, it masks them in msg, rebuilds SendingMsg and
 * sends it again through SendMsg. Disconnect codes trigger ReConnect, other codes are ignored, and
 * any exception is logged with the pending SendingMsg.
 */
using System;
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
using System.Text.RegularExpressions;
using Stylet;

namespace CaltaTo.Pages
{
    public partial class CommunicateViewModel: Screen
    {
        private void SendGroupTextMsg(int errCode, string errMessage, string smallClassCode = "", string smallClassName = "")
        {
            try
            {
                switch (errCode)
                {
                    case 0:
                        dynamic obj = JsonConverter.Deserialize<dynamic>(SendingMsg);
                        // A payload that deserializes to null ends the handler without showing or
                        // clearing anything.
                        if (obj == null)
                            return;
                        LogHelper.Info("IM消息：发送IM文本消息成功 " + SendingMsg);

                        if (!string.IsNullOrEmpty(SendingMsg))
                        {
                            var msss = new Model.Message() { Text = $"我：",SubText = obj["msg"]+" ", Tag = $"老师", UserId = RoomInfo.UserId, UserName = RoomInfo.TeacherName };
                            AddMessage(msss);
                            SendingMsg = ""; 
                            LogHelper.Info("IM消息：发送IM文本消息成功");
                            DispatcherManager.BeginInvoke(() =>
                            {
                            }, DispatcherPriority.Normal);
                        }
                        break;
                    case 80001:
                        LogHelper.Warn("IM消息：IM发送包含敏感词 " + SendingMsg + errMessage);
                        var errMsg = errMessage;
                        // The word list is the text after the first colon, split on $, | and #,
                        // with empty and repeated words dropped; with no colon, IndexOf gives -1,
                        // so the whole message is used.
                        var list = errMsg.Substring(errMsg.IndexOf(":") + 1).Trim().Replace("$", "#").Replace("|", "#").Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
                        dynamic dc = JsonConverter.ToDictionary(SendingMsg);
                        if (dc == null)
                            return;

                        foreach (var w in list)
                        {
                            // A one-letter word is matched as is, and a longer one becomes its
                            // first letter, a lazy gap and its last letter, so abc yields a(.*?)c.
                            // In xxabcyy, removing the match leaves length 4, so j is 4, and the 3
                            // removed characters return as ***, giving xx***yy.
                            string p = w.Length == 1 ? w : $"{w[0].ToString()}(.*?){w[w.Length - 1].ToString()}";
                            int j = Regex.Replace(dc["msg"], p, string.Empty).Length;
                            dc["msg"] = Regex.Replace(dc["msg"], p, "".PadRight(dc["msg"].Length - j, '*'));
                        }

                        SendingMsg = StringHelper.GetSendMsg(RoomInfo.NickName, dc["msg"], 3, RoomInfo.RoomNo, smallClassCode, smallClassName, RoomInfo.SignSalt);
                        SendMsg();

                        break;
                    case 4200:
                    case 6004:
                        LogHelper.Warn("IM消息：断线 " + SendingMsg + errMessage);
                        ReConnect();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(string.Format("发送消息失败SendMsg->SendGroupTextMsg->SendingMsg={0},Exception={1}", SendingMsg, e.ToString()));
            }
        }
        
    }
}
