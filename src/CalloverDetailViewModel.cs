/*
 * Receives socket messages registered under "CallOverNotSignupList" and dispatches each one, by
 * the name in its action field, to the public method of this class that takes a single SocketData.
 * The two such commands forward to the singleton view to open its developer tools or close the
 * window.
 */
using CaltaTo.BLL;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Reflection;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 点名关键数据
    /// </summary>
    internal class CalloverDetailViewModel : Screen
    {
        private static CalloverDetailViewModel _instance = null;

        /// <summary>
        /// 单例
        /// </summary>
        public static CalloverDetailViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new CalloverDetailViewModel();
                }
            }
            return _instance;
        }

        private static object _Lock = new object();

        public CalloverDetailViewModel()
        {
            _instance = this;
            WebSocketManager.ActionList.Add("CallOverNotSignupList", OnMessage);
        }

        public void OnMessage(SocketData socketData)
        {
            string call = socketData.action;
            // The lookup needs the exact signature, so action "CloseWindow" finds
            // CloseWindow(SocketData); an unmatched name leaves method null, and the failing
            // Invoke is caught and logged below.
            MethodInfo method = typeof(CalloverDetailViewModel).GetMethod(call, new Type[] { typeof(SocketData) });
            object[] parameters = new object[] { socketData };

            try
            {
                // Runs on the latest constructed instance, since the constructor overwrites
                // _instance.
                method.Invoke(GetInstance(), parameters);
            }
            catch (Exception ex)
            {
                LogHelper.Warn("WebSocket消息处理异常 信息：" + JsonConverter.Serialize(socketData) + "异常信息：" + ex.ToString());
            }
        }

        /// <summary>
        /// 打开调试
        /// </summary>
        public void ShowDevTools(SocketData socketData = null)
        {
            CalloverDetailView.GetInstance().ShowDevTools();
        }

        public void CloseWindow(SocketData socketData = null)
        {
            CalloverDetailView.GetInstance().CloseWindow();
        }
    }
}
