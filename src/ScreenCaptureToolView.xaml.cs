/*
 * Runs a full-screen, always-on-top annotation window. On load it sizes itself to the primary
 * screen, wires hover colours on the toolbar and starts a one-second timer that shows elapsed time
 * as HH:MM:SS. Toolbar clicks go through Button_Click, which sets the InkCanvas editing mode,
 * shows or collapses the canvas layers and then marks the clicked button as selected. Popup
 * buttons set colour, line width or shape type on the shared DefaultDrawingAttributes and
 * _drawShapeType. In shape mode each mouse move builds a new stroke from the start point iniP and
 * replaces the preview held in strokeMove; mouse-up clears strokeMove, so the last stroke stays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using CornerRadius = System.Windows.CornerRadius;
using DragDrop = System.Windows.DragDrop;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using Stretch = System.Windows.Media.Stretch;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ScreenCaptureToolView.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenCaptureToolView : Window
    {
        bool _isToolPanelShow = false;
        const int _toolPanelWidthMin = 36;
        const int _toolPanelWidthMax = 480;
        /// <summary>
        /// Only DrawType.Shape changes behaviour: InkCanvasMeasure_MouseMove draws shapes just
        /// while this is Shape, and Button_Click resets it to None on every toolbar click.
        /// </summary>
        DrawType _drawType = DrawType.None;
        /// <summary>
        /// Picks which figure the drag builds in shape mode; set by SetShape_Click and defaulting
        /// to Rectangle.
        /// </summary>
        DrawShapeType _drawShapeType = DrawShapeType.Rectangle;
        System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// Seconds elapsed since the timer started, incremented once per tick and formatted by
        /// TimeTick.
        /// </summary>
        int _secondCount;
        private enum DrawType
        {
            None,
            Pen,
            Shape,
        }
        private enum DrawShapeType
        {
            Rectangle,
            Ellipse,
            Line,
        }
        //工具按钮背景色定义
        System.Windows.Media.Brush toolBtnDefaultColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F4F4F4"));
        System.Windows.Media.Brush toolBtnHoverColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC"));
        System.Windows.Media.Brush toolBtnSelectColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C3C3C3"));

        //弹出框按钮背景色定义
        System.Windows.Media.Brush popBtnDefaultColor { get; set; } = System.Windows.Media.Brushes.White;
        System.Windows.Media.Brush popBtnHoverColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC"));
        System.Windows.Media.Brush popBtnSelectColor { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C3C3C3"));
        public static ScreenCaptureToolView instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// Creates the window only when instance is null; because the constructor also stores
        /// itself in instance, any directly constructed window also becomes the one returned here.
        /// </summary>
        public static ScreenCaptureToolView GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new ScreenCaptureToolView();
                }
            }
            return instance;
        }
        public ScreenCaptureToolView()
        {
            instance = this;
            InitializeComponent();
            ShowInTaskbar = false;
            Topmost = true;
        }

        /// <summary>
        /// 鼠标按下的坐标
        /// </summary>
        Point iniP;
        /// <summary>
        /// Preview stroke of the current drag; null means the next move starts a new shape, and
        /// mouse-up resets it to null.
        /// </summary>
        Stroke strokeMove;

        /// <summary>
        /// Sizing comes first so the window covers the screen before hover handlers are wired and
        /// the clock starts.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetScreenMax();

            SetToolButtonBehavior();
            InitTimeTick();
        }

        private void InitTimeTick()
        {
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000d);
            _timer.Tick += TimeTick;
            _timer.Start();
        }

        /// <summary>
        /// Splits the running second count into hours, minutes and seconds, e.g. 3725 gives
        /// 3725/3600 = 1, (3725%3600)/60 = 2, 3725%60 = 5, shown as 01:02:05; D2 is a minimum
        /// width, so hours past 99 show more digits.
        /// </summary>
        private void TimeTick(object sender, EventArgs e)
        {
            _secondCount++;
            string h = string.Format("{0:D2}", _secondCount / (1 * 60 * 60));
            string m = string.Format("{0:D2}", (_secondCount % (1 * 60 * 60)) / 60);
            string s = string.Format("{0:D2}", (_secondCount % 60));
            timeLabel.Content = string.Format("{0}:{1}:{2}", h, m, s);
        }

        public void CloseWindow()
        {
            // Resets the shared view-model colour and shape choices to their defaults before the
            // window closes.
            ScreenCaptureToolViewModel.GetInstance().colortype = 0;
            ScreenCaptureToolViewModel.GetInstance().shapetype = "Rectangle";
            this.Close();
        }

        #region 窗口初始化

        private void SetToolButtonBehavior()
        {
            //遍历工具栏的子节点，给按钮添加鼠标移入移出事件
            foreach (var e in ToolPanel.Children)
            {
                // Buttons with no Tag or with Tag "Close" get no hover colouring, so the close
                // button keeps its own look.
                if (e is Button && (e as Button).Tag != null && (e as Button).Tag.ToString() != "Close")
                {
                    (e as Button).MouseEnter += ButtonMouseEnter;
                    (e as Button).MouseLeave += ButtonMouseLeave;
                }
            }
            // btn_Dropdown gets the same handlers; since it is not handled as a ToolPanel child,
            // ButtonMouseEnter gives it the popup hover colours.
            btn_Dropdown.MouseEnter += ButtonMouseEnter;
            btn_Dropdown.MouseLeave += ButtonMouseLeave;
        }
        #endregion

        #region  画面调整
        private void SetFullScreen()
        {
            WindowState = System.Windows.WindowState.Normal;
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            Topmost = false;
            // Turning Topmost off and then on again re-applies the topmost state so the window is
            // brought back above other topmost windows.
            Topmost = true;
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
        }
        private void SetScreenMax()
        {
            Topmost = false;
            Topmost = true;
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
        }
        /// <summary>
        /// A true argument collapses both the ink layer and its background, so they take no space
        /// and receive no input; false shows both.
        /// </summary>
        private void Canvas_Switch(bool close)
        {
            if (close)
            {
                inkCanvas.Visibility = System.Windows.Visibility.Collapsed;
                canvasBackGround.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                inkCanvas.Visibility = System.Windows.Visibility.Visible;
                canvasBackGround.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region 工具栏
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Resetting to None first means only the "Rectangle" case, through SetShape, leaves
            // shape drawing active; every other tool turns shape dragging off.
            _drawType = DrawType.None;
            switch ((sender as Button).Tag.ToString())
            {
                case "Pen":
                    Canvas_Switch(false);
                    inkCanvas.DefaultDrawingAttributes.FitToCurve = true;
                    inkCanvas.UseCustomCursor = true;
                    inkCanvas.Cursor = System.Windows.Input.Cursors.Pen;
                    inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                    break;
                case "Eraser":
                    Canvas_Switch(false);
                    inkCanvas.UseCustomCursor = false;
                    inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                    break;
                // Clears every stroke without changing the visibility of the canvas layers.
                case "EraserAll":
                    inkCanvas.UseCustomCursor = false;
                    inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                    inkCanvas.Strokes.Clear();
                    break;
                case "Choose":
                    Canvas_Switch(false);
                    inkCanvas.UseCustomCursor = false;
                    inkCanvas.EditingMode = InkCanvasEditingMode.Select;
                    break;
                // Collapses the drawing layers, hiding the annotations, while the strokes stay in
                // inkCanvas.Strokes.
                case "Switch":
                    Canvas_Switch(true);
                    break;
                case "Rectangle":
                    inkCanvas.DefaultDrawingAttributes.FitToCurve = false;
                    Canvas_Switch(false);
                    SetShape();
                    break;
            }
            // Runs after the mode switch so the clicked button ends up with the selected colour.
            ToolPanelChange(sender, e);
        }

        private void ButtonMouseEnter(object sender, EventArgs e)
        {
            var btn = sender as Button;
            UIElementCollection uclist = ToolPanel.Children;
            // A button whose BorderBrush matches the selected colour keeps it, so hovering never
            // hides which tool is active; the string comparison matches brushes by colour value.
            if (btn.BorderBrush.ToString() != toolBtnSelectColor.ToString())
            {
                // Buttons inside ToolPanel use the toolbar palette; any other button, such as
                // btn_Dropdown, uses the popup palette.
                if (uclist.Contains(btn))
                {
                    btn.Background = toolBtnHoverColor;
                    btn.BorderBrush = toolBtnHoverColor;
                }
                else
                {
                    btn.Background = popBtnHoverColor;
                    btn.BorderBrush = popBtnHoverColor;
                }
            }
        }
        /// <summary>
        /// Mirror of ButtonMouseEnter: restores the default colour for the button's palette,
        /// skipping selected buttons.
        /// </summary>
        private void ButtonMouseLeave(object sender, EventArgs e)
        {
            var btn = sender as Button;
            UIElementCollection uclist = ToolPanel.Children;
            if (btn.BorderBrush.ToString() != toolBtnSelectColor.ToString())
            {
                if (uclist.Contains(btn))
                {
                    btn.Background = toolBtnDefaultColor;
                    btn.BorderBrush = toolBtnDefaultColor;
                }
                else
                {
                    btn.Background = popBtnDefaultColor;
                    btn.BorderBrush = popBtnDefaultColor;
                }
            }
        }

        private void ButtonMouseDown(object sender, EventArgs e)
        {
            (sender as Button).Background = toolBtnSelectColor;
        }
        private void ButtonMouseUp(object sender, EventArgs e)
        {
            (sender as Button).Background = toolBtnHoverColor;
        }

        //展开和收缩工具栏
        public void SetToolDropDown(bool isDropDown)
        {
            // true hides the toolbar and its border and changes the tooltip to the expand text;
            // false shows them and changes it to the hide text.
            if (isDropDown)
            {
                ToolPanel.Visibility = Visibility.Hidden;
                BoardBorder.Visibility = Visibility.Hidden;
                btn_Dropdown.ToolTip = "展开工具栏";
            }
            else
            {
                ToolPanel.Visibility = Visibility.Visible;
                BoardBorder.Visibility = Visibility.Visible;
                btn_Dropdown.ToolTip = "隐藏工具栏";
            }
        }

        //工具面板按钮切换效果
        public void ToolPanelChange(object sender, EventArgs e)
        {
            //遍历ToolPanel的子节点（即可见的菜单按钮），设置背景色为默认色
            foreach (var uc in ToolPanel.Children)
            {
                // The type name check matches only the exact Button type, and it skips untagged
                // and "Close" buttons; each match is reset to the default colour before the sender
                // is highlighted.
                if (uc.GetType().ToString() == "System.Windows.Controls.Button" && (uc as Button).Tag != null
                    && (uc as Button).Tag.ToString() != "Close")
                {
                    (uc as Button).Background = toolBtnDefaultColor;
                    (uc as Button).BorderBrush = toolBtnDefaultColor;
                }
            }

            var shapeType = WhiteBoardViewModel.GetInstance().shapetype;
            //当前按钮设置为选中色
            (sender as Button).Background = toolBtnSelectColor;
            (sender as Button).BorderBrush = toolBtnSelectColor;
        }
        #endregion

        #region 工具弹窗

        #region 颜色
        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsOpen false first makes the true assignment a real change, so the popup
            // opens again even if it was already open; the same pattern is used for the other
            // popups.
            popColor.IsOpen = false;
            popColor.IsOpen = true;
        }

        /// <summary>
        /// The sender's Parent must be a WrapPanel whose children are all Buttons, or the casts
        /// throw. Every sibling is reset, then only the sender gets the selected colour, and
        /// popColor is closed whichever popup the button belongs to.
        /// </summary>
        public void SetBtnBoarder(object sender)
        {
            var btn = sender as Button;
            foreach (Button item in (btn.Parent as WrapPanel).Children)
            {
                (item as Button).Background = popBtnDefaultColor;
                (item as Button).BorderBrush = popBtnDefaultColor;
            }
            btn.Background = popBtnSelectColor;
            btn.BorderBrush = popBtnSelectColor;
            popColor.IsOpen = false;
        }

        public void SetColor_Click(object sender, EventArgs e)
        {
            SetBtnBoarder(sender);

            System.Windows.Media.Color color = Colors.Black;
            // Maps the button Tag to an ink colour; any tag not listed keeps the Black default.
            switch ((sender as Button).Tag.ToString())
            {
                case "1":
                    color = Colors.Black;
                    break;
                case "2":
                    color = Colors.Red;
                    break;
                case "3":
                    color = Colors.Blue;
                    break;
                case "5":
                    color = Colors.Yellow;
                    break;
                case "6":
                    color = Colors.Green;
                    break;
                case "7":
                    color = Colors.Purple;
                    break;
            }
            // Only DefaultDrawingAttributes changes, so strokes already drawn keep their colour
            // while new ink and new shape strokes, which clone these attributes, use it.
            inkCanvas.DefaultDrawingAttributes.Color = color;
        }
        #endregion

        #region 图形
        private void Btn_SelectShape_Click(object sender, RoutedEventArgs e)
        {
            popShape.IsOpen = false;
            popShape.IsOpen = true;
        }
        #endregion

        #region 线条
        private void btnSelectSize_Click(object sender, RoutedEventArgs e)
        {
            popLineSize.IsOpen = false;
            popLineSize.IsOpen = true;
        }

        public void SetLineSize_Click(object sender, EventArgs e)
        {
            SetBtnBoarder(sender);
            popLineSize.IsOpen = false;

            double width = 2.0;
            // Tags "1", "2" and "5" give that width in device-independent pixels; any other tag
            // keeps 2.
            switch ((sender as Button).Tag.ToString())
            {
                case "1":
                    width = 1;
                    break;
                case "2":
                    width = 2;
                    break;
                case "5":
                    width = 5;
                    break;
            }
            // Width and height are set equal so the stroke tip has the same size in both
            // directions.
            inkCanvas.DefaultDrawingAttributes.Width = width;
            inkCanvas.DefaultDrawingAttributes.Height = width;
        }
        #endregion

        #region 图形设置
        public void SetShape_Click(object sender, EventArgs e)
        {
            SetBtnBoarder(sender);
            popShape.IsOpen = false;

            // Button_Click switches on btn_Shape's Tag, so shape mode is entered only if that Tag
            // is "Rectangle", the one case that calls SetShape; e must be a RoutedEventArgs or the
            // cast throws.
            Button_Click(btn_Shape, (RoutedEventArgs)e);

            switch ((sender as Button).Tag.ToString())
            {
                case "Rectangle":
                    _drawShapeType = DrawShapeType.Rectangle;
                    break;
                case "Ellipse":
                    _drawShapeType = DrawShapeType.Ellipse;
                    break;
                case "Line":
                    _drawShapeType = DrawShapeType.Line;
                    break;
            }
        }

        private void SetShape()
        {
            inkCanvas.UseCustomCursor = true;
            inkCanvas.Cursor = System.Windows.Input.Cursors.Cross;
            // EditingMode None stops the InkCanvas from collecting freehand ink, so the only
            // strokes added during a drag are the shapes built in InkCanvasMeasure_MouseMove.
            inkCanvas.EditingMode = InkCanvasEditingMode.None;
            _drawType = DrawType.Shape;
        }
        #endregion

        #region 橡皮擦
        private void Btn_SelectEraser_Click(object sender, RoutedEventArgs e)
        {
            clearAll.IsOpen = false;
            clearAll.IsOpen = true;
        }
        /// <summary>
        /// Removes every stroke on the canvas and closes the eraser popup.
        /// </summary>
        public void EraseAll_Click(object sender, EventArgs e)
        {
            inkCanvas.Strokes.Clear();
            clearAll.IsOpen = false;
        }
        #endregion
        #endregion

        #region 白板绘制
        private void InkCanvasMeasure_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void InkCanvasMeasure_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (_drawType == DrawType.Shape)
                {
                    // The rectangle is a closed five-point path a, b, c, d, a. For example, with
                    // iniP (10,20) and the mouse at (50,80) the corners are (10,20), (10,80),
                    // (50,80), (50,20).
                    if (_drawShapeType == DrawShapeType.Rectangle)//绘制矩形
                    {
                        //初始化鼠标指针坐标点
                        Point iniMouseP = e.GetPosition(inkCanvas);
                        Point a, b, c, d;
                        a = new Point(iniP.X, iniP.Y);
                        b = new Point(iniP.X, iniMouseP.Y);
                        c = new Point(iniMouseP.X, iniMouseP.Y);
                        d = new Point(iniMouseP.X, iniP.Y);
                        StylusPointCollection point = new StylusPointCollection(new List<System.Windows.Point>() { a, b, c, d, a });
                        Stroke stroke = new Stroke(point);
                        stroke.DrawingAttributes = inkCanvas.DefaultDrawingAttributes.Clone();

                        //实现边画边修改
                        if (strokeMove != null)
                        {
                            inkCanvas.Strokes.Remove(strokeMove);
                            inkCanvas.Strokes.Add(stroke);
                        }
                        else
                        {
                            iniP = e.GetPosition(inkCanvas);
                        }
                        strokeMove = stroke;
                    }
                    else if (_drawShapeType == DrawShapeType.Ellipse)//绘制椭圆线条
                    {
                        Point curP = e.GetPosition(inkCanvas);
                        StylusPointCollection point = new StylusPointCollection(GenerateEclipseGeometry(iniP, curP));
                        Stroke stroke = new Stroke(point);
                        stroke.DrawingAttributes = inkCanvas.DefaultDrawingAttributes.Clone();

                        //实现边画边修改
                        if (strokeMove != null)
                        {
                            inkCanvas.Strokes.Remove(strokeMove);
                            inkCanvas.Strokes.Add(stroke);
                        }
                        else
                        {
                            iniP = e.GetPosition(inkCanvas);
                        }
                        strokeMove = stroke;
                    }
                    else if (_drawShapeType == DrawShapeType.Line)//绘制直线线条
                    {
                        // A straight line is just two stylus points, the start point iniP and the
                        // current mouse position.
                        Point curP = e.GetPosition(inkCanvas);
                        StylusPointCollection point = new StylusPointCollection(new List<Point>()
                        { new Point(iniP.X,iniP.Y), new Point(curP.X, curP.Y) });

                        Stroke stroke = new Stroke(point);
                        stroke.DrawingAttributes = inkCanvas.DefaultDrawingAttributes.Clone();

                        //实现边画边修改
                        if (strokeMove != null)
                        {
                            inkCanvas.Strokes.Remove(strokeMove);
                            inkCanvas.Strokes.Add(stroke);
                        }
                        else
                        {
                            iniP = e.GetPosition(inkCanvas);
                        }
                        strokeMove = stroke;
                    }
                }
            }
        }
        /// <summary>
        /// Clearing the preview reference leaves the last shape in the stroke collection and makes
        /// the next drag pick a new start point.
        /// </summary>
        private void InkCanvasMeasure_MouseUp(object sender, MouseEventArgs e)
        {
            strokeMove = null;
        }

        /// <summary>
        /// 构建椭圆几何图形
        /// </summary>
        /// <param name="st"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        List<Point> GenerateEclipseGeometry(Point st, Point ed)
        {
            // The radii are half the signed drag extents and the centre is the midpoint, so the
            // ellipse fits the box spanned by st and ed whichever way the drag goes. For example,
            // st (0,0) and ed (100,50) give centre (50,25) and radii 50 and 25, so t = 0 yields
            // (100,25).
            var xr = 0.5 * (ed.X - st.X);
            var yr = 0.5 * (ed.Y - st.Y);

            List<Point> points = new List<Point>();
            // Steps of 0.01 radian from 0 through 6.28 give 629 points; the last one falls just
            // short of 2π, so the curve is not exactly closed.
            for (double t = 0.0; t <= 2.0 * Math.PI; t += 0.01)
            {
                points.Add(new Point(0.5 * (st.X + ed.X) + xr * Math.Cos(t), 0.5 * (st.Y + ed.Y) + yr * Math.Sin(t)));
            }
            return points;
        }
        #endregion
    }
}
