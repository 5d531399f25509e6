/*
 * Shows an exam info dialog sized to match the whiteboard, and fills it with oral assessment text
 * where each paragraph is drawn in its own color. GetInstance builds the window once, and the
 * constructor writes itself into _instance, so every new window becomes the shared one. Content
 * updates and button re-enabling go through DispatcherManager, which puts the changes on the UI
 * thread. Closing is done by the view model, not by the window itself.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace CaltaTo.Pages
{
    /// <summary>
    /// ExamInfoDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class ExamInfoDialogView : Window
    {
        /// <summary>
        /// 单例实例
        /// </summary>
        private static ExamInfoDialogView _instance = null;
        /// <summary>
        /// 异步锁
        /// </summary>
        private static object _Lock = new object();


        /// <summary>
        /// 获取单例实例
        /// </summary>
        /// <returns></returns>
        public static ExamInfoDialogView GetInstance()
        {
            // A window is built only while _instance is null, and the constructor sets _instance,
            // so the same window is returned from then on.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExamInfoDialogView();  //初始化实例
                }
            }
            return _instance;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExamInfoDialogView()
        {
            // Any window created directly with new also replaces the shared reference that
            // GetInstance returns.
            _instance = this;
            InitializeComponent();
            var whiteBoard = WhiteBoardView.GetInstance().GetWhiteboardInfo(); //获取白板的信息
            var scale = PrimaryScreen.GetScale();   //获取系统缩放比例
            // Whiteboard sizes are divided by the system scale; for example, a whiteboard 1920
            // wide at scale 1.5 gives a window Width of 1280.
            Height = whiteBoard.Height / scale;
            Width = whiteBoard.Width / scale;
        }

        private void ViewListButton_Click(object sender, RoutedEventArgs e)
        {

        }

        public void GenerateOralAssessmentContent(List<OralParagraph> oralParagraphs)
        {
            // Each call clears the old runs and adds the new ones, so the text shows only the
            // latest list.
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                this.OralAssessmentContent.Inlines.Clear();
                foreach (OralParagraph oralParagraph in oralParagraphs)
                {
                    // Color is parsed with ColorConverter, so strings such as "#FF0000" or "Red"
                    // are accepted, and a string it cannot parse throws inside the dispatched
                    // action.
                    Run run = new Run()
                    {
                        Text = oralParagraph.Content,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString((oralParagraph.Color)))
                    };
                    this.OralAssessmentContent.Inlines.Add(run);
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {    //禁用按钮
            // The clicked button is disabled at once and enabled again when the one-unit timeout
            // fires, so a quick second click is ignored.
            Button button = sender as Button;
            button.IsEnabled = false;
            //重新启用按钮
            TimerHelper.SetTimeOut(1,()=> {
                // Re-enabling goes through the dispatcher so that the button changes on the UI
                // thread.
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    button.IsEnabled = true;
                }), System.Windows.Threading.DispatcherPriority.Normal);
            });
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private  void Button_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }
        /// <summary>
        /// 点击关闭
        /// </summary>
        public void CloseWindow()
        {
            // Nothing happens unless the view model instance exists and has a View bound, because
            // RequestClose needs both.
            if (ExamInfoDialogViewModel._instance != null && ExamInfoDialogViewModel._instance.View != null)
                ExamInfoDialogViewModel.GetInstance().RequestClose();
        }
        /// <summary>
        /// 拖动地方标题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OralTestRank_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so it is called from the
            // PreviewMouseLeftButtonDown handler.
            this.DragMove();
        }
    }
}
