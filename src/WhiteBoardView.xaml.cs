/*
 * Drives the whiteboard page's control: it styles the drawing toolbar and its popups with hover
 * and selection brushes, builds the courseware page picker, switches between whiteboard and video
 * panels, and reports sizes, screen positions and native handles of the hosted WinForms panels.
 * Other classes reach it through GetInstance, and XAML wires its event handlers. When a side or
 * bottom panel animates or the board border resizes, it calls CoverView and WhiteBoardViewModel so
 * their sizes follow the layout. A start-class hint popup is reopened after a delay when the
 * window moves, and can be dragged like a title bar.
 */
namespace CaltaTo.Pages
{
    using CaltaTo.BLL;
    using CaltaTo.DAL;
    using CaltaTo.Model;
    using CaltaTo.Utils;
    using CaltaTo.Utils.Logger;
    using Stylet;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using Application = System.Windows.Application;
    using Button = System.Windows.Controls.Button;
    using Color = System.Windows.Media.Color;
    using ComboBox = System.Windows.Controls.ComboBox;
    using Point = System.Windows.Point;
    using Rectangle = System.Windows.Shapes.Rectangle;
    using Screen = System.Windows.Forms.Screen;
    using Size = System.Windows.Size;
    using TextBox = System.Windows.Controls.TextBox;
    using Window = System.Windows.Window;

    /// <summary>
    /// WhiteBoardView.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared instance read by GetInstance. The constructor also stores itself here, so the
        /// most recently constructed view is the one every GetInstance caller sees.
        /// </summary>
        static WhiteBoardView _WhiteBoardView = null;
        private static object _Lock = new object();
        /// <summary>
        /// Returns the shared view and creates one under _Lock only when none exists yet. Because
        /// the constructor assigns the field itself, a view created by XAML or elsewhere also
        /// becomes the instance returned here.
        /// </summary>
        static public WhiteBoardView GetInstance()
        {
            if (_WhiteBoardView == null)
            {
                lock (_Lock)
                {
                    _WhiteBoardView = new WhiteBoardView();
                }
            }
            return _WhiteBoardView;
        }

        /// <summary>
        /// 工具按钮默认色
        /// </summary>
        private System.Windows.Media.Brush toolBtnDefaultColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F4F4F4"));

        /// <summary>
        /// Hover and pressed brushes for the main toolbar buttons. The selected brush also serves
        /// as a marker: the hover handlers compare a button's BorderBrush text against it so that
        /// selected buttons are left alone.
        /// </summary>
        private System.Windows.Media.Brush toolBtnHoverColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC"));
        private System.Windows.Media.Brush toolBtnSelectColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C3C3C3"));

        /// <summary>
        /// Brushes for buttons inside the popups. The selected popup colour has the same value as
        /// the toolbar's selected colour, so the one string check in the hover handlers protects
        /// both kinds of button.
        /// </summary>
        private System.Windows.Media.Brush popBtnDefaultColor { get; set; } = System.Windows.Media.Brushes.White;
        private System.Windows.Media.Brush popBtnHoverColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC"));
        private System.Windows.Media.Brush popBtnSelectColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C3C3C3"));

        /// <summary>
        /// Win32 non-client left-button-down message and the caption hit-test code. Sent together,
        /// they make Windows treat a press as a press on a title bar, which starts a native window
        /// drag.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 2;

        public WhiteBoardView()
        {
            this.InitializeComponent();
            // Assigned before anything reads GetInstance, so the GetInstance calls below refer to
            // this object instead of building a second view.
            _WhiteBoardView = this;
            SetToolButtonBehavior();
            // Sets the background of the hosted WinForms panel, which WPF brushes do not reach.
            this.DynamicWinPanel.BackColor = System.Drawing.Color.White;

            // In a teachroom the start-class hint is closed and its Tag cleared, so MovePopup will
            // not reopen it. The class-over and class-settings buttons are also removed from
            // layout.
            if (RoomInfo.RoomType == RoomType.teachroom)
            {
                GetInstance().StartClassHint.Tag = "";
                GetInstance().StartClassHint.IsOpen = false;
                this.btnClassOver.Visibility = Visibility.Collapsed;
                this.btnClassSet.Visibility = Visibility.Collapsed;

                ClassStatusHintViewModel.GetInstance().ClassStatusHintDisplay = false;
            }
        }


