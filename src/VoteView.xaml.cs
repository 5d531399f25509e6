/*
 * Vote window whose page is an embedded browser named "智学网校-投票", parented to the main window's
 * handle rather than to this window. SetAdress adds room and session parameters to the URL, then
 * shows the existing browser or creates a new one with that URL. On the first Loaded event,
 * InitBrowser makes sure the browser exists and sizes it to this window's scaled size. CloseWindow
 * closes the browser and then the window. The static IsLoaded flag limits that first-load setup to
 * once per process.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Interop;

namespace CaltaTo.Pages
{
    /// <summary>
    /// VoteView.xaml 的交互逻辑
    /// </summary>
    public partial class VoteView : Window
    {

        /// <summary>
        /// 页面是否已经被加载过
        /// </summary>
        public static bool IsLoaded { set; get; }

        /// <summary>
        /// 单例实例
        /// </summary>
        private static VoteView _instance = null;
        /// <summary>
        /// 异步锁
        /// </summary>
        private static object _Lock = new object();

        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        public static VoteView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new VoteView();  //初始化实例
                }
            }
            return _instance;
        }

        public VoteView()
        {
            _instance = this;
            InitializeComponent();
            Owner = MainView.GetInstance();
            Topmost = true;
        }


        public void InitBrowser()
        {
            // ScaleValue turns this window's sizes into browser pixels.
            double scale =MainView.GetInstance().ScaleValue;
            // The vote page window is made if SetAdress has not made it yet, and fitted to this view.
            if (!BrowserClientManager.IsBrowserWindowExist("智学网校-投票"))
            {
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo { ParentHandle = new WindowInteropHelper(MainView.GetInstance()).Handle, Name = "智学网校-投票" });
            }
            // For example, ActualWidth 596 at scale 1.5 gives a browser width of 894.
            SetCefSize(ActualWidth * scale, ActualHeight * scale);
        }

        /// <summary>
        /// 设置地址
        /// </summary>
        /// <param name="url"></param>
        public void SetAdress(string url)
        {
            // A URL not starting with "http" is treated as relative, and the root directory is
            // joined to it with no separator added.
            if (!url.StartsWith("http"))
            {
                url = EnvironmentHelper.GetRootDir() + url;
            }
            // The parameters are joined as they are, with no encoding, so the values must already
            // be safe to use in a URL.
            string otherPara = "port=" + WebSocketManager.Port.ToString() +
                "&token=" + RoomInfo.Token +
                "&roomId=" + RoomInfo.RoomNo +
                "&userId=" + RoomInfo.UserId +
                "&isProduction=" + (RoomInfo.IsProduction ? 1 : 0);
            // Picks the separator: "a.html?x=1" becomes "a.html?x=1&port=...", and "a.html"
            // becomes "a.html?port=...".
            if (url.Contains("?"))
            {
                url = url + "&" + otherPara;
            }
            else
            {
                url = url + "?" + otherPara;
            }

            //增加嵌入投票页面
            if (BrowserClientManager.IsBrowserWindowExist("智学网校-投票"))
            {
                //显示之前的窗口
                BrowserClientManager.ShowBrowser("智学网校-投票", true, false);
                // An existing browser is only shown, so the URL built above goes only to a new
                // browser and to the log.
                LogHelper.Info("投票窗口已存在");
            }
            else
            {//创建一个窗口用于网页的显示
                BrowserControlInfo controlInfo = new BrowserControlInfo();
                controlInfo.ParentHandle = new WindowInteropHelper(MainView.GetInstance()).Handle;
                // A new browser starts at 596 by 402; InitBrowser later resizes it to fit the
                // window.
                controlInfo.Height = 402;
                controlInfo.Width = 596;
                controlInfo.Name = "智学网校-投票";
                //打开
                controlInfo.Url = url;
                //打开浏览器窗口
                BrowserClientManager.CreateBrowserWindow(controlInfo);
            }
            
            // The token is masked with "***" in the log; the check is needed because
            // string.Replace throws when the old value is empty.
            LogHelper.Info("跳转链接：" + (string.IsNullOrEmpty(RoomInfo.Token) ? url : url.Replace(RoomInfo.Token, "***")));
            
        }

        public void ExecuteJavascript(string js)
        {
            BrowserClientManager.ExecuteScript("智学网校-投票", js);
        }

        public void ShowDevTools()
        {
            BrowserClientManager.ShowDevTools("智学网校-投票");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is static, so once it is set, later VoteView windows skip InitBrowser.
            if (!IsLoaded)
            {
                InitBrowser();
                IsLoaded = true;
            }
        }

        public void SetCefSize(double width, double height)
        {
            // The cast cuts off any fraction, so 893.7 becomes 893.
            BrowserClientManager.SetBrowserSize("智学网校-投票", (int)width, (int)height);
        }

        public void CloseWindow()
        {
            // The browser is parented to the main window, not this one, so closing this window
            // alone would leave the browser open.
            BrowserClientManager.CloseWindow("智学网校-投票");
            Close();
        }

        /// <summary>
        /// 拖动投票页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragVoteView(object sender, EventArgs e)
        {
            // Moves only this window; the browser's position is set through BrowserClientManager.
            this.DragMove();
        }
    }
}
