using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CaltaTo.Pages
{
    /// <summary>
    /// RedPacketView.xaml 的交互逻辑
    /// </summary>
    public partial class RedPacketView : Window
    {
        //单例代码块(起)
        static RedPacketView _instance = null;
        static readonly object _Lock = new object();

        public static bool IsLoaded { set; get; }


        /// <summary>
        /// Returns the shared dialog, creating it on the first call. The constructor also stores
        /// itself, so a direct new replaces the instance returned here.
        /// </summary>
        public static RedPacketView GetInstance()
        {
            if (null == _instance)
            {
                lock (_Lock)
                {
                    _instance = new RedPacketView();
                }
            }
            return _instance;
        }
        public RedPacketView()
        {
            _instance = this;
            InitializeComponent();
            // Owner must be set before the window is shown for CenterOwner to center it over the
            // main view. It also keeps the dialog in front of that view.
            this.Owner = MainView.GetInstance();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Setting Topmost and then clearing it lifts the window above others once without
            // pinning it on top.
            this.Topmost = true;
            this.Topmost = false;
            // Setting Text after InitializeComponent raises TextChanged, so the counter starts at
            // the default's length. The default must stay within the MaxLength of 15 set in the
            // XAML.
            LeaveMessageTextBox.Text = "同学们，奥力给！";
            // This raises SelectTwoZXCoin_Checked, so ZXCoinNumber starts at 2.
            SelectTwoZXCoin.IsChecked = true;
        }


        //单例代码块(止)
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                IsLoaded = true;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The view model is shared and outlives this window, so the selection is reset here. The
        /// next opening then starts with nothing chosen and every checkbox enabled again.
        /// </summary>
        public void CloseWindow()
        {
            RedPacketViewModel.GetInstance().IsCheckedAllClass = false;
            foreach (var smallClassItem in RedPacketViewModel.GetInstance().RedPacketClassList)
            {
                smallClassItem.IsClassSelected = false;
                // Checking "all" disables the items through EnableSmallClassList(false), so they
                // are re-enabled here.
                smallClassItem.EnableSelect = true;
            }
            foreach (var selectedSmallClass in RedPacketViewModel.GetInstance().SmallClassSelected)
            {
                string value_to_removed;
                RedPacketViewModel.GetInstance().SmallClassSelected.TryRemove(selectedSmallClass.Key, out value_to_removed);
            }
            NoneSelected.Visibility = Visibility.Visible;
            this.Close();
        }

        private void LeaveMessageTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Length counts UTF-16 units, the same unit MaxLength limits. For example, 8
            // characters show "8/15". Change 15 together with MaxLength in the XAML.
            Int32 count = LeaveMessageTextBox.Text.Length;
            LeaveMessageCount.Text = count.ToString() + "/15";
        }
        private void SelctObject_Click(object sender, RoutedEventArgs e)
        {
            // The popup opens only when "all" is off and there is at least one small class to
            // choose.
            if (!RedPacketViewModel.GetInstance().IsCheckedAllClass && RedPacketViewModel.GetInstance().RedPacketClassList.Count != 0)
            {
                RedPacketSmallClassPopup.IsOpen = true;
            }
        }

        private void RedPacketInfo_Click(object sender, RoutedEventArgs e)
        {
            RedPacketInformation.IsOpen = true;
        }

        private void SelectAllClass_Checked(object sender, RoutedEventArgs e)
        {
            RedPacketViewModel.GetInstance().IsCheckedAllClass = true;
            AllSelectedText.Visibility = Visibility.Visible;
            NoneSelected.Visibility = Visibility.Collapsed;
            RedPacketViewModel.GetInstance().IsShowFirstSmallClassName = false;
            RedPacketViewModel.GetInstance().IsShowSelectedSmallClassNumber = false;
            RedPacketViewModel.GetInstance().EnableSmallClassList(false);
            // Sending to the whole class is disabled when no whole-class sends remain.
            if (RoomInfo.CydeZo.LastFullClassCount == "0")
            {
                RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = false;
            }
            else
            {
                RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = true;
            }
        }

        /// <summary>
        /// The small-class map is not cleared when "all" is checked, so earlier picks come back
        /// here.
        /// </summary>
        private void SelectAllClass_Unchecked(object sender, RoutedEventArgs e)
        {
            RedPacketViewModel.GetInstance().IsCheckedAllClass = false;
            AllSelectedText.Visibility = Visibility.Collapsed;
            if (RedPacketViewModel.GetInstance().SmallClassSelected.Count == 0)
            {
                NoneSelected.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                NoneSelected.Visibility = System.Windows.Visibility.Collapsed;
            }
            CheckSmallClassListStatus();
            RedPacketViewModel.GetInstance().EnableSmallClassList(true);
        }

        private void SmallClassCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext is the RedPacketSmallClass from the ItemTemplate. TryAdd
            // keys by SmallClassCode and ignores a duplicate.
            var smallClassItem = (sender as System.Windows.Controls.CheckBox).DataContext as RedPacketSmallClass;
            RedPacketViewModel.GetInstance().SmallClassSelected.TryAdd(smallClassItem.SmallClassCode, smallClassItem.SmallClassName);
            CheckSmallClassListStatus();
        }

        /// <summary>
        /// Rebuilds the selection summary and send state from SmallClassSelected. With 0 selected,
        /// it shows the placeholder unless "all" is on, and sending is disabled. With 1, it shows
        /// that name. With 2 or more, it shows the first name plus "+count": 3 selected gives "+3".
        /// Which entry counts as first follows the map's enumeration order.
        /// </summary>
        public void CheckSmallClassListStatus()
        {
            if (RedPacketViewModel.GetInstance().SmallClassSelected.Count == 1 || RedPacketViewModel.GetInstance().SmallClassSelected.Count == 0)
            {
                //只有一个小班为选中状态
                if (RedPacketViewModel.GetInstance().SmallClassSelected.Count == 1)
                {
                    NoneSelected.Visibility = System.Windows.Visibility.Collapsed;
                    RedPacketViewModel.GetInstance().IsShowSelectedSmallClassNumber = false;
                    RedPacketViewModel.GetInstance().IsShowFirstSmallClassName = true;
                    var first = RedPacketViewModel.GetInstance().SmallClassSelected.First();
                    string firstSmallClassName = first.Value;
                    RedPacketViewModel.GetInstance().FirstSmallClassName = firstSmallClassName;
                    // Convert.ToInt32 turns null into 0 and throws on non-numeric text. Sending is
                    // enabled only while small-class sends remain.
                    if (Convert.ToInt32(RoomInfo.CydeZo.LastSmallClassCount) == 0)
                    {
                        RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = false;
                    }
                    else
                    {
                        RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = true;
                    }
                }
                //一个小班都没有选中状态
                else
                {
                    // When "all" is checked, the "all selected" text is showing, so the
                    // placeholder stays hidden.
                    if (!RedPacketViewModel.GetInstance().IsCheckedAllClass)
                    {
                        NoneSelected.Visibility = System.Windows.Visibility.Visible;
                    }
                    RedPacketViewModel.GetInstance().IsShowSelectedSmallClassNumber = false;
                    RedPacketViewModel.GetInstance().IsShowFirstSmallClassName = false;
                    RedPacketViewModel.GetInstance().FirstSmallClassName = "";
                    RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = false;
                }
            }
            else
            {
                RedPacketViewModel.GetInstance().IsShowSelectedSmallClassNumber = true;
                RedPacketViewModel.GetInstance().IsShowFirstSmallClassName = true;
                var first = RedPacketViewModel.GetInstance().SmallClassSelected.First();
                string firstSmallClassName = first.Value;
                RedPacketViewModel.GetInstance().FirstSmallClassName = firstSmallClassName;
                int count = RedPacketViewModel.GetInstance().SmallClassSelected.Count;
                RedPacketViewModel.GetInstance().SelectedSmallClassNumber = "+" + Convert.ToString(count);
                if (Convert.ToInt32(RoomInfo.CydeZo.LastSmallClassCount) == 0)
                {
                    RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = false;
                }
                else
                {
                    RedPacketViewModel.GetInstance().ConfirmRedPacketStatus = true;
                }
            }
        }

        private void SmallClassCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var smallClassItem = (sender as System.Windows.Controls.CheckBox).DataContext as RedPacketSmallClass;
            string value_to_removed;
            RedPacketViewModel.GetInstance().SmallClassSelected.TryRemove(smallClassItem.SmallClassCode, out value_to_removed);
            CheckSmallClassListStatus();
        }

        /// <summary>
        /// The three radios share a GroupName, so ZXCoinNumber holds the last one checked: 2, 3 or
        /// 5.
        /// </summary>
        private void SelectTwoZXCoin_Checked(object sender, RoutedEventArgs e)
        {
            RedPacketViewModel.GetInstance().ZXCoinNumber = 2;
        }

        private void SelectThreeZXCoin_Checked(object sender, RoutedEventArgs e)
        {
            RedPacketViewModel.GetInstance().ZXCoinNumber = 3;

        }

        private void SelectFiveZXCoin_Checked(object sender, RoutedEventArgs e)
        {
            RedPacketViewModel.GetInstance().ZXCoinNumber = 5;
        }

        private void LeaveMessageTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // #E5E5E5 matches the idle border brush in the XAML. #4BCCAB marks focus.
            LeaveMessageBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E5E5E5"));
        }

        private void LeaveMessageTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            LeaveMessageBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
        }

        private void RedPacketSmallClassPopup_LostFocus(object sender, RoutedEventArgs e)
        {
            SelectObjectBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E5E5E5"));
        }

        private void RedPacketSmallClassPopup_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectObjectBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
        }

        private void SelctObject_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectObjectBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4BCCAB"));
        }

        private void SelctObject_LostFocus(object sender, RoutedEventArgs e)
        {
            SelectObjectBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E5E5E5"));
        }
    }
}
