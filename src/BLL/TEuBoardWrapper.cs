using CaltaTo.Utils.Logger;
using WhiteboardSdk;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Holds the whiteboard SDK's board controller and hands its events to the program through
    /// SdkManager.RaiseEvent, as "OnTEB" plus the event's name (OnTEBGotoBoard, ...).
    /// </summary>
    public static class TEuBoardWrapper
    {
        /// <summary>The board controller made by CreateBoardController; SdkManager.InitBoardSdk binds it to its window and classroom with Init(hwnd, roomId).</summary>
        internal static BoardController Controller { get; private set; }

        /// <summary>
        /// Makes the board controller at start-up.
        /// </summary>
        public static void CreateBoardController()
        {
            var controller = new BoardController();
            controller.Callback = (name, values) => SdkManager.RaiseEvent("OnTEB" + name, values);
            Controller = controller;
        }

        /// <summary>
        /// Removes a board from the SDK.
        /// </summary>
        public static void DeleteBoard(string pageId)
        {
            if (!Controller.DeleteBoard(pageId))
            {
                LogHelper.Warn("SDK工具类：DeleteBoard 白板不存在或不可删除 白板ID:" + pageId);
            }
        }
    }
}
