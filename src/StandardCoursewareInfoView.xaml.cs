using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    /// <summary>
    /// StandardCoursewareInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class StandardCoursewareInfoView : UserControl
    {
        private static StandardCoursewareInfoView _instance = null;
        private static object _Lock = new object();
        public static StandardCoursewareInfoView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new StandardCoursewareInfoView();
                }
            }
            return _instance;
        }

        
        public static bool IsLoaded { get; set; }

        /// <summary>
        /// The render-process window that shows this area's page: the name
        /// StandardCoursewareInfoViewModel.Alert runs the page's callbacks in.
        /// </summary>
        public const string BrowserName = "智学网校-标准化课件";

        public StandardCoursewareInfoView()
        {
            _instance = this;
            InitializeComponent();
            // The render process draws the page over this area, so its window is shown and hidden
            // with the area (the cover's exam area, shown or hidden from several places).
            IsVisibleChanged += (sender, e) =>
            {
                if (BrowserClientManager.IsBrowserWindowExist(BrowserName))
                {
                    BrowserClientManager.ShowBrowser(BrowserName, IsVisible);
                }
            };
        }

        public void InitBrowser()
        {
            // The page window is made once and then fitted to this area at the main view's scale.
            double scale = MainView.GetInstance().ScaleValue;
            if (!BrowserClientManager.IsBrowserWindowExist(BrowserName))
            {
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo { ParentHandle = new System.Windows.Interop.WindowInteropHelper(MainView.GetInstance()).Handle, Name = BrowserName });
            }
            SetCefSize(ActualWidth * scale, ActualHeight * scale);
        }

        public void SetAdress(string url)
        {
            // Anything not starting with "http" (https included) is taken as relative to the root
            // directory.
            if (!url.StartsWith("http"))
            {
                url = EnvironmentHelper.GetRootDir() + url;
            }
            // isProduction is sent as 1 or 0, not True or False.
            string param = $"port={WebSocketManager.Port}&token={RoomInfo.Token}&roomId={RoomInfo.RoomNo}&userId={RoomInfo.UserId}&isProduction={(RoomInfo.IsProduction ? 1 : 0)}";
            // An address that already has a query gets the session parameters appended with "&",
            // so its own parameters are kept.
            if (url.Contains("?"))
            {
                url = url + "&" + param;
            }
            else
            {
                url = url + "?" + param;
            }
            // Only the logged copy hides the token; the url the page window loads still carries it.
            // A null or empty token skips Replace, which throws on an empty search string.
            string logUrl = string.IsNullOrEmpty(RoomInfo.Token) ? url : url.Replace(RoomInfo.Token, "******");
            LogHelper.Info("跳转链接：" + logUrl);
            if (!BrowserClientManager.IsBrowserWindowExist(BrowserName))
            {
                InitBrowser();
            }
            BrowserClientManager.ChangeAdress(BrowserName, url);
        }

        public void ExecuteJavascript(string js)
        {
            BrowserClientManager.ExecuteScript(BrowserName, js);
        }

        public void ShowDevTools()
        {
            BrowserClientManager.ShowDevTools(BrowserName);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // IsLoaded is static, so InitBrowser runs once per process even if the control is
            // loaded again.
            if (!IsLoaded)
            {
                InitBrowser();
                IsLoaded = true;
            }
        }
        public void SetCefSize(double width, double height) 
        {
            BrowserClientManager.SetBrowserSize(BrowserName, (int)width, (int)height);
        }
    }
}
