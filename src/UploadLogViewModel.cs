/*
 * Backs the log-upload prompt. It exposes a status text and a flag for showing the close control,
 * and each raises change notification only when its value actually changes. CloseUploadDialog
 * calls ProcessManager.KillProgress with "CaltaTo". Access goes through the same lazily created
 * singleton used by the other screens.
 */
using System;
using System.Windows;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using static CaltaTo.Utils.ProcessManager;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 上传日志提示框的ViewModel
    /// </summary>
    public class UploadLogViewModel : Stylet.Screen
    {
        #region 属性

        private string _UploadingInfo;

        /// <summary>
        /// 正在上传
        /// </summary>
        public string UploadingInfo
        {
            get => _UploadingInfo;

            set
            {
                // Ordinal comparison skips notification when the text is unchanged.
                if (string.Equals(_UploadingInfo, value, StringComparison.Ordinal))
                {
                    return;
                }
                _UploadingInfo = value;
                OnPropertyChanged(nameof(UploadingInfo));
                // Both OnPropertyChanged and Stylet's NotifyOfPropertyChange fire, so listeners
                // get two events for each new value.
                NotifyOfPropertyChange(() => UploadingInfo);
            }
        }

        /// <summary>
        /// Backing field for CanCloseVisible.
        /// </summary>
        bool cmu;

        public bool CanCloseVisible
        {
            get => cmu;
            set
            {
                if (cmu == value)
                {
                    return;
                }
                cmu = value;
                OnPropertyChanged(nameof(CanCloseVisible));
            }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public UploadLogViewModel()
        {
            // Any constructed instance replaces the cached singleton.
            _instance = this;
            
        }
        #endregion

        /// <summary>
        /// 关闭上传窗口
        /// </summary>
        public void CloseUploadDialog()
        {
            // Closing goes through KillProgress with the name "CaltaTo" rather than RequestClose,
            // so this screen is not closed through Stylet here.
            KillProgress("CaltaTo");
        }

        #region Instance

        private static UploadLogViewModel _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// 获取单例
        /// </summary>
        /// <returns></returns>
        public static new UploadLogViewModel GetInstance()
        {
            // Creates the instance only when none is cached; otherwise the existing one is
            // returned.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new UploadLogViewModel();
                }
            }
            return _instance;
        }
        #endregion
    }
}
