using Stylet;
using CaltaTo.Model;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CommunicateViewModel.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicateViewModel : Screen
    {
        /// <summary>
        /// 收到连线广播
        /// </summary>
        /// <param name="msgData"></param>
        public void OnRecvConnectBroadcast(dynamic msgData)
        {
            // Any type other than "Video" yields Connecting. The state is computed once and
            // applied to the invited and allowed members; disconnected members get None.
            ConnectType connectType = msgData["actionData"]["type"] == "Video" ? ConnectType.PreConnect : ConnectType.Connecting;

            // A member named in more than one list ends with the state of the last list it is in.
            foreach (dynamic inviteMember in msgData["actionData"]["invite"])
            {
                // Ids that are not in the room are skipped, so the dictionary indexer never runs
                // for an unknown key.
                if (RoomInfo.MemberDictionary.ContainsKey(inviteMember["userId"]))
                {
                    ((Member)RoomInfo.MemberDictionary[inviteMember["userId"]]).ConnectType = connectType;
                }
            }

            foreach (dynamic allowConnectingMember in msgData["actionData"]["allowConnecting"])
            {
                if (RoomInfo.MemberDictionary.ContainsKey(allowConnectingMember["userId"]))
                {
                    ((Member)RoomInfo.MemberDictionary[allowConnectingMember["userId"]]).ConnectType = connectType;
                }
            }

            foreach (dynamic disconnectMember in msgData["actionData"]["disconnect"])
            {
                if (RoomInfo.MemberDictionary.ContainsKey(disconnectMember["userId"]))
                {
                    ((Member)RoomInfo.MemberDictionary[disconnectMember["userId"]]).ConnectType = ConnectType.None;
                }
            }
        }
    }
}