        #region 涂鸦工具栏
        /// <summary>
        /// Wires pressed-state handlers onto the shape and eraser selectors only. Hover handlers go
        /// onto every ToolPanel child and every button in the colour, width, shape and scale
        /// popups. Each child is cast to Button, so those panels are expected to hold only buttons.
        /// </summary>
        private void SetToolButtonBehavior()
        {
            btn_SelectShape.PreviewMouseDown += ButtonMouseDown;
            btn_SelectShape.PreviewMouseUp += ButtonMouseUp;
            btn_SelectEraser.PreviewMouseDown += ButtonMouseDown;
            btn_SelectEraser.PreviewMouseUp += ButtonMouseUp;
            foreach (var child in this.ToolPanel.Children)
            {
                (child as Button).MouseEnter += ButtonMouseEnter;
                (child as Button).MouseLeave += ButtonMouseLeave;
            }

            // Gathers the buttons of the four popup panels into one list so that the same hover
            // handlers are attached in a single pass.
            var popBtnList = new List<Button>();
            foreach (var child in colorBtnPanel.Children)
            {
                popBtnList.Add(child as Button);
            }
            foreach (var child in widthBtnPanel.Children)
            {
                popBtnList.Add(child as Button);
            }
            foreach (var child in shapeBtnPanel.Children)
            {
                popBtnList.Add(child as Button);
            }
            foreach (var child in ScaleBtnPanel.Children)
            {
                popBtnList.Add(child as Button);
            }
            foreach (var child in popBtnList)
            {
                child.MouseEnter += ButtonMouseEnter;
                child.MouseLeave += ButtonMouseLeave;
            }

            this.Loaded += WhiteBoardView_Loaded;
        }

        private void WhiteBoardView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonMouseEnter(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var toolPanle = ToolPanel.Children;
            // Brushes are compared by their ToString text, which for a SolidColorBrush is its
            // colour, such as #FFC3C3C3. A selected button carries a separate brush instance, so
            // reference equality would not match. A selected button keeps its look; any other
            // button gets the toolbar or popup hover brush, depending on which panel holds it.
            if (btn.BorderBrush.ToString() != this.toolBtnSelectColor.ToString())
            {
                if (toolPanle.Contains(btn))
                {
                    btn.Background = this.toolBtnHoverColor;
                    btn.BorderBrush = this.toolBtnHoverColor;
                }
                else
                {
                    btn.Background = this.popBtnHoverColor;
                    btn.BorderBrush = this.popBtnHoverColor;
                }
            }
        }
        private void ButtonMouseLeave(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var toolPanle = ToolPanel.Children;
            // Mirrors ButtonMouseEnter: an unselected button returns to the default brush of its
            // panel, and a selected one stays untouched.
            if (btn.BorderBrush.ToString() != this.toolBtnSelectColor.ToString())
            {
                if (toolPanle.Contains(btn))
                {
                    btn.Background = this.toolBtnDefaultColor;
                    btn.BorderBrush = this.toolBtnDefaultColor;
                }
                else
                {
                    btn.Background = this.popBtnDefaultColor;
                    btn.BorderBrush = this.popBtnDefaultColor;
                }

            }
        }

        /// <summary>
        /// A press changes only Background, not BorderBrush. The hover handlers therefore still
        /// treat the button as unselected.
        /// </summary>
        private void ButtonMouseDown(object sender, EventArgs e)
        {
            (sender as Button).Background = this.toolBtnSelectColor;
        }
        /// <summary>
        /// On release the toolbar hover brush comes back, since the pointer is still over the
        /// button.
        /// </summary>
        private void ButtonMouseUp(object sender, EventArgs e)
        {
            (sender as Button).Background = toolBtnHoverColor;
        }

