/*
 * Hosts a browser page in a WPF window that is owned by the main view and kept on top, reached
 * through one shared instance. The browser itself is held by BrowserClientManager under a fixed
 * name, and every call here addresses it by that name. SetAdress builds the page URL with session
 * parameters, then on the dispatcher recreates the browser if needed, navigates and shows it.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Sentry;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using File = System.IO.File;

namespace CaltaTo.Pages
{
    public partial class ExcellentStudentListView : Window
    {
        /// <summary>
        /// Any construction overwrites this, so GetInstance returns the most recently built window.
        /// </summary>
        private static ExcellentStudentListView _instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// Static and shared by all instances, so the Loaded handler creates the browser only the
        /// first time any instance loads.
        /// </summary>
        public static bool IsLoaded { get; set; }
        /// <summary>The render-process window that shows the list page.</summary>
        private const string BrowserName = "智学网校-优秀学员";

        public static ExcellentStudentListView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExcellentStudentListView();
                }
            }
            return _instance;
        }

        public ExcellentStudentListView()
        {
            _instance = this;
            this.InitializeComponent();
            this.Owner = MainView.GetInstance();
            this.Topmost = true;
        }

        public void InitBrowser()
        {
            // WPF sizes are device-independent; the scale factor turns them into pixels, e.g. 800
            // wide at 1.25 gives 1000.
            var scaleValue = MainView.GetInstance().ScaleValue;
            // The list page window is made once and then fitted to this view.
            if (!BrowserClientManager.IsBrowserWindowExist(BrowserName))
            {
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo { ParentHandle = new WindowInteropHelper(MainView.GetInstance()).Handle, Name = BrowserName });
            }
            SetCefSize(ActualWidth * scaleValue, ActualHeight * scaleValue);
        }

        public void SetAdress(string url)
        {
            // Relative paths are resolved against the application root, e.g. "list.html" becomes
            // the root directory followed by "list.html".
            if (!url.StartsWith("http"))
            {
                url = EnvironmentHelper.GetRootDir() + url;
            }
            var str = "port=" + WebSocketManager.Port + "&token=" + RoomInfo.Token + "&roomId=" + RoomInfo.RoomNo + "&userId=" + RoomInfo.UserId + "&isProduction=" + (RoomInfo.IsProduction ? 1 : 0);
            // Session values join an existing query with "&" or start one with "?", e.g.
            // "a.html?x=1" becomes "a.html?x=1&port=...".
            if (url.Contains("?"))
            {
                url = url + "&" + str;
            }
            else
            {
                url = url + "?" + str;
            }



            // Browser work is queued on the dispatcher, and the browser is created again first if
            // it was closed after an earlier CloseWindow.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                if (!BrowserClientManager.IsBrowserWindowExist(BrowserName))
                {
                    InitBrowser();
                }
                BrowserClientManager.ChangeAdress(BrowserName, url);
                BrowserClientManager.ShowBrowser(BrowserName, true, false);
            }), DispatcherPriority.Normal);

            // Only the token value is masked in the log; the other parameters are written as
            // built.
            LogHelper.Info("跳转链接：" + Regex.Replace(url, "token=[^&]*", "token=***"));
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
            if (!IsLoaded)
            {
                InitBrowser();
                IsLoaded = true;
            }
        }
        public void SetCefSize(double width, double height)
        {
            // The casts truncate fractional pixels, e.g. 1000.8 becomes 1000.
            BrowserClientManager.SetBrowserSize(BrowserName, (int)width, (int)height);
        }

        public void CloseWindow()
        {
            // Closes the named browser as well as this window; a later SetAdress creates the
            // browser again.
            BrowserClientManager.CloseWindow(BrowserName);
            this.Close();
        }
    }
}
