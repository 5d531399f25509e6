/*
 * Handles student votes for the singleton registered under the WebSocket key "StudentVote".
 * OnMessage calls the public method named by the message's action through reflection. StartVote
 * sets the voting flag, marks RoomInfo as "doing" with the vote id, points VoteView at the vote
 * page and sends the start message over IM. StopVote clears the flag, marks "done", clears the id
 * and sends the end message. CloseVotePannel queues the closing of the vote window on the
 * dispatcher.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using static CaltaTo.Utils.ProcessManager;

namespace CaltaTo.Pages
{
    class VoteViewModel : Stylet.Screen
    {
        /// <summary>
        /// Creates the instance only when none is cached; the constructor also sets _instance.
        /// </summary>
        public static new VoteViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new VoteViewModel();
                }
            }
            return _instance;
        }

        public static string SerialNumber { get; set; }

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public VoteViewModel()
        {
            _instance = this;
            //注册WebSocket事件
            WebSocketManager.ActionList.Add("StudentVote", OnMessage);
        }
        #endregion
        #region 响应WebSocket
        /// <summary>
        /// WebSocket消息处理函数分发
        /// </summary>
        /// <param name="socketData"></param>
        public void OnMessage(SocketData socketData)
        {
            string functionName = socketData.action;
            // A missing method makes Invoke throw inside the try, so unmatched actions are logged
            // as warnings rather than propagated.
            System.Reflection.MethodInfo mi = typeof(VoteViewModel).GetMethod(functionName,
                new Type[] { typeof(SocketData) });
            object[] parms = new object[] { socketData };
            try
            {
                mi.Invoke(GetInstance(), parms);
            }
            catch (Exception e)
            {
                LogHelper.Warn("WebSocket消息处理异常 信息：" + JsonConverter.Serialize(socketData) + "异常信息：" + e.ToString());
            }
        }
        #endregion
        /// <summary>
        /// 关闭投票窗口
        /// </summary>
        /// <param name="socketData"></param>
        public void CloseVotePannel(SocketData socketData)
        {
            // Closing goes through DispatcherManager at Send, WPF's highest dispatcher priority,
            // and is not called directly as ShowDevTools is.
            DispatcherManager.BeginInvoke(new System.Action(() =>
            {
                VoteView.GetInstance().CloseWindow();
            }), System.Windows.Threading.DispatcherPriority.Send);
        }
        /// <summary>
        /// 显示开发者工具
        /// </summary>
        public void ShowDevTools()
        {
            VoteView.GetInstance().ShowDevTools();
        }
        /// <summary>
        /// 开始投票
        /// </summary>
        /// <param name="socketData"></param>
        public void StartVote(SocketData socketData)
        {
            //投票中
            InteractionViewModel.GetInstance().IsVoting = true;
            string type = socketData.GetParam("type");
            string options = socketData.GetParam("options");
            LogHelper.Info("投票选项：" + options);
            string voteId = socketData.GetParam("voteId");
            //进入投票阶段
            RoomInfo.voteStatus = "doing";
            RoomInfo.voteId = voteId;
            // The vote page gets the vote id as its only query parameter.
            var url = H5Resources.StudentVote + "?voteId=" + voteId;
            VoteView.GetInstance().SetAdress(url);
            // The type and options are passed on as received from the message, with true marking
            // the start.
            IMManager.SendStartVoteMsg(true, type, options, voteId);
        }
        /// <summary>
        /// 终止投票
        /// </summary>
        /// <param name="socketData"></param>
        public void StopVote(SocketData socketData)
        {
            InteractionViewModel.GetInstance().IsVoting = false;
           
            //投票完成
            RoomInfo.voteStatus = "done";
            // The id is cleared in RoomInfo, but the end message still uses the voteId read from
            // this message.
            RoomInfo.voteId = null;
            string voteId = socketData.GetParam("voteId");
            IMManager.SendEndVoteMsg(false, voteId);
        }

        private static VoteViewModel _instance = null;
        private static object _Lock = new object();
    }
}
