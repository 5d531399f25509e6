/*
 * Holds the roll-call duration, 60 by default, and publishes or cancels a roll call from its
 * settings window. Both paths close the window through the shared SettingCalloverView instance.
 */
using Stylet;

namespace CaltaTo.Pages
{
    public class SettingCalloverViewModel : Screen
    {
        private static SettingCalloverViewModel _instance = null;
        private static object _Lock = new object();
        public static SettingCalloverViewModel GetInstance()
        {
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new SettingCalloverViewModel();
                }
            }
            return _instance;
        }
        public SettingCalloverViewModel()
        {
            _instance = this;
        }

        /// <summary>
        /// 点名时长
        /// </summary>
        private int _CalloverCountdown = 60;
        public int CalloverCountdown
        {
            get { return _CalloverCountdown; }
            set
            {
                if (_CalloverCountdown == value)
                    return;
                _CalloverCountdown = value;

                // A real change raises two notifications. An equal value raises none because of
                // the early return.
                OnPropertyChanged(nameof(CalloverCountdown));
                this.NotifyOfPropertyChange(() => CalloverCountdown); //使继承自Screen\PropertyChangedBase隐装更新布局
            }
        }

        public void PublishCallOver()
        {
            //调用sdk接口，发布“点名”互动   
            InteractionViewModel.GetInstance().CallOver();
            SettingCalloverView.GetInstance().CloseWindow();
        }

        public void CancelCallOver()
        {
            SettingCalloverView.GetInstance().CloseWindow();
        }
    }   
}
