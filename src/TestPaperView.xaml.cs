/*
 * Test paper window that owns no browser of its own and acts on an embedded browser found through
 * BrowserClientManager by the name "智学网校-试卷". It is owned by the main window, centered, and kept
 * out of the taskbar. Hiding it, rather than closing it, keeps the singleton window usable for
 * later calls. It also reads and switches the current input language through WinForms
 * InputLanguage.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace CaltaTo.Pages
{
    /// <summary>
    /// TestPaperView.xaml 的交互逻辑
    /// </summary>
    public partial class TestPaperView : System.Windows.Window
    {
        /// <summary>
        /// 单例实例
        /// </summary>
        private static TestPaperView _instance = null;
        /// <summary>
        /// 异步锁
        /// </summary>
        private static object _Lock = new object();

        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        public static TestPaperView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    // Only built while _instance is null; the constructor also stores itself, so
                    // later calls get the same window.
                    _instance = new TestPaperView();  //初始化实例
                }
            }
            return _instance;
        }

        
        public TestPaperView()
        {
            _instance = this;
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // The window gets no taskbar entry of its own and is tied to the main window as its
            // owner.
            ShowInTaskbar = false;
            Owner = MainView.GetInstance();
            InitBrowser();

        }

        public void InitBrowser()
        {
            
        }
        

        public void ExecuteJavascript(string js)
        {
            // The name must match the name the browser was registered under, or the script has no
            // target.
            BrowserClientManager.ExecuteScript("智学网校-试卷", js);
        }

        public void ShowDevTools()
        {
            BrowserClientManager.ShowDevTools("智学网校-试卷");
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideWindow(object sender, RoutedEventArgs e)
        {
            // Hide keeps the window object alive, so GetInstance can show the same window again.
            Hide();
        }

        /// <summary>
        /// 获取当前输入法语言
        /// </summary>
        /// <returns></returns>
        private string GetCultureType()
        {
            // Returns the culture name of the active input language, for example "zh-CN" or
            // "en-US".
            return InputLanguage.CurrentInputLanguage.Culture.Name;
        }

        /// <summary>
        /// 切换输入法语言
        /// </summary>
        /// <param name="cultureType"></param>
        public void SwitchToLanguageMode(string cultureType)
        {
            // The switch only happens when an installed input language has exactly this culture
            // name; otherwise the call does nothing.
            if (InputLanguage.InstalledInputLanguages.Cast<InputLanguage>().Any(i => i.Culture.Name == cultureType))
            {
                InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(CultureInfo.GetCultureInfo(cultureType));
            }
        }

    }
}
