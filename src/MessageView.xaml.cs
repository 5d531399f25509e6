/*
 * Code-behind for a modal message window that shows one of several exam-publishing panels,
 * validates the answer-time values typed into them, and enables or disables each panel's OK button
 * to match. A MessageViewModel passed to the constructor becomes the DataContext. On load the
 * window gives the view model a focus delegate, so later focus requests reach SetFocus. The
 * multi-publish panel routes every key-up and seconds-combo change through CheckTimesSet, which
 * reads the selected seconds from the view model. A ScaleValue dependency property holds a window
 * scale factor that CalculateScale derives from the window's size.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaltaTo.Pages
{
    /// <summary>
    /// MessageView.xaml 的交互逻辑
    /// </summary>
    public partial class MessageView : Window
    {
        /// <summary>
        /// Defaults to 1.0; every assigned value passes through OnCoerceScaleValue before it is
        /// stored, and changes are reported to the overridable instance hook.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(MessageView), new UIPropertyMetadata((double)(1.0), new PropertyChangedCallback(OnScaleValueChanged), new CoerceValueCallback(OnCoerceScaleValue)));

        /// <summary>
        /// With no view model the DataContext is left unset, and the window is neither topmost nor
        /// given a view model's focus callback.
        /// </summary>
        public MessageView(MessageViewModel viewModel = null)
        {
            InitializeComponent();
            SetWindowPosition();
            this.ShowInTaskbar = false;
            if (viewModel != null)
            {
                DataContext = viewModel;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Topmost = true;
            }
            // If an owner is already assigned and maximized, it is restored to its normal state.
            if (Owner != null && Owner.WindowState == WindowState.Maximized)
            {
                Owner.WindowState = WindowState.Normal;
            }
        }

        public void SetWindowPosition()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Topmost and centring are applied again here because the window now exists on screen;
        /// focus is set before the view model receives its delegate.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Topmost = true;
            SetFocus();
            SetWindowPosition();

            MessageViewModel viewModel = DataContext as MessageViewModel;
            BindAction(viewModel);
        }

        /// <summary>
        /// The view model can then call SetFocus to move the caret into whichever time box is
        /// currently visible.
        /// </summary>
        public void BindAction(MessageViewModel viewModel)
        {
            viewModel.SetFocus = new Action(SetFocus);
        }
        /// <summary>
        /// Both panels are checked independently, so if both were visible the oral box would take
        /// focus last.
        /// </summary>
        public void SetFocus()
        {
            if (ExamPublishConfirm.Visibility == Visibility.Visible)
            {
                ExamTotalTime.Focus();
                // Puts the caret after the existing text so typing appends to it.
                ExamTotalTime.SelectionStart = ExamTotalTime.Text.Length;
            }
            if (OralExamPublishConfirm.Visibility == Visibility.Visible)
            {
                OralExamTotalTime.Focus();
                OralExamTotalTime.SelectionStart = OralExamTotalTime.Text.Length;

                // Showing the oral panel again discards any earlier validation error and
                // re-enables its OK button.
                OralErrorInfo.Text = "";
                OralOkBtn.IsEnabled = true;
            }
        }

        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            MessageView messageView = o as MessageView;
            if (messageView != null)
                return messageView.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MessageView messageView = o as MessageView;
            if (messageView != null)
                messageView.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Replaces NaN with 1.0 and raises anything below 0.1 to 0.1, so the scale never collapses
        /// to zero or goes negative.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;

            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Empty here; subclasses can override it to react to scale changes.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        public double ScaleValue
        {
            get
            {
                return (double)GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }
        /// <summary>
        /// Scales against a 1366×768 reference size and keeps the smaller ratio so content fits
        /// both ways.
        /// </summary>
        public void CalculateScale()
        {
            double yScale = ActualHeight / 768;
            double xScale = ActualWidth / 1366;
            // For example, a 1024×600 window gives x = 1024/1366 ≈ 0.75 and y = 600/768 ≈ 0.78, so
            // 0.75 is used.
            double value = Math.Min(xScale, yScale);
            // Goes through the static coerce callback, which applies the NaN and 0.1 floor rules
            // when MessageWindow is a MessageView.
            ScaleValue = (double)OnCoerceScaleValue(MessageWindow, value);
        }

        /// <summary>
        /// Accepts only whole numbers from 1 to 1000; the OK button is enabled only when that check
        /// passes.
        /// </summary>
        private void ExamTotalTime_KeyUp(object sender, KeyEventArgs e)
        {
            if (ErrorInfo.Text == null)
            {
                ErrorInfo.Text = "";
                OkBtn.IsEnabled = false;
                return;
            }
            try
            {
                // A decimal such as "1.5" is rejected here rather than left to the integer
                // conversion.
                if (ExamTotalTime.Text.Contains("."))
                {
                    ErrorInfo.Text = "答题时间设置范围1-1000分钟";
                    OkBtn.IsEnabled = false;
                    return;
                }

                int checkVal;
                // "0" and "1001" fail here; text that is empty, non-numeric or too large for an
                // int makes Convert.ToInt32 throw, and the catch shows the same message.
                if ((checkVal = Convert.ToInt32(ExamTotalTime.Text)) <= 0 || checkVal > 1000)
                {
                    ErrorInfo.Text = "答题时间设置范围1-1000分钟";
                    OkBtn.IsEnabled = false;
                    return;
                }
            }
            catch
            {
                ErrorInfo.Text = "答题时间设置范围1-1000分钟";
                OkBtn.IsEnabled = false;
                return;
            }
            ErrorInfo.Text = "";
            OkBtn.IsEnabled = true;
        }

        /// <summary>
        /// Validates the oral-exam time against the unit chosen by the TimeTypeMin toggle: 1–3 when
        /// counting in minutes, 10–180 otherwise.
        /// </summary>
        private void OralExamTotalTime_KeyUp(object sender, KeyEventArgs e)
        {
            string info1 = "答题时间设置范围10-180秒";
            string info2 = "答题时间设置范围1-3分钟";
            try
            {
                if (OralErrorInfo.Text == null)
                {
                    OralErrorInfo.Text = "";
                    OralOkBtn.IsEnabled = false;
                    return;
                }

                if (OralExamTotalTime.Text.Contains("."))
                {
                    OralErrorInfo.Text = TimeTypeMin.IsChecked == true ? info2 : info1;
                    OralOkBtn.IsEnabled = false;
                    return;
                }

                int checkVal;
                // The error text always names the range for the currently selected unit, so "5" in
                // seconds mode shows the 10–180 message.
                if (TimeTypeMin.IsChecked == true)
                {//按分钟计时
                    if ((checkVal = Convert.ToInt32(OralExamTotalTime.Text)) <= 0 || checkVal > 3)
                    {
                        OralErrorInfo.Text = info2;
                        OralOkBtn.IsEnabled = false;
                        return;
                    }
                }
                else
                {
                    if ((checkVal = Convert.ToInt32(OralExamTotalTime.Text)) < 10 || checkVal > 180)
                    {
                        OralErrorInfo.Text = info1;
                        OralOkBtn.IsEnabled = false;
                        return;
                    }
                }
            }
            catch
            {
                // Empty, non-numeric or overflowing text lands here, shown with the current unit's
                // range message.
                OralErrorInfo.Text = TimeTypeMin.IsChecked == true ? info2 : info1;
                OralOkBtn.IsEnabled = false;
                return;
            }
            OralErrorInfo.Text = "";
            OralOkBtn.IsEnabled = true;
        }

        /// <summary>
        /// DragMove lets the window be moved by dragging; it needs the left mouse button to be down
        /// when called.
        /// </summary>
        private void MouseDrage(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void HideWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only the vertical offset is animated: a new transform starting at Y = 0 slides the
        /// control to deskPoint.Y over half a second, and deskPoint.X is ignored.
        /// </summary>
        public void MoveTo(Point deskPoint, Control ell, double space)
        {
            TranslateTransform translate = new TranslateTransform();
            ell.RenderTransform = translate;
            // A fresh transform is assigned on every call, so the slide always starts from the
            // control's laid-out position.
            translate.Y = 0.00;
            DoubleAnimation YAnimation = new DoubleAnimation();
            Duration duration = new Duration(TimeSpan.FromSeconds(0.5));
            YAnimation.To = deskPoint.Y;
            YAnimation.Duration = duration;
            translate.BeginAnimation(TranslateTransform.YProperty, YAnimation);
        }

        /// <summary>
        /// Plays only when the closeable toast is visible, fading it from transparent to opaque
        /// while it rises 40 units, both over 0.5 seconds.
        /// </summary>
        public void MoveToast()
        {
            if (btnCloseableToast.Visibility == Visibility.Visible)
            {
                DoubleAnimation opacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
                btnCloseableToast.BeginAnimation(Button.OpacityProperty, opacityAnimation);
                MoveTo(new Point(0, -40), btnCloseableToast, 400);
            }
        }

        /// <summary>
        /// Runs after the first render, so the toast animation starts once the window is actually
        /// drawn.
        /// </summary>
        private void MessageWindow_ContentRendered(object sender, EventArgs e)
        {
            MoveToast();
        }

        #region 多次发布测试，参数设置
        /// <summary>
        /// Runs the multi-publish checks in order and stops at the first failure, which paints the
        /// offending box red, sets its message and disables OK; it never enables OK itself, which
        /// is left to callers.
        /// </summary>
        private bool CheckTimesSet()
        {
            MessageViewModel viewModel = (MessageViewModel)DataContext;
            int outT;
            if (!int.TryParse(MultiExamTotalTime.Text.Trim(), out outT) && outT < 0)
            {
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMaxErrorInfo.Text = "答题时间设置范围1-1000分钟";
                MultiOkBtn.IsEnabled = false;
                return false;
            }
            // Total time in seconds combines the typed minutes, converted with TIMEMINTOSECOND,
            // and the seconds chosen in the view model.
            var nExamTotalSeconds = outT * Const.TIMEMINTOSECOND + viewModel.ExamSecondSelected;
            if (nExamTotalSeconds < Const.MINIMUMTIME)
            {
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMaxErrorInfo.Text = "答题时间不能小于30秒";
                MultiOkBtn.IsEnabled = false;
                return false;
            }
            if (nExamTotalSeconds > Const.TIMELIMIT * Const.TIMEMINTOSECOND)
            {
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMaxErrorInfo.Text = "答题时间不能超过1000分钟";
                MultiOkBtn.IsEnabled = false;
                return false;
            }
            int outMin;
            if (!int.TryParse(MultiExamMinTime.Text.Trim(), out outMin) && outMin < 0)
            {
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMinErrorInfo.Text = "请设置最短提交时间";
                MultiOkBtn.IsEnabled = false;
                return false;
            }
            var nExamMinSeconds = outMin * Const.TIMEMINTOSECOND + viewModel.ExamMinSecondSelected;
            // The minimum submission time must be strictly shorter than the total answer time.
            if (nExamMinSeconds >= nExamTotalSeconds)
            {
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMinErrorInfo.Text = "最短提交时间需要在作答时间内";
                MultiOkBtn.IsEnabled = false;
                return false;
            }
            // The required gap between minimum and total time is skipped when the minimum is zero,
            // so no minimum at all is always accepted once the total is valid.
            if (nExamTotalSeconds - nExamMinSeconds < Const.MINIMUMTIME && nExamMinSeconds != 0)
            {
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMinErrorInfo.Text = "最短提交时间和作答时间，至少需要间隔30秒哦";
                MultiOkBtn.IsEnabled = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both boxes are reset to the normal border and both messages cleared first, so an error
        /// left on the other field disappears before the full check reruns.
        /// </summary>
        private void CbbMultiExamTotalSecond_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
            MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
            MultiMaxErrorInfo.Text = "";
            MultiMinErrorInfo.Text = "";

            if (CheckTimesSet())
            {
                MultiOkBtn.IsEnabled = true;
            }
        }

        private void CbbMultiExamMinSecond_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
            MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
            MultiMaxErrorInfo.Text = "";
            MultiMinErrorInfo.Text = "";

            if (CheckTimesSet())
            {
                MultiOkBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Blocks the keystroke when appending the typed text to the current text does not parse as
        /// an integer (int.Parse throws) or exceeds ten times TIMELIMIT.
        /// </summary>
        private void MultiExamTotalTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The typed text is appended at the end regardless of caret position, so the value
                // tested can differ from what the box would show after an insertion in the middle.
                if (int.Parse(MultiExamTotalTime.Text + e.Text) > Const.TIMELIMIT * 10)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        private void MultiExamMinTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (int.Parse(MultiExamMinTime.Text + e.Text) > Const.TIMELIMIT * 10)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every key-up reruns the whole check so that the total and minimum times stay consistent
        /// with each other.
        /// </summary>
        private void MultiExamMinTime_KeyUp(object sender, KeyEventArgs e)
        {
            if (MultiMinErrorInfo.Text == null)
            {
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMinErrorInfo.Text = "请设置最短提交时间";
                MultiOkBtn.IsEnabled = false;
                return;
            }
            try
            {
                // The reset happens inside the try so that an exception during the check still
                // leaves the field marked red by the catch.
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
                MultiMaxErrorInfo.Text = "";
                MultiMinErrorInfo.Text = "";

                if (CheckTimesSet())
                {
                    MultiOkBtn.IsEnabled = true;
                }
            }
            catch
            {
                // Any exception raised while checking is reported as a missing time and disables
                // OK.
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMinErrorInfo.Text = "请设置答题时间";
                MultiOkBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors the minimum-time handler for the total-time box: it resets both fields, reruns
        /// the combined check, and marks this box red if an exception occurs.
        /// </summary>
        private void MultiExamTotalTime_KeyUp(object sender, KeyEventArgs e)
        {
            if (MultiMaxErrorInfo.Text == null)
            {
                MultiMaxErrorInfo.Text = "请设置答题时间";
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiOkBtn.IsEnabled = false;
                return;
            }
            try
            {
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
                MultiExamMinTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
                MultiMaxErrorInfo.Text = "";
                MultiMinErrorInfo.Text = "";
                if (CheckTimesSet())
                {
                    MultiOkBtn.IsEnabled = true;
                }
            }
            catch
            {
                MultiExamTotalTime.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF553A"));
                MultiMaxErrorInfo.Text = "请设置答题时间";
                MultiOkBtn.IsEnabled = false;
            }
        }
        #endregion
    }
}
