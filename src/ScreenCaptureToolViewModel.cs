/*
 * Backs a screen-capture toolbar: pen colour, shape, a dropdown toggle, closing the window and
 * stopping the capture. Each action is forwarded to the shared ScreenCaptureToolView instance or
 * to InteractionViewModel. The chosen colour and shape are read from the clicked Button's Tag and
 * kept in colortype and shapetype for binding. A shared instance is kept the same way as in the
 * other view models.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Stylet;

namespace CaltaTo.Pages
{
    public class ScreenCaptureToolViewModel : Screen
    {
        private static ScreenCaptureToolViewModel _instance = null;
        private static object _Lock = new object();
        public static ScreenCaptureToolViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new ScreenCaptureToolViewModel();
                }
            }
            return _instance;
        }
        public ScreenCaptureToolViewModel()
        {
            _instance = this;
        }

        /// <summary>
        /// Numeric colour code taken from a colour button's Tag; it is 0 until a colour is picked.
        /// </summary>
        private int _colortype = 0;
        public int colortype
        {
            get => _colortype;
            set
            {
                if (_colortype == value)
                {
                    return;
                }
                _colortype = value;
                OnPropertyChanged(nameof(colortype));
            }
        }
        /// <summary>
        /// Text of the last shape button's Tag; it is null until a shape is picked.
        /// </summary>
        private string _shapetype;
        public string shapetype
        {
            get => _shapetype;
            set
            {
                if (string.Equals(_shapetype, value, StringComparison.Ordinal))
                {
                    return;
                }
                _shapetype = value;
                OnPropertyChanged(nameof(shapetype));
            }
        }

#region 公有方法

        /// <summary>
        /// 关闭子窗体
        /// </summary>
        public void CloseWindow()
        {
            ScreenCaptureToolView.GetInstance().CloseWindow();
        }
        /// <summary>
        /// 设置画笔颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetColor(object sender, EventArgs e)
        {
            // Convert.ToInt32 turns a null Tag into 0 and throws FormatException for non-numeric
            // text. A sender that is not a Button gives null, so reading Tag throws. The view's
            // handler runs before colortype is updated.
            int tag = Convert.ToInt32((sender as Button).Tag);
            ScreenCaptureToolView.GetInstance().SetColor_Click(sender, e);
            colortype = tag;
        }
        /// <summary>
        /// 设置图形类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SetShape(object sender, EventArgs e)
        {
            Button bt = sender as Button;
            // Here the shape is stored before the view handler runs, which is the reverse of
            // SetColor's order. A null Tag throws on ToString.
            shapetype = bt.Tag.ToString();
            ScreenCaptureToolView.GetInstance().SetShape_Click(sender, e);
        }
        /// <summary>
        /// 关闭屏幕共享
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CloseScreenCapture(object sender, EventArgs e)
        {
            InteractionViewModel.GetInstance().CloseScreenCapture();
        }

        /// <summary>
        /// 打开/关闭工具栏下拉菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Dropdown(object sender, EventArgs e)
        {
            // The flag is flipped first, so the view receives the state after the toggle. For
            // example, false becomes true and the menu is told to open.
            IsToolDropdown = !IsToolDropdown;
            ScreenCaptureToolView.GetInstance().SetToolDropDown(IsToolDropdown);
        }

        private bool _isToolDropdown;
        /// <summary>
        /// Wrapper that skips equal values and notifies both names. The public setter below repeats
        /// the notification.
        /// </summary>
        private bool _IsToolDropdown
        {
            get => _isToolDropdown;
            set
            {
                if (_isToolDropdown == value)
                {
                    return;
                }
                _isToolDropdown = value;

                OnPropertyChanged(nameof(IsToolDropdown));
                OnPropertyChanged(nameof(_IsToolDropdown));
            }
        }
        public bool IsToolDropdown
        {
            get { return _IsToolDropdown; }
            set
            {
                if (IsToolDropdown == value)
                    return;
                _IsToolDropdown = value;
                
                this.NotifyOfPropertyChange(() => IsToolDropdown);//隐装更新布局
                OnPropertyChanged(nameof(IsToolDropdown)); //静态前端布局更新
            }
        }

#endregion
    }   
}
