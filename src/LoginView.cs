/*
 * A WPF login window that is used as one shared instance and acts on operation arguments held in
 * the shared Argument.Args collection. Both the constructor and the WM_COPYDATA window hook route
 * through ExecOperation, so arguments given at start-up and arguments sent later by another
 * process are handled the same way. The "show" operation passes all arguments to the view model as
 * a hint, "close" exits, and "login" fills in user, room and key and turns on auto-login. Text
 * boxes use their Tag to show and clear a grey placeholder as focus changes.
 */
using CaltaTo.Utils;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaltaTo.Pages
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : Window
    {
        private const int WM_COPYDATA = 0x004A;
        private static LoginView _loginView = null;
        private static object _Lock = new object();
        public static LoginView GetInstance()
        {
            // Returns the window stored in _loginView and creates one only when none exists yet.
            // The constructor also stores itself there, so a window built directly with new
            // becomes the shared instance too.
            if (_loginView == null)
            {
                lock (_Lock)
                {
                    _loginView = new LoginView();
                }
            }
            return _loginView;
        }
        /// <summary>
        /// Placeholder pattern in which {0} is filled with each TextBox's Tag. GetFocusEvent
        /// compares the box text against this same formatted string.
        /// </summary>
        string placeHolderText = "请输入{0}";
        Storyboard story;
        public LoginView()
        {
            InitializeComponent();
            this.Topmost = true;
            // Only the login operation makes the main window the owner of this one.
            if (Argument.Args["Operation"] == "login")
            {
                this.Owner = MainView.GetInstance();
            }
            // Stored before ExecOperation runs, so GetInstance already returns this window while
            // the start-up operation is handled.
            _loginView = this;
            ShowInTaskbar = false;
            story = this.Resources["waiting"] as Storyboard;
            // Handles the start-up arguments at once; arguments sent later arrive through WndProc.
            ExecOperation();
        }
        
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the window handle, which exists only from OnSourceInitialized on, so
            // it can't be added in the constructor.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// GotFocus事件 添加文字确定
        /// </summary>       
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GetFocusEvent(object sender, EventArgs e)
        {
            TextBox sdr = sender as TextBox;
            // The box is cleared only while it still shows its own placeholder, so text the user
            // typed survives a focus change.
            if (sdr.Text == string.Format(placeHolderText, ((TextBox)sdr).Tag))
            {
                sdr.Text = string.Empty;
                sdr.Foreground = new SolidColorBrush(Colors.Black);
            }
        }
        /// <summary>
        /// 失去焦点文字 更改默认文字显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LoseFocusEvent(object sender, EventArgs e)
        {
            TextBox sdr = sender as TextBox;
            // Whitespace-only input counts as empty and is replaced by the grey placeholder.
            if (string.IsNullOrWhiteSpace(sdr.Text))
            {
                sdr.Text = string.Format(placeHolderText, (sdr).Tag);
                sdr.Foreground =
                    new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#C3C5CF"));
            }
        }

        private void WindowClose(object sender, RoutedEventArgs e)
        {
            Close();  
            // After the window closes, every process whose name is CaltaTo is killed.
            foreach (Process p in Process.GetProcessesByName("CaltaTo"))
            {
                p.Kill();
            }
        }

        private void WindowMin(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ContentControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        public void HideLogin()
        {
            Visibility = Visibility.Collapsed;
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                // Earlier arguments are cleared first so keys from a previous message don't carry
                // into this operation.
                Argument.Args.Clear();
                // lParam points to a COPYDATASTRUCT from the sending process; its lpData holds the
                // serialized arguments that DeserializeArgs loads into Argument.Args.
                var copyDataStruct = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));

                Argument.DeserializeArgs(copyDataStruct.lpData);
                ExecOperation();
                // Restores the window from a minimized state and brings it forward.
                this.WindowState = WindowState.Normal;
                this.Activate();
            }
            // Returning zero without setting handled lets WPF go on processing every message,
            // including WM_COPYDATA.
            return IntPtr.Zero;
        }

        public void ExecOperation()
        {
            // With no arguments at all, nothing happens.
            if (Argument.Args.Count > 0)
            {
                // The name is lowered before matching, so "Login" reaches the login case.
                switch (Argument.Args["Operation"].ToLower() as string)
                {
                    case "show":
                        LoginViewModel.GetInstance().ShowHint(JsonConverter.Serialize(Argument.Args));
                        break;
                    case "close":
                        Environment.Exit(0);
                        break;
                    case "login":
                        LoginViewModel.GetInstance().UserName = Argument.Args["userId"];
                        LoginViewModel.GetInstance().RoomNo = Argument.Args["roomId"];
                        Model.RoomInfo.BKey = Argument.Args["key"];
                        LoginViewModel.GetInstance().IsAutoLogin = true;
                        break;
                    case "dectectinstall":
                        break;
                    default: break;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ProcessManager.KillProgress("CaltaTo");
            // Only when the launcher started the client is it asked to show its window again.
            if (Model.Const.InvokeType == Model.InvokeType.CreateByLauncher)
                PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage { Moudle = "MainWindow",Action="ShowWindow" }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows a modal 400 by 200 confirmation. Only OK kills all CaltaTo processes; Cancel
            // just writes a log entry and leaves the program running.
            MessageViewModel model = new MessageViewModel(new MessageBoxInfo
            {
                MessageType = MessageType.Confirm,
                ShowText = "是否关闭当前程序",
                Opcity = 0,
                Width = 400,
                Height = 200
            });
            var dg = new MessageView(model);
            // Handlers are added with +, so any already attached to the model are kept.
            model.OkEvent = model.OkEvent + (() =>
            {
                ProcessManager.KillAllProcess("CaltaTo");
            });
            model.CancelEvent = model.CancelEvent + (() =>
            {
                Utils.Logger.LogHelper.Info("初始化：关闭当前实例");
            });
            dg.ShowDialog();
        }

        #region 加载动画
        /// <summary>
        /// 登录页面加载动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the waiting storyboard on the image. The true argument makes it controllable,
            // so it can later be paused or stopped.
            story.Begin(image, true);
        }
        #endregion
    }
}
