/*
 * Backs a top-most window that belongs to the main window and is reached through a lazily created
 * instance. The constructor records itself as that instance and sets the owner from
 * MainView.GetInstance(), so the main window exists first. A static flag is set on the first
 * Loaded event, and CloseWindow simply closes the window.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RadioButton = System.Windows.Controls.RadioButton;
using ContentControl = System.Windows.Controls.ContentControl;
using TextBox = System.Windows.Controls.TextBox;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using DragDrop = System.Windows.DragDrop;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Stretch = System.Windows.Media.Stretch;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using CaltaTo.Pages;
using ComboBox = System.Windows.Controls.ComboBox;
using CaltaTo.Utils;
using System.Web;
using CaltaTo.Pages.Dialog;

namespace CaltaTo.Pages
{
    /// <summary>
    /// SelectSmallClassPraiseView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSmallClassPraiseView : Window
    {
        public SelectSmallClassPraiseView()
        {
            _instance = this;
            InitializeComponent();
            // With MainView's window as owner, this window minimises and closes along with it and
            // stays above it.
            Owner = MainView.GetInstance();
            Topmost = true;
        }
        // 为了隔离的唯一的一个对象  
        private static object _Lock = new object();

        private static SelectSmallClassPraiseView _instance = null;

        /// <summary>
        /// Constructs the window only while _instance is null; the constructor itself fills
        /// _instance, so any new window replaces the stored one.
        /// </summary>
        public static SelectSmallClassPraiseView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new SelectSmallClassPraiseView();
                }
            }
            return _instance;
        }         
        /// <summary>
        /// Being static, this flag is shared by every instance; once set true it stays true for
        /// later windows, and it hides the inherited per-instance IsLoaded.
        /// </summary>
        public static bool IsLoaded { get; set; }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsLoaded == false)
            {
                IsLoaded = true;
            }
        }
        #region 关闭窗口
        public void CloseWindow()
        {
            this.Close();
        }
        #endregion        
    }
}