        /// <summary>
        /// 选择绘图工具后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ToolPanelChange(object sender, EventArgs e)
        {
            // Before marking the new selection, clears the selection look from every shape popup
            // button, every BubblePanel button and every ToolPanel entry whose runtime type is
            // exactly Button. Subclasses and other elements in ToolPanel are skipped by that
            // type-name check.
            foreach (var child in this.shapeBtnPanel.Children)
            {
                (child as Button).Background = popBtnDefaultColor;
                (child as Button).BorderBrush = popBtnDefaultColor;

            }
            foreach (var child in this.ToolPanel.Children)
            {
                if (child.GetType().ToString() == "System.Windows.Controls.Button")
                {
                    (child as Button).Background = toolBtnDefaultColor;
                    (child as Button).BorderBrush = toolBtnDefaultColor;
                }
            }

            foreach (var child in BubblePanel.Children)
            {
                (child as Button).Background = this.popBtnDefaultColor;
                (child as Button).BorderBrush = this.popBtnDefaultColor;
            }

            // Copies the view model's current shape type into btn_Shape's Tag. A null or empty
            // shapetype leaves the previous Tag in place.
            if (!String.IsNullOrEmpty(WhiteBoardViewModel.GetInstance().shapetype))
            {
                this.btn_Shape.Tag = WhiteBoardViewModel.GetInstance().shapetype;
            }
            foreach (var child in this.shapeBtnPanel.Children)
            {
                (child as Button).Background = popBtnDefaultColor;
                (child as Button).BorderBrush = popBtnDefaultColor;
            }
            //选中时更改颜色样式
            if ((sender as Button).Tag.ToString() == "Eraser")
            {
                // Choosing the eraser tool also highlights btn_inEraser next to the clicked
                // button. The sender's Tag must not be null, since ToString is called on it.
                this.btn_inEraser.Background = this.toolBtnSelectColor;
                this.btn_inEraser.BorderBrush = this.toolBtnSelectColor;
            }
            (sender as Button).Background = toolBtnSelectColor;
            (sender as Button).BorderBrush = toolBtnSelectColor;
            // While the eraser popup is open, btn_Eraser is highlighted too, and the popup is then
            // closed whatever its state. The shape popup below is handled the same way with
            // btn_Shape.
            if (clearAll.IsOpen == true)
            {
                btn_Eraser.Background = this.toolBtnSelectColor;
                btn_Eraser.BorderBrush = this.toolBtnSelectColor;
                (sender as Button).Background = toolBtnSelectColor;
                (sender as Button).BorderBrush = toolBtnSelectColor;
            }
            clearAll.IsOpen = false;
            if (popShape.IsOpen == true)
            {
                btn_Shape.Background = this.toolBtnSelectColor;
                btn_Shape.BorderBrush = this.toolBtnSelectColor;
            }
            popShape.IsOpen = false;
        }

