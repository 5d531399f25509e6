/*
 * Code-behind for a window that shows a call-over detail page in a named browser window managed
 * through BrowserClientManager. SetAdress builds the page URL with session query parameters, then
 * either redirects an existing browser window or creates a new one. InitBrowser runs on first
 * load: it creates the browser window if it is absent and sizes it to this window, scaled by the
 * main view's ScaleValue. Every browser call addresses the window by the same name string, so that
 * string must stay identical in each call.
 */
using CaltaTo.BLL;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// CalloverDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class CalloverDetailView : Window
    {
        private static CalloverDetailView _instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// This flag is static and shared by all instances, so once the first window has loaded,
        /// later instances skip InitBrowser.
        /// </summary>
        public static bool IsLoaded { get; set; }
        public static CalloverDetailView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new CalloverDetailView();
                }
            }
            return _instance;
        }

        public CalloverDetailView()
        {
            InitializeComponent();
            _instance = this;

            InitializeComponent();
            this.Owner = MainView.GetInstance();
            this.Topmost = true;
        }
        public void InitBrowser()
        {
            double temp = MainView.GetInstance().ScaleValue;
            // The detail page window is made if SetAdress has not made it yet, and fitted to this
            // view.
            if (!BrowserClientManager.IsBrowserWindowExist("智学网校-点名详情"))
            {
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo { ParentHandle = new System.Windows.Interop.WindowInteropHelper(MainView.GetInstance()).Handle, Name = "智学网校-点名详情" });
            }
            // Both sizes are multiplied by ScaleValue; for example, a width of 720 with a value of
            // 1.5 gives the browser 1080, and SetCefSize drops any fraction.
            SetCefSize(ActualWidth * temp, ActualHeight * temp);
        }
        public void SetAdress(string url)
        {
            // The relative url is prefixed with the root directory from EnvironmentHelper.
            url = EnvironmentHelper.GetRootDir() + url;
            string appendUrl =
                "port=" + WebSocketManager.Port
                + "&token=" + Model.RoomInfo.Token
                + "&roomId=" + Model.RoomInfo.RoomNo
                + "&userId=" + Model.RoomInfo.UserId
                + "&isProduction=" + (Model.RoomInfo.IsProduction ? 1 : 0);
            // A url that already has a query string gets the parameters joined with &, otherwise ?
            // starts one, so page.html?a=1 becomes page.html?a=1&port=....
            if (url.Contains("?"))
            {
                url = url + "&" + appendUrl;
            }
            else
            {
                url = url + "?" + appendUrl;
            }

            if (BrowserClientManager.IsBrowserWindowExist("智学网校-点名详情"))
            {
                // An existing browser window is redirected and shown rather than recreated.
                BrowserClientManager.ChangeAdress("智学网校-点名详情", url);
                BrowserClientManager.ShowBrowser("智学网校-点名详情", true, false);
            }
            else
            {
                WhiteBoardView.GetInstance().GetWhiteboardInfo();

                // A new browser window gets a fixed 720 by 520 size and loads the url directly;
                // WhiteBoardView's GetWhiteboardInfo is called before it is created.
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo
                {
                    ParentHandle = new System.Windows.Interop.WindowInteropHelper(MainView.GetInstance()).Handle,
                    Height = 520,
                    Width = 720,
                    Name = "智学网校-点名详情",
                    Url = url
                }
                );
            }
            string token = Model.RoomInfo.Token;
            // The token is masked as *** in the log line. A null or empty token logs the url
            // unchanged, since string.Replace throws on a null or empty search value.
            LogHelper.Info("跳转链接：" + (string.IsNullOrEmpty(token) ? url : url.Replace(token, "***")));
        }
        /// <summary>
        /// 执行js
        /// </summary>
        /// <param name="js">执行的js代码</param>
        public void ExecuteJavascript(string js)
        {
            BrowserClientManager.ExecuteScript("智学网校-点名详情", js);
        }
        /// <summary>
        /// 打开开发者工具
        /// </summary>
        public void ShowDevTools()
        {
            BrowserClientManager.ShowDevTools("智学网校-点名详情");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                // IsLoaded is set only after InitBrowser returns, so an exception there leaves it
                // false and a later load tries again.
                InitBrowser();
                IsLoaded = true;
            }
        }
        public void SetCefSize(double width, double height)
        {
            // Casting to int truncates, so 1079.9 becomes 1079.
            BrowserClientManager.SetBrowserSize("智学网校-点名详情", (int)width, (int)height);
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindow()
        {
            // The named browser window is closed first, then this one. IsLoaded stays true, so a
            // later instance will not run InitBrowser.
            BrowserClientManager.CloseWindow("智学网校-点名详情");
            this.Close();
        }
    }
}
