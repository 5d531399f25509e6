/*
 * A draggable dialog owned by the main view and centred on it, reached through one shared
 * instance. Its text box shows a hint text while empty, and the focus and text-change handlers
 * swap that hint in and out and recolour the text and the border. The hint string itself is the
 * empty marker, so the handlers compare against it by exact text.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Sentry;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using File = System.IO.File;
using Media = System.Windows.Media;


namespace CaltaTo.Pages
{
    /// <summary>
    /// Interaction logic for LightMSC.xaml
    /// </summary>
    public partial class LightMSCView : Window
    {
        private static LightMSCView _instance = null;
        private static object _Lock = new object();
        public static bool IsLoaded { get; set; }

        public static LightMSCView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new LightMSCView();
                }
            }
            return _instance;
        }

        public LightMSCView()
        {

            // Any construction overwrites the shared instance, so GetInstance returns the most
            // recently built window.
            _instance = this;
            this.InitializeComponent();
            this.Owner = MainView.GetInstance();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Topmost = true;
            // Topmost is set and then cleared, so the window ends up not topmost.
            this.Topmost = false;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                // Only records the first load in the shared flag; no other setup runs here.
                IsLoaded = true;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged from any point that raises this left-button event.
            this.DragMove();
        }

        private void OralTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box resets the border to light grey; an empty box gets the hint back,
            // which TextChanged then colours as hint text.
            OralTextBorder.BorderBrush = new Media.SolidColorBrush((Media.Color)Media.ColorConverter.ConvertFromString("#E5E5E5"));
            if (OralTextBox.Text == "")
            {
                OralTextBox.Text = "单词评测仅支持单个英文单词，短语评测支持2-30个单词";

            }
        }

        private void OralTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            OralTextBorder.BorderBrush = new Media.SolidColorBrush((Media.Color)Media.ColorConverter.ConvertFromString("#4BCCAB"));
            // Only the exact hint is cleared, so text the user typed survives refocusing; by the
            // same check, typing the hint verbatim gets it cleared on the next focus.
            if (OralTextBox.Text == "单词评测仅支持单个英文单词，短语评测支持2-30个单词")
            {
                OralTextBox.Text = "";
                OralTextBox.Foreground = new Media.SolidColorBrush((Media.Color)Media.ColorConverter.ConvertFromString("#444444"));

            }
        }


        public void CloseWindow()
        {
            this.Close();
        }

        private void OralTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The hint is drawn in a lighter grey than user text so the two can be told apart.
            if (OralTextBox.Text == "单词评测仅支持单个英文单词，短语评测支持2-30个单词")
            {
                OralTextBox.Foreground = new Media.SolidColorBrush((Media.Color)Media.ColorConverter.ConvertFromString("#646464"));
            }
            else
            {
                OralTextBox.Foreground = new Media.SolidColorBrush((Media.Color)Media.ColorConverter.ConvertFromString("#444444"));
            }
        }
    }
}
