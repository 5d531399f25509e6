/*
 * The application's main WPF window. It sizes itself to the work area and registers global
 * Ctrl+arrow hotkeys plus one Alt hotkey. It hooks its window procedure so those hotkeys either
 * page and step through the whiteboard or drive the media player, and so a WM_COPYDATA "Active"
 * request can bring it up maximized. On load it hands window-control delegates to its
 * MainViewModel, which can then hide, close, resize and query handles without holding the window.
 * Maximize and restore hide the overlay windows, change state, and recompute the ScaleValue
 * dependency property from the actual size before showing the overlays again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Binding = System.Windows.Data.Binding;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using DragDrop = System.Windows.DragDrop;
using Image = System.Windows.Controls.Image;
using Panel = System.Windows.Controls.Panel;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using System.Security.Cryptography;
using System.Drawing.Drawing2D;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using System.Web;

#pragma warning disable 1591
namespace CaltaTo.Pages
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : System.Windows.Window, IComponentConnector
    {
        /// <summary>
        /// Shared window reference. The constructor also assigns it, so any MainView that gets
        /// constructed becomes the one GetInstance returns from then on.
        /// </summary>
        public static MainView instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// Constructs a MainView on first use, otherwise returns instance. Because the constructor
        /// overwrites instance, this returns the most recently built window.
        /// </summary>
        public static MainView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new MainView();
                }
            }
            return instance;
        }

        /// <summary>
        /// 依赖属性 [缩放倍率]
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty =
            DependencyProperty.Register("ScaleValue", typeof(double), typeof(MainView),
                new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        /// <summary>
        /// The window starts minimized and centred at 80% of the work area in each direction. For
        /// example, a 1920x1040 work area gives 1536x832. TopToolBar is wired as the drag handle
        /// for the borderless move.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
            instance = this;
            TopToolBar.MouseLeftButtonDown += new MouseButtonEventHandler(Window_MouseLeftButtonDown);
            var workArea = SystemParameters.WorkArea;
            this.Width = workArea.Width * 0.8;
            this.Height = workArea.Height * 0.8;
            // It stays minimized until something raises it, such as the WM_COPYDATA "Active"
            // request in WndProc, which activates and maximizes it.
            this.WindowState = WindowState.Minimized;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Setting Topmost to true and then false pulls this window to the front without
            // leaving it pinned. The capture tool is toggled false then true, so it ends up
            // topmost again, above this window.
            this.Activated += (sender, e) =>
            {
                this.Topmost = true;
                this.Topmost = false;
                ScreenCaptureToolView.GetInstance().Topmost = false;
                ScreenCaptureToolView.GetInstance().Topmost = true;
            };

            SystemParameters.StaticPropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "WorkArea" && this.WindowState == WindowState.Maximized)
                {
                    var workAreaHeight = SystemParameters.WorkArea.Top;
                    var workAreaLeft = SystemParameters.WorkArea.Left;
                    var workInt = SystemParameters.PrimaryScreenWidth;

                    var workWidth = SystemParameters.WorkArea.Right;

                    var workInts = SystemParameters.PrimaryScreenHeight;

                    var workHeight = SystemParameters.WorkArea.Bottom;

                }

            };
            // The media list buttons are switched off once, at construction, for RoomPlayerType 1.
            if (RoomInfo.RoomPlayerType == 1)
                //隐藏媒体按钮
                MediaListViewModel.GetInstance().IsEnableButton = false;

        }

        /// <summary>
        /// WindowInteropHelper.Handle is IntPtr.Zero until the Win32 window has been created, so
        /// this is only meaningful after source initialization.
        /// </summary>
        public IntPtr GetHwnd()
        {
            return new System.Windows.Interop.WindowInteropHelper(this).Handle;
        }


        /// <summary>
        /// Taken from DataContext on load, and read again in BindingEvent.
        /// </summary>
        private MainViewModel vm;

        /// <summary>
        /// The view-model wiring only runs when DataContext is a MainViewModel. That wiring binds
        /// the delegates, notifies the view model, makes the whiteboard popup follow moves and
        /// resizes, and sends WM_SETREDRAW with wParam 0 to VideoPanel, which stops that window
        /// from redrawing. The Activated handler below is added whatever the DataContext is.
        /// </summary>
        private void LiveMainView_Loaded(object sender, RoutedEventArgs e)
        {
            vm = this.DataContext as MainViewModel;
            if (vm != null)
            {
                this.BindingEvent();
                vm.MainViewLoaded();
                this.LocationChanged += WhiteBoardView.GetInstance().HandleMovePopup;
                this.SizeChanged += WhiteBoardView.GetInstance().HandleMovePopup;
                //解决MediaPlayer IE内核兼容闪屏
                SendMessage(VideoPanel.Handle, WM_SETREDRAW, 0, IntPtr.Zero);
            }
            // On each activation MovePopup is called again on the whiteboard view.
            this.Activated += (s, ev) =>
            {
                WhiteBoardView.GetInstance().MovePopup();
            };
        }
        /// <summary>
        /// Used here only with WM_SETREDRAW and a wParam of 0.
        /// </summary>
        [DllImport("user32")]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);

        /// <summary>
        /// Registers a system-wide hotkey. Each press arrives at this window as WM_HOTKEY, with the
        /// id in wParam.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);
        /// <summary>
        /// Ids passed to RegisterHotKey and compared against wParam in WndProc.
        /// </summary>
        private const int HOTKEYID_Up = 39321;
        private const int HOTKEYID_Down = 39320;
        private const int HOTKEYID_Left = 39319;
        private const int HOTKEYID_Right = 39318;
        /// <summary>
        /// Modifier flags for the fsModifiers argument of RegisterHotKey.
        /// </summary>
        public const int MOD_ALT = 0x0001;
        public const int MOD_CONTROL = 0x0002;
        public const int MOD_SHIFT = 0x0004;
        public const int MOD_NOREPEAT = 0x0400;
        public const int WM_HOTKEY = 0x0312;
        public const int DSIX = 54;
        private const int WM_SETREDRAW = 11;
        /// <summary>
        /// Time of the last arrow hotkey that was acted on. All four directions share it, so any
        /// second press within 200 ms is dropped. For example, Right accepted at t=0, Left at 150
        /// ms ignored, Left at 250 ms accepted.
        /// </summary>
        private static DateTime MediaHotKeyTriggerTime { get; set; }
        private const int WM_COPYDATA = 0x4A;   //进程间通讯
        /// <summary>
        /// The HWND exists by the time this runs, so hotkeys can be registered and the message hook
        /// attached here. HOTKEYID_Up is registered twice, with Alt plus key code 33 and with
        /// Ctrl+Up, so both combinations reach the Up case in WndProc.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            RegisterHotKey(windowHandle, HOTKEYID_Up, MOD_ALT, 33);
            RegisterHotKey(windowHandle, HOTKEYID_Up, MOD_CONTROL, (uint)VirtualKey.UP);
            RegisterHotKey(windowHandle, HOTKEYID_Down, MOD_CONTROL, (uint)VirtualKey.DOWN);
            RegisterHotKey(windowHandle, HOTKEYID_Right, MOD_CONTROL, (uint)VirtualKey.RIGHT);
            RegisterHotKey(windowHandle, HOTKEYID_Left, MOD_CONTROL, (uint)VirtualKey.LEFT);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(WndProc);
        }
       /// <summary>
       /// After the copy-data case, the message's wParam is compared with the four hotkey ids.
       /// Every path returns IntPtr.Zero and leaves handled false, so WPF still processes the
       /// message normally. Each case body has its own empty catch, and so does the whole switch,
       /// so a failure in paging or playback ends silently.
       /// </summary>
       private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //进程间通讯
            switch (msg)
            {
                // lParam points to a COPYDATASTRUCT. Its lpData is parsed as JSON, and an "Active"
                // Operation posts Activate plus maximize to the dispatcher. A null parse result
                // returns straight away, skipping the hotkey checks.
                case (WM_COPYDATA):
                    {
                        var cd = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                        var s = JsonConverter.Deserialize<dynamic>(cd.lpData);
                        if (s == null)
                        {
                            return IntPtr.Zero;
                        }
                        else
                        {
                            // With "as string", a missing key or a non-string Operation yields
                            // null, so nothing is done.
                            string type = s["Operation"] as string;
                            if (type != null && type == "Active")
                                Model.DispatcherManager.BeginInvoke(new Action(() => { Activate();WindowState = WindowState.Maximized; }), DispatcherPriority.Normal);
                        }
                    }
                    break;
            }
            // CTRL UP /ALT UP 配套翻页
            try
            {
                // On a 64-bit process, a wParam outside Int32 range makes ToInt32 throw. The outer
                // catch swallows that and the method returns zero.
                int vk = wParam.ToInt32();
                switch (vk)
                {
                    // Ctrl+Right. For the player-driven boards it resumes and seeks forward;
                    // otherwise it dispatches on the selected board type.
                    case HOTKEYID_Right:
                        try
                        {
                            // Users whose role is "ASSISTANT" get no action from any of the four
                            // hotkeys.
                            if (Const.Role == "ASSISTANT")
                                return IntPtr.Zero;
                            // Debounce check against the shared timestamp. The timestamp is
                            // updated before the action runs, so a press that throws still counts.
                            if (DateTime.Now - MediaHotKeyTriggerTime > TimeSpan.FromMilliseconds(200))
                            {
                                MediaHotKeyTriggerTime = DateTime.Now;
                                // When a type 1 file is loaded in the player and the selected
                                // board is Blank, Video or Audio, the arrow keys drive playback.
                                // The break leaves the hotkey switch, so the board-type switch
                                // below is skipped.
                                if (PocketPlayerManager.File != null && (int)PocketPlayerManager.File.Type == 1)
                                {
                                    // If the whiteboard list has no selectedItem, this throws and
                                    // the case's empty catch ends the handling.
                                    var selectedType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                    if (selectedType == WhiteboardType.Blank || selectedType == WhiteboardType.Video || selectedType == WhiteboardType.Audio)
                                    {
                                        PocketPlayerManager.Resume();
                                        PocketPlayerManager.Forward();
                                        break;
                                    }
                                }
                                // For Image and Courseware boards Right turns to the next page. For WordDoc
                                // boards it seeks forward in the player. Other board types do
                                // nothing.
                                var whiteboardType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                // The break inside the WordDoc block only leaves this inner
                                // switch. The hotkey case then ends at the break after its catch.
                                switch (whiteboardType)
                                {
                                    case WhiteboardType.Courseware:
                                    case WhiteboardType.Image:
                                        WhiteBoardViewModel.GetInstance().GoToNextPage();
                                        break;
                                    case WhiteboardType.WordDoc:
                                        {
                                            PocketPlayerManager.Resume();
                                            PocketPlayerManager.Forward();
                                            break;
                                        }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        break;
                    // Ctrl+Left mirrors Right. The player is resumed and moved backward, and
                    // Courseware and Image boards call GoToLastPage.
                    case HOTKEYID_Left:
                        try
                        {
                            if (Const.Role == "ASSISTANT")
                                return IntPtr.Zero;
                            if (DateTime.Now - MediaHotKeyTriggerTime > TimeSpan.FromMilliseconds(200))
                            {
                                MediaHotKeyTriggerTime = DateTime.Now;
                                if (PocketPlayerManager.File != null && (int)PocketPlayerManager.File.Type == 1)
                                {
                                    var selectedType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                    if (selectedType == WhiteboardType.Blank || selectedType == WhiteboardType.Video || selectedType == WhiteboardType.Audio)
                                    {
                                        PocketPlayerManager.Resume();
                                        PocketPlayerManager.Backward();
                                        break;
                                    }
                                }
                                var whiteboardType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                switch (whiteboardType)
                                {
                                    case WhiteboardType.Courseware:
                                    case WhiteboardType.Image:
                                        WhiteBoardViewModel.GetInstance().GoToLastPage();
                                        break;
                                    case WhiteboardType.WordDoc:
                                        {
                                            PocketPlayerManager.Resume();
                                            PocketPlayerManager.Backward();
                                            break;
                                        }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        break;
                    // Ctrl+Down mirrors the layout of the Right case. In the player cases it
                    // lowers the volume, and Courseware and Image boards call NextStep.
                    case HOTKEYID_Down:
                        try
                        {
                            if (Const.Role == "ASSISTANT")
                                return IntPtr.Zero;
                            if (DateTime.Now - MediaHotKeyTriggerTime > TimeSpan.FromMilliseconds(200))
                            {
                                MediaHotKeyTriggerTime = DateTime.Now;
                                if (PocketPlayerManager.File != null && (int)PocketPlayerManager.File.Type == 1)
                                {
                                    var selectedType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                    if (selectedType == WhiteboardType.Blank || selectedType == WhiteboardType.Video || selectedType == WhiteboardType.Audio)
                                    {
                                        PocketPlayerManager.VolumeDown();
                                        break;
                                    }
                                }
                                var whiteboardType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                // For Image and Courseware boards Down and Up move through steps, not pages. For
                                // WordDoc boards they change the volume.
                                switch (whiteboardType)
                                {
                                    case WhiteboardType.Courseware:
                                    case WhiteboardType.Image:
                                        WhiteBoardViewModel.GetInstance().NextStep();
                                        break;
                                    case WhiteboardType.WordDoc:
                                        {
                                            PocketPlayerManager.VolumeDown();
                                            break;
                                        }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        break;
                    // Reached by both Ctrl+Up and the Alt registration. In the player cases it
                    // raises the volume, and Courseware and Image boards call PrevStep.
                    case HOTKEYID_Up:
                        try
                        {
                            if (Const.Role == "ASSISTANT")
                                return IntPtr.Zero;
                            if (DateTime.Now - MediaHotKeyTriggerTime > TimeSpan.FromMilliseconds(200))
                            {
                                MediaHotKeyTriggerTime = DateTime.Now;
                                if (PocketPlayerManager.File != null && (int)PocketPlayerManager.File.Type == 1)
                                {
                                    var selectedType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                    if (selectedType == WhiteboardType.Blank || selectedType == WhiteboardType.Video || selectedType == WhiteboardType.Audio)
                                    {
                                        PocketPlayerManager.VolumeUp();
                                        break;
                                    }
                                }
                                var whiteboardType = WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.Type;
                                switch (whiteboardType)
                                {
                                    case WhiteboardType.Courseware:
                                    case WhiteboardType.Image:
                                        WhiteBoardViewModel.GetInstance().PrevStep();
                                        break;
                                    case WhiteboardType.WordDoc:
                                        {
                                            PocketPlayerManager.VolumeUp();
                                            break;
                                        }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        break;

                }
            }
            catch (Exception ex)
            {

            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Points the view model's delegates at this window's methods, so view-model code can act
        /// on the window through them. It does nothing when DataContext is not a MainViewModel.
        /// </summary>
        private void BindingEvent()
        {
            vm = this.DataContext as MainViewModel;
            if (vm == null)
            {
                return;
            }


            // GetRecordWnd hands out VideoPanel's handle and GetMainWnd hands out the window's own
            // handle.
            vm.GetRecordWnd = this.GetRecordWnd;
            vm.GetMainWnd = this.GetMainWnd;
            vm.SetWindowState = this.SetWindowState;
            vm.CalculateScale = this.CalculateScale;
            vm.CloseWindow = this.CloseWindow;
            vm.HideWindow = HideWindow;
            vm.ActiveWindow = this.ActiveWindow;


        }

        /// <summary>
        /// Uses the same Topmost true/false toggle as the constructor to raise the window, then
        /// gives it focus.
        /// </summary>
        public void ActiveWindow()
        {
            this.Topmost = true;
            this.Topmost = false;
            this.Activate();
        }

        /// <summary>
        /// VideoPanel is the same panel whose redraw is switched off on load.
        /// </summary>
        public IntPtr GetRecordWnd()
        {
            return this.VideoPanel.Handle;
        }

        public IntPtr GetMainWnd()
        {
            return new System.Windows.Interop.WindowInteropHelper(this).Handle;
        }
        /// <summary>
        /// DragMove needs the left button to be down. It is only attached to TopToolBar's
        /// MouseLeftButtonDown, so dragging the toolbar moves the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            this.DragMove();

        }
        /// <summary>
        /// 点击最大化按钮  最大化/还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            ChangeMainWindowState();
        }
        /// <summary>
        /// The loop is posted to the dispatcher, so it runs later on the UI thread. Windows whose
        /// Name equals windowName are hidden. An empty windowName hides every window of the
        /// application, this one included.
        /// </summary>
        public void HideWindow(string windowName = "")
        {
            Model.DispatcherManager.BeginInvoke(new Action(() =>
            {
                foreach (var w in System.Windows.Application.Current.Windows)
                {
                    if (((Window)w).Name == windowName || windowName == "")
                    {
                        ((Window)w).Hide();
                    }
                }
            }), DispatcherPriority.Normal);
        }
        /// <summary>
        /// Re-asserts the capture tool as topmost, using the same false-then-true toggle as the
        /// constructor's Activated handler.
        /// </summary>
        private void MainWindow_OnActivated(object sender, EventArgs e)
        {
            ScreenCaptureToolView.GetInstance().Topmost = false;
            ScreenCaptureToolView.GetInstance().Topmost = true;
        }

        /// <summary>
        /// Toggles between maximized and normal. IsStopResize is set and the cover, the
        /// whiteboard's dynamic panel and MediaHost are hidden for the whole transition. After the
        /// state change it reports the change, then rescales, resizes the tabs and the whiteboard,
        /// and rescales again. Only then are the overlays shown, IsStopResize cleared and CoverView
        /// repositioned.
        /// </summary>
        public async void ChangeMainWindowState()
        {
            MainViewModel.GetInstance().IsStopResize = true;
            CoverView.GetInstance().CoverWindow.Opacity = 0;
            WhiteBoardView.GetInstance().DynamicWinPanel.Visible = false;
            MediaHost.Visibility = Visibility.Hidden;

            // The await resumes on the UI thread, because the call comes from a button handler.
            await Task.Delay(200);


            // Reported flag: 1 when restoring to Normal, 0 when maximizing.
            int isResizeWindow = 1;

            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                btnMax.Tag = "Max";
                isResizeWindow = 1;

                // These status values are the starting points for the btnMax hover state machine
                // below.
                MainViewModel.GetInstance().mainWindowSizeStatus = (int)MainViewModel.MainWindowSizeStatus.NormalMouseLeave;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
                btnMax.Tag = "Recover";
                isResizeWindow = 0;

                MainViewModel.GetInstance().mainWindowSizeStatus = (int)MainViewModel.MainWindowSizeStatus.MaxMouseLeave;
            }

            // Reports the change for the current user, using the courseId and lessonId launch
            // arguments.
            UserActionManager.ChangeWindowState(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"],
                isResizeWindow);

            // CalculateScale reads ActualWidth and ActualHeight. It runs before and after the tab
            // and whiteboard resizing, with DoEvents calls and a 200 ms wait in between.
            CalculateScale();
            App.DoEvents();
            await Task.Delay(200);
            App.DoEvents();


            WhiteBoardListViewModel.GetInstance().SetTabWith();
            App.DoEvents();
            WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
            CalculateScale();

            // Shows what was hidden at the start and clears IsStopResize. CoverView is
            // repositioned last, once the window has its new size.
            CoverView.GetInstance().CoverWindow.Opacity = 1;
            WhiteBoardView.GetInstance().DynamicWinPanel.Visible = true;
            MediaHost.Visibility = Visibility.Visible;
            MainViewModel.GetInstance().IsStopResize = false;
            CoverView.GetInstance().SetWindowPosition();
        }

        /// <summary>
        /// Exposed to the view model through SetWindowState, which also activates the window.
        /// </summary>
        public void SetWindowState(WindowState state)
        {
            this.WindowState = state;
            this.Activate();
        }

        /// <summary>
        /// 窗口最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            // MovePopup runs right after minimizing so the whiteboard popup follows the window's
            // state.
            this.WindowState = WindowState.Minimized;
            WhiteBoardView.GetInstance().MovePopup();

        }

        /// <summary>
        /// On hover, MaxMouseLeave or NormalMouseEnter becomes NormalMouseEnter, and any other
        /// status becomes MaxMouseEnter. For example, right after maximizing (MaxMouseLeave),
        /// entering gives NormalMouseEnter.
        /// </summary>
        private void btnMax_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

            if (MainViewModel.GetInstance().mainWindowSizeStatus == (int)MainViewModel.MainWindowSizeStatus.MaxMouseLeave ||
                MainViewModel.GetInstance().mainWindowSizeStatus ==
                (int)MainViewModel.MainWindowSizeStatus.NormalMouseEnter)
            {
                MainViewModel.GetInstance().mainWindowSizeStatus =
                    (int)MainViewModel.MainWindowSizeStatus.NormalMouseEnter;
            }
            else
            {
                MainViewModel.GetInstance().mainWindowSizeStatus = (int)MainViewModel.MainWindowSizeStatus.MaxMouseEnter;
            }
        }

        /// <summary>
        /// On leaving, NormalMouseEnter or MaxMouseLeave becomes MaxMouseLeave, and anything else
        /// becomes NormalMouseLeave. Each enter/leave pair therefore returns to the status
        /// ChangeMainWindowState set. For example, NormalMouseLeave goes to MaxMouseEnter and then
        /// back to NormalMouseLeave.
        /// </summary>
        private void btnMax_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (MainViewModel.GetInstance().mainWindowSizeStatus == (int)MainViewModel.MainWindowSizeStatus.NormalMouseEnter ||
                MainViewModel.GetInstance().mainWindowSizeStatus ==
                (int)MainViewModel.MainWindowSizeStatus.MaxMouseLeave)
            {
                MainViewModel.GetInstance().mainWindowSizeStatus = (int)MainViewModel.MainWindowSizeStatus.MaxMouseLeave;
            }
            else
            {
                MainViewModel.GetInstance().mainWindowSizeStatus =
                    (int)MainViewModel.MainWindowSizeStatus.NormalMouseLeave;
            }
        }

        /// <summary>
        /// 全屏白板和视频最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ResizeWhiteboardToFullScreen(EventArgs e)
        {
            // Toggles on the rounded height of ResizeHeight1. A height of 120.6 rounds to 121, so
            // the rows and column collapse to 0, CoverView hides and WindowsState becomes 1. A
            // height of 0.4 rounds to 0 and counts as collapsed, so sizes are restored from each
            // element's Tag and WindowsState becomes 2. A null Tag converts to 0.
            if (Convert.ToInt32(ResizeHeight1.Height.Value) > 0)
            {
                ResizeHeight1.Height = new GridLength(0);
                ResizeHeight2.Height = new GridLength(0);
                ResizeWidth1.Width = new GridLength(0);
                CoverView.GetInstance().Visibility = Visibility.Hidden;

                WhiteBoardViewModel.GetInstance().WindowsState = 1;
            }
            else
            {
                ResizeHeight1.Height = new GridLength(Convert.ToInt32(ResizeHeight1.Tag));
                ResizeHeight2.Height = new GridLength(Convert.ToInt32(ResizeHeight2.Tag));
                ResizeWidth1.Width = new GridLength(Convert.ToInt32(ResizeWidth1.Tag));
                CoverView.GetInstance().Visibility = Visibility.Visible;
                WhiteBoardViewModel.GetInstance().WindowsState = 2;
            }
        }

        /// <summary>
        /// Same name matching and dispatcher posting as HideWindow, but the matching windows are
        /// closed. An empty name targets every window of the application.
        /// </summary>
        public void CloseWindow(string windowName = "")
        {
            Model.DispatcherManager.BeginInvoke(new Action(() =>
            {
                foreach (var w in System.Windows.Application.Current.Windows)
                {
                    if (((Window)w).Name == windowName || windowName == "")
                    {
                        ((Window)w).Close();
                    }
                }
            }), DispatcherPriority.Normal);
        }


        /// <summary>
        /// Keeps CoverView aligned with the window whenever the window moves.
        /// </summary>
        public void Window_LocationChanged(object sender, EventArgs e)
        {
            CoverView.GetInstance().SetWindowPosition();
        }

        /// <summary>
        /// Coerce callback registered with ScaleValueProperty. It forwards to the instance
        /// override, and any object that is not a MainView gets its value back unchanged.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {

            MainView mainView = o as MainView;
            if (mainView != null)
                return mainView.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        /// <summary>
        /// Forwards old and new values to the instance override when the owner is a MainView.
        /// </summary>
        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MainView mainView = o as MainView;
            if (mainView != null)
                mainView.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// NaN becomes 1.0, and anything below 0.1 is raised to 0.1. For example, 0.05 becomes 0.1,
        /// while 0.8 and any larger value pass through.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;
            value = Math.Max(0.1, value);
            return value;

        }

        /// <summary>
        /// Empty hook that subclasses can override to react to ScaleValue changes.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        /// <summary>
        /// CLR wrapper around the dependency property. Every SetValue goes through the coercion
        /// above.
        /// </summary>
        public double ScaleValue
        {
            get { return (double)GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }

        /// <summary>
        /// Scale is the smaller of ActualHeight/768 and ActualWidth/1366. For 1536x832 that gives
        /// 832/768 ≈ 1.083 against 1536/1366 ≈ 1.124, so 1.083. It is logged, passed through the
        /// coerce callback, and coerced again by SetValue.
        /// </summary>
        public void CalculateScale()
        {
            
                var _scaleY = this.ActualHeight / 768.0;
                var _scaleX = Math.Min(this.ActualWidth / 1366.0, _scaleY);
                string str = string.Format("缩放发生变化，当前缩放比：{0}", _scaleX);
                LogHelper.Info(str);
                this.ScaleValue = (double)OnCoerceScaleValue(this.LiveMainView, _scaleX);
        }


        /// <summary>
        /// This is the only drag handler that sets DropAreaDisplay to true. DragLeave, DragOver and
        /// Drop all clear it.
        /// </summary>
        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            MediaListViewModel.GetInstance().DropAreaDisplay = true;
        }

        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            MediaListViewModel.GetInstance().DropAreaDisplay = false;
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            MediaListViewModel.GetInstance().DropAreaDisplay = false;
        }

        private void LiveMainView_Drop(object sender, DragEventArgs e)
        {
            MediaListViewModel.GetInstance().DropAreaDisplay = false;
        }

        private void whiteBoardImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            

        }
        private void whiteBoardImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            
        }
        /// <summary>
        /// 主界面关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LiveMainView_Closing(object sender, CancelEventArgs e)
        {
            MainViewModel.GetInstance().CloseProgramAPP("1");
            e.Cancel = true;
        }
    }

}
