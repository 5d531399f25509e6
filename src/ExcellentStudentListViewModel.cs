/*
 * Routes WebSocket messages on the "PraiseExcellentStudent" channel to methods of one shared view
 * model instance. The constructor registers OnMessage, which picks a public method by the
 * message's action name through reflection and logs any failure.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    class ExcellentStudentListViewModel : Screen
    {
        private static ExcellentStudentListViewModel _instance = null;
        private static object _Lock = new object();

        #region
        public static ExcellentStudentListViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExcellentStudentListViewModel();
                }
            }
            return _instance;
        }
        public ExcellentStudentListViewModel()
        {
            // Every construction replaces the shared instance, so GetInstance returns the most
            // recently built object.
            _instance = this;
            WebSocketManager.ActionList.Add("PraiseExcellentStudent", OnMessage);
        }
        #endregion

        public void OnMessage(SocketData socketData)
        {
            string action = socketData.action;
            // Only public instance methods taking a single SocketData match, so ShowDevTools
            // cannot be reached this way; an unknown action yields null.
            MethodInfo method = typeof(ExcellentStudentListViewModel).GetMethod(action, new System.Type[] { typeof(SocketData) });
            object[] parameters = new object[] { socketData };
            try
            {
                // A null method throws here and is logged below, as are exceptions raised inside
                // the invoked method.
                method.Invoke(GetInstance(), parameters);
            }
            catch (Exception ex)
            {
                LogHelper.Warn("WebSocket消息处理异常 信息：" + JsonConverter.Serialize<SocketData>(socketData, (List<string>)null) + "异常信息：" + ex.ToString());
            }
        }

        public void ShowDevTools()
        {
            ExcellentStudentListView.GetInstance().ShowDevTools();
        }

        public void CloseExcellentStudentList(SocketData socketData)
        {
            // BeginInvoke queues the close, so this returns without waiting for the window to
            // close.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                ExcellentStudentListView.GetInstance().CloseWindow();
            }), DispatcherPriority.Normal);
        }
    }
}