        /// <summary>
        /// 右侧选择面板放大
        /// </summary>
        public void RightTabExpandAnimation()
        {
            // Widens RightTab's MaxWidth from 30 to 220. The one-millisecond duration makes the
            // change practically immediate.
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = 30;
            doubleAnimation.To = 220;
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            doubleAnimation.Completed += (s, e) =>
            {
                // After the animation ends, waits for a short timeout and then queues work on the
                // dispatcher, so that CoverView and the whiteboard view model recompute their
                // sizes from the settled layout.
                TimerHelper.SetTimeOut(0.1, () =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        CoverView.GetInstance().SetCoverSize();
                        WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                });
            };
            // The animation holds its To value after completing, so later local MaxWidth
            // assignments have no visible effect while it stays applied.
            this.RightTab.BeginAnimation(MaxWidthProperty, doubleAnimation);

        }

        /// <summary>
        /// 右侧选择面板缩小
        /// </summary>
        public void RightTabCollapsedAnimation()
        {
            // Reverse of RightTabExpandAnimation: MaxWidth goes from 220 back to 30, followed by
            // the same delayed resize of the cover and the whiteboard.
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = 220;
            doubleAnimation.To = 30;
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            doubleAnimation.Completed += (s, e) =>
            {
                TimerHelper.SetTimeOut(0.1, () =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        CoverView.GetInstance().SetCoverSize();
                        WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                });
            };
            this.RightTab.BeginAnimation(MaxWidthProperty, doubleAnimation);

        }

        /// <summary>
        /// 下侧排版面板放大
        /// </summary>
        public void BottomPanelExpandAnimation()
        {
            // Raises the bottom panel's MaxHeight from 0 to 46. Unlike the right tab, the resize
            // is queued from handlers on both Changed and Completed, each time straight onto the
            // dispatcher with no timeout first.
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = 0;
            doubleAnimation.To = 46;
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            doubleAnimation.Changed += (s, e) =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    CoverView.GetInstance().SetCoverSize();
                    WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };

            doubleAnimation.Completed += (s, e) =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    CoverView.GetInstance().SetCoverSize();
                    WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };
            // One animation object drives MaxHeight on both bottomPanel and bottomPanelHeiht, so
            // the two elements grow and shrink together.
            this.bottomPanel.BeginAnimation(MaxHeightProperty, doubleAnimation);
            this.bottomPanelHeiht.BeginAnimation(MaxHeightProperty, doubleAnimation);
        }

        /// <summary>
        /// 下侧排版面板缩小
        /// </summary>
        public void BottomPanelCollapsedAnimation()
        {
            // Reverse of BottomPanelExpandAnimation: both elements shrink from 46 to 0 with the
            // same resize callbacks.
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = 46;
            doubleAnimation.To = 0;
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1));
            doubleAnimation.Changed += (s, e) =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    CoverView.GetInstance().SetCoverSize();
                    WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };
            doubleAnimation.Completed += (s, e) =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    CoverView.GetInstance().SetCoverSize();
                    WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };
            this.bottomPanel.BeginAnimation(MaxHeightProperty, doubleAnimation);
            this.bottomPanelHeiht.BeginAnimation(MaxHeightProperty, doubleAnimation);
        }

        /// <summary>
        /// 获取WinForm窗口句柄
        /// </summary>
        /// <returns></returns>
        public int GetTest()
        {
            // Returns the native window handle of the WinForms host element, narrowed to an Int32.
            return this.windowsFormHost.Handle.ToInt32();
        }

        /// <summary>
        /// 获取动态白板窗口的信息
        /// </summary>
        /// <returns></returns>
        public ControlModel.WinInfo GetWhiteboardInfo()
        {
            // PointToScreen on the WinForms panel gives its top-left corner in screen pixels,
            // which becomes Left and Top. Width and Height are the panel's own size.
            var point = this.DynamicWinPanel.PointToScreen(new System.Drawing.Point(0, 0));
            return new ControlModel.WinInfo()
            {
                Handle = this.DynamicWinPanel.Handle.ToInt32(),
                Width = this.DynamicWinPanel.Width,
                Height = this.DynamicWinPanel.Height,
                Top = Convert.ToInt32(point.Y),   //窗口相对于桌面位置
                Left = Convert.ToInt32(point.X)    //窗口相对于桌面位置
            };
        }

        /// <summary>
        /// 获取动态视频窗口的信息
        /// </summary>
        /// <returns></returns>
        public ControlModel.WinInfo GetVideoInfo()
        {
            // Like GetWhiteboardInfo, but only the handle and size are filled in; no screen
            // position is set.
            return new ControlModel.WinInfo()
            {
                Handle = this.VideoWinPanel.Handle.ToInt32(),
                Width = this.VideoWinPanel.Width,
                Height = this.VideoWinPanel.Height,
            };
        }

        public void SetBoardBorder()
        {
            // The panels fill the board area again, so that CalculateBoardSize fits them to 4:3
            // from the whole area rather than from their last size.
            ControlModel.WinInfo total = GetTotalSize();
            SetDynamicPanelWidth(total.Width);
            SetDynamicPanelHeight(total.Height);
        }

        /// <summary>
        /// 设置白板总宽度
        /// </summary>
        /// <param name="width"></param>
        public void SetDynamicPanelWidth(int width)
        {
            // The width is written to both hosted panels, so the whiteboard and video areas stay
            // the same size whichever one is shown.
            this.DynamicWinPanel.Width = width;
            this.VideoWinPanel.Width = width;
        }

        /// <summary>
        /// 设置白板总高度
        /// </summary>
        /// <param name="height"></param>
        public void SetDynamicPanelHeight(int height)
        {
            this.DynamicWinPanel.Height = height;
            this.VideoWinPanel.Height = height;
        }


        public ControlModel.WinInfo GetTotalSize()
        {
            // Size of the border around the board, taken from ActualWidth and ActualHeight.
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 640.5 becomes
            // 640 and 641.5 becomes 642.
            return new ControlModel.WinInfo()
            {
                Width = Convert.ToInt32(this.borderWhiteBoard.ActualWidth),
                Height = Convert.ToInt32(this.borderWhiteBoard.ActualHeight)
            };
        }

        /// <summary>
        /// 颜色按钮点击弹出颜色popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            // Closing first makes the next assignment a real change, so the popup reopens even
            // when it is already flagged open. The other popup openers below use the same pattern.
            popColor.IsOpen = false;
            popColor.IsOpen = true;
        }

        /// <summary>
        /// 颜色下宽度选中选中样式
        /// </summary>
        /// <param name="sender"></param>
        public void SetBtnBoarder(object sender)
        {
            // Shared by the colour and width popups. Resets every sibling in the clicked button's
            // WrapPanel to the default popup brush, marks the clicked one, then closes both
            // popups, since the caller may be in either. The button's parent must be a WrapPanel
            // whose children are all buttons.
            Button clickBtn = sender as Button;
            foreach (var child in (clickBtn.Parent as WrapPanel).Children)
            {
                var btn = child as Button;
                btn.Background = this.popBtnDefaultColor;
                btn.BorderBrush = this.popBtnDefaultColor;
            }
            clickBtn.Background = this.popBtnSelectColor;
            clickBtn.BorderBrush = this.popBtnSelectColor;
            popSize.IsOpen = false;
            popColor.IsOpen = false;
        }

        /// <summary>
        /// 文字大小popup按钮点击效果
        /// </summary>
        /// <param name="sender"></param>
        public void SetBtnTextSize(object sender)
        {
            // Same selection marking as SetBtnBoarder, for the text-size popup, which is then
            // closed.
            Button clickBtn = sender as Button;
            foreach (var child in (clickBtn.Parent as WrapPanel).Children)
            {
                var btn = child as Button;
                btn.Background = this.popBtnDefaultColor;
                btn.BorderBrush = this.popBtnDefaultColor;
            }
            clickBtn.Background = this.popBtnSelectColor;
            clickBtn.BorderBrush = this.popBtnSelectColor;
            popTextSize.IsOpen = false;
            popTextSize.IsOpen = false;
        }

        public void SetBtnScale(object sender)
        {
            // Marks the chosen scale button within its WrapPanel and closes the scale popup.
            Button clickBtn = sender as Button;

            foreach (var child in (clickBtn.Parent as WrapPanel).Children)
            {
                var btn = child as Button;
                btn.Background = this.popBtnDefaultColor;
                btn.BorderBrush = this.popBtnDefaultColor;
            }
            clickBtn.Background = this.popBtnSelectColor;
            clickBtn.BorderBrush = this.popBtnSelectColor;
            popScale.IsOpen = false;
            popScale.IsOpen = false;
        }
        /// <summary>
        /// Selects by value instead of by click. A button whose Tag is the string form of scale
        /// gets the selected brush (scale 150 matches Tag "150"), and every other one is set to
        /// white. Tags must be strings for Equals to match.
        /// </summary>
        public void SetBtnScale(int scale)
        {
            foreach (var child in GetInstance().ScaleBtnPanel.Children)
            {
                if ((child as Button).Tag.Equals(scale.ToString()))
                {
                    (child as Button).Background = this.popBtnSelectColor;
                    (child as Button).BorderBrush = this.popBtnSelectColor;
                    continue;
                }
                (child as Button).Background = Brushes.White;
                (child as Button).BorderBrush = Brushes.White;
            }
        }


        /// <summary>
        /// 课件预选页面弹出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoursewareIndexPopUp(object sender, RoutedEventArgs e)
        {
            // Rebuilds the page picker each time it opens. It reads the total and current page
            // numbers from the two labels and adds one button per page, numbered from 1. With a
            // total of 0 no buttons are added.
            this.CourewarePageList.Children.Clear();
            int pageAmount = Convert.ToInt32(CoursewarePageTotal.Content);
            int currentPage = Convert.ToInt32(CoursewarePageIndex.Content);
            for (int i = 1; i <= pageAmount; i++)
            {
                var BtnItem = new Button();
                BtnItem.Margin = new Thickness(1, 0, 2, 10);
                BtnItem.Padding = new Thickness(5);
                BtnItem.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BFC2CE"));
                // The current page gets a 1-pixel border and the grey fill. The hover handlers use
                // that border thickness to recognise the selected page and leave its colour alone.
                if (i == currentPage)
                {
                    BtnItem.BorderThickness = new Thickness(1);
                    BtnItem.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BFC2CE"));
                }
                else
                {
                    BtnItem.BorderThickness = new Thickness(0);
                }

                BtnItem.MouseEnter += (s, eventArgs) =>
                {
                    var btn = s as Button;
                    if (btn.BorderThickness != new Thickness(1))
                    {
                        btn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E2E4ED"));
                    }
                };
                BtnItem.MouseLeave += (s, eventArgs) =>
                {
                    var btn = s as Button;
                    if (btn.BorderThickness != new Thickness(1))
                    {
                        btn.Background = Brushes.White;
                    }
                };
                BtnItem.Width = 37d;
                BtnItem.Height = 30;
                // The page number becomes the button's content, which CoursewarePopupBtnClick
                // converts back into a page index.
                BtnItem.Content = i;
                BtnItem.Click += CoursewarePopupBtnClick;
                this.CourewarePageList.Children.Add(BtnItem);
            }
            CoursewarePop.IsOpen = false;
            CoursewarePop.IsOpen = true;

        }

        /// <summary>
        /// 课件预选页面按钮点击
        /// </summary>
        /// <param name="sender"></param>
        private void CoursewarePopupBtnClick(object sender, EventArgs e)
        {
            var BtnItem = sender as Button;
            // Button content counts from 1 and page indexes from 0, so clicking button 3 switches
            // to index 2.
            var index = Convert.ToInt32(BtnItem.Content) - 1;
            WhiteBoardViewModel.GetInstance().SwitchPage(index);
            // The chosen page is saved for the selected whiteboard tab on a worker thread, so the
            // click is not held up. Any error message from the request is only logged.
            Task.Run(() =>
            {
                HttpRequest.saveWhiteBoardCourseware(WhiteBoardListViewModel.GetInstance().selectedItem.Whiteboard.PageId, index, errMsg =>
                {
                    LogHelper.Info(errMsg);
                });
            });
            // Clears every page button, then marks the clicked one with the same border and fill
            // used when the picker is built.
            foreach (var item in this.CourewarePageList.Children)
            {
                (item as Button).BorderThickness = new Thickness(0);
                (item as Button).Background = Brushes.White;
            }
            BtnItem.BorderThickness = new Thickness(1);
            BtnItem.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BFC2CE"));

        }

        /// <summary>
        /// 关闭擦除弹出框
        /// </summary>
        public void Clear_All()
        {
            this.clearAll.IsOpen = false;
        }



        private void Btn_SelectSize_Click(object sender, RoutedEventArgs e)
        {
            this.popSize.IsOpen = false;
            this.popSize.IsOpen = true;
        }

        private void Btn_SelectShape_Click(object sender, RoutedEventArgs e)
        {
            popShape.IsOpen = false;
            popShape.IsOpen = true;
        }

        private void Btn_SelectEraser_Click(object sender, RoutedEventArgs e)
        {
            this.clearAll.IsOpen = false;
            this.clearAll.IsOpen = true;
        }
        public void Btn_SelectTextSize_Click(object sender, RoutedEventArgs e)
        {
            popTextSize.IsOpen = false;
            popTextSize.IsOpen = true;
        }

        private void DynamicWinPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }

        private void borderWhiteBoard_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // Every size change of the board border makes the view model recompute the whiteboard
            // size.
            WhiteBoardViewModel.GetInstance().SetWhiteboadSize();
        }

        /// <summary>
        /// 显示画布
        /// </summary>
        public void ShowWhiteBoard()
        {
            // Runs synchronously on the thread that owns the host, so callers on other threads
            // still read the panel handle there. That handle is passed to WhiteboardManager.
            this.windowsFormHost.Dispatcher.Invoke(
               () =>
               {
                   WhiteboardManager.ShowWhiteboard(this.DynamicWinPanel.Handle.ToInt32());
               });
        }

        /// <summary>
        /// 是否显示视频区域
        /// </summary>
        /// <param name="IsShowVideo"></param>
        public void SwitchWhiteBoardArea(bool IsShowVideo)
        {
            // The video is shown only while one plays; the whiteboard comes back whatever the
            // player's state, also after the video ended or stopped. Hidden, unlike Collapsed,
            // keeps each border's layout size, so the hosted panels keep their dimensions while
            // switched away.
            if (PocketPlayerManager.IsPlayingVideo || !IsShowVideo)
            {
                if (IsShowVideo)
                {
                    this.BoardBorder.Visibility = Visibility.Hidden;
                    this.BoardBorder2.Visibility = Visibility.Visible;
                    PocketPlayerManager.SetVideoEnable(true);
                    CoverViewModel.GetInstance().VideoCoverDisplay = true;
                }
                else
                {
                    this.BoardBorder.Visibility = Visibility.Visible;
                    this.BoardBorder2.Visibility = Visibility.Hidden;
                    PocketPlayerManager.SetVideoEnable(false);
                    // The video cover is switched off only when the tab list holds a tab with that
                    // page name; otherwise VideoCoverDisplay keeps its value.
                    if (WhiteBoardListViewModel.GetInstance().tabList.Where(w => w.PageName == "多媒体视频").FirstOrDefault() != null)
                    {
                        CoverViewModel.GetInstance().VideoCoverDisplay = false;
                    }
                }
            }
        }

        private void Btn_SelectScale_Click(object sender, RoutedEventArgs e)
        {
            this.popScale.IsOpen = false;
            this.popScale.IsOpen = true;
        }
        #endregion
        #region 切换至主屏后会在其他屏幕上显示窗口
        /// <summary>
        /// 切换至主屏后会在其他屏幕上显示窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleMovePopup(object sender, EventArgs e)
        {
            this.MovePopup();
        }
        /// <summary>
        /// 切换至主屏后会在其他屏幕上显示窗口
        /// </summary>
        public void MovePopup()
        {
            // Closes the start-class hint at once. After a timeout it reopens the hint on the
            // dispatcher, but only when its Tag is "IsOpen", the main window is not minimized and
            // the room is not a teachroom. Reopening makes the popup place itself again against
            // its target.
            if (StartClassHint != null)
            {
                StartClassHint.IsOpen = false;
                TimerHelper.SetTimeOut(1, () =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        // The Tag holds the hint's wanted state. HideHintWindow and the teachroom
                        // setup in the constructor clear it, which stops this reopening.
                        if (StartClassHint.Tag != null && StartClassHint.Tag.ToString() == "IsOpen")
                        {
                            if (MainView.GetInstance().WindowState == WindowState.Minimized)
                            {
                                StartClassHint.IsOpen = false;
                            }
                            else if (Model.RoomInfo.RoomType == RoomType.teachroom)
                            {
                                StartClassHint.IsOpen = false;
                            }
                            else
                            {
                                StartClassHint.IsOpen = true;
                            }
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                });
            }
            else
            {
                StartClassHint.IsOpen = false;
            }
        }
        private void whiteBoardImage_MouseMove(object sender, MouseEventArgs e)
        {


        }
        private void whiteBoardImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }

        private void whiteBoardImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {


        }

        private void whiteBoardImage_MouseEnter(object sender, MouseEventArgs e)
        {


        }

        private void whiteBoardImage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the image drops any cursor override and marks the event handled, so it stops
            // routing further.
            Mouse.OverrideCursor = null;
            Console.WriteLine(e.GetPosition(sender as IInputElement).ToString());
            double _scaleValue = MainView.GetInstance().ScaleValue;
            e.Handled = true;
        }
        public void whiteBoardImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.GetPosition(sender as IInputElement);
            double _scaleValue = MainView.GetInstance().ScaleValue;
            e.Handled = true;
        }


        private void whiteBoardImage_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void whiteBoardImage_KeyUp(object sender, KeyEventArgs e)
        {


        }

        private void whiteBoardImage_TextInput(object sender, TextCompositionEventArgs e)
        {
            for (int i = 0; i < e.Text.Length; i++)
            {
            }

        }
        public WriteableBitmap WhiteBoardSource { get; set; }
        private void whiteBoardImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        public void InitWhiteBoardPaint()
        {

        }

        private void HideHintWindow(object sender, RoutedEventArgs e)
        {
            // Clearing Tag as well as closing keeps a later MovePopup from reopening the hint.
            GetInstance().StartClassHint.Tag = "";
            GetInstance().StartClassHint.IsOpen = false;
        }
        #endregion

        /// <summary>
        /// 左键的鼠标事件，拖动客户端的StartClassHint
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContentControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the native window under the cursor and releases the mouse capture WPF took on
            // this press, so that Windows can take it. It then sends that window a caption
            // left-button-down. Windows runs its own move loop from there, and the window follows
            // the mouse until the button is released.
            SystemUser32.POINT lpPoint = default;//获取光标的位置
            SystemUser32.GetCursorPos(ref lpPoint);
            IntPtr formhwind = SystemUser32.WindowFromPoint(lpPoint);
            SystemUser32.ReleaseCapture();
            SystemUser32.SendMessage(formhwind, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
        }
    }

}
