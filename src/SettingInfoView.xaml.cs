/*
 * Shows a settings window that lists the app's assembly version and the IM, TRTC and Board SDK
 * versions read through SdkManager, and closes when its exit button is clicked.
 */
using System;
using System.Reflection;
using System.Windows;

using CaltaTo.BLL;

using Stylet;

namespace CaltaTo.Pages
{
    public partial class SettingInfoView
    {
        private static SettingInfoView _instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Creates a window when none is stored. The constructor also stores itself, so the most
        /// recently built window becomes the shared one.
        /// </summary>
        public static SettingInfoView GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new SettingInfoView();
                }
            }
            return _instance;
        }

        #region Init
        public SettingInfoView()
        {
            _instance = this;
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var mainVersion = "主版本号： " + Assembly.GetExecutingAssembly().GetName().Version;
            // Each SDK line starts with two CRLF pairs, which leaves a blank line between entries
            // in the text block.
            var imsdkVersion = "\r\n\r\nIMSDK Version: " + SdkManager.GetSDKVersion();
            var trtcSdkVersion = "\r\n\r\nTRTC Version: " + SdkManager.GetTRTCVersion();
            var boardSdkVersion = "\r\n\r\nBoard Version: " + SdkManager.GetBoardVersion();
            settingVersionInfo.Text = mainVersion + imsdkVersion + trtcSdkVersion + boardSdkVersion;
        }

        private void btnVersionExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
