/*
 * Runs a roll call from the whiteboard popup. CallOver asks the server to open a sign-in off the
 * UI thread. Then, on the dispatcher, it fills the button state and the expanded
 * CallOverViewModel, starts two countdowns and polls sign results every three seconds while
 * isCallOver holds. RecoveryCallOverInfo rebuilds the same state from given counts and the
 * remaining time, and the flag itself lives on InteractionViewModel. When the local countdown
 * reaches zero, TimerStop expands the result view and calls SetCallOver.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public class CalloverPopViewModel : Screen
    {
        private static CalloverPopViewModel _instance = null;

        /// <summary>
        /// 单例
        /// </summary>
        public static CalloverPopViewModel GetInstance()
        {
            // The constructor also assigns _instance, so this returns the most recently
            // constructed instance, not only the one made here.
            if (_instance is null)
            {
                lock (_Lock)
                {
                    _instance = new CalloverPopViewModel();
                }
            }
            return _instance;
        }

        private static object _Lock = new object();

        /// <summary>
        /// Reads and writes the flag on InteractionViewModel; the polling loops below check it
        /// before each request and end once it is false.
        /// </summary>
        public bool isCallOver
        {
            get =>InteractionViewModel.GetInstance().isCallOver;
            set
            {
                if (isCallOver == value) return;
                InteractionViewModel.GetInstance().isCallOver = value;
                OnPropertyChanged(nameof(isCallOver));
            }
        }

        private CallOverBtnInfo _callOverBtn = new CallOverBtnInfo();

        public CallOverBtnInfo callOverBtn
        {
            get => _callOverBtn;
            set
            {
                if (Equals(_callOverBtn, value)) return;
                _callOverBtn = value;
                OnPropertyChanged(nameof(callOverBtn));
            }
        }

        private string _CallOverTime = "00:00";

        public string CallOverTime
        {
            get => _CallOverTime;
            set
            {
                if (string.Equals(_CallOverTime, value, StringComparison.Ordinal)) return;
                _CallOverTime = value;
                OnPropertyChanged(nameof(CallOverTime));
                NotifyOfPropertyChange(() => CallOverTime);
            }
        }

        public Timer timer = new Timer();

        public CalloverPopViewModel()
        {
            _instance = this;
        }

        /// <summary>
        /// 点名
        /// </summary>
        public void CallOver()
        {
            // Reported before any check, so it runs even when a roll call is active or the request
            // is throttled.
            UserActionManager.RollCall(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
            if (!isCallOver)
            {
                // Throttle: a previous roll call at 10:00:00 and a click at 10:00:45 gives 45
                // seconds, under 60, so only the toast appears.
                if ((DateTime.Now - callOverBtn.PrevCallOverTime).TotalSeconds < 60)
                {
                    MessageBoxInfo messageBoxInfo = new MessageBoxInfo() { MessageType = MessageType.Toast, ShowText = "点名频率太快 请稍等一下" };
                    MainViewModel.GetInstance().windowManager.ShowWindow(new MessageViewModel(messageBoxInfo));
                    return;
                }
                Task.Run(() =>
                {
                    LogHelper.Info($"IM消息：教师发起点名");
                    // Blocking request with the configured countdown; the dynamic result is read
                    // below through the existedSign, userSignId and totalMember keys.
                    dynamic ret = HttpRequest.SaveUserSignInfo(SettingCalloverViewModel.GetInstance().CalloverCountdown);
                    DispatcherManager.BeginInvoke(() =>
                    {
                        if (ret["existedSign"] == Const.SIGNING)
                        {
                            MessageBoxInfo messageBoxInfo = new MessageBoxInfo() { MessageType = MessageType.Toast, ShowText = "请等待他人完成点名" };
                            MainViewModel.GetInstance().windowManager.ShowWindow(new MessageViewModel(messageBoxInfo));
                            return;
                        }

                        RoomInfo.UserSignId = ret["userSignId"];
                        callOverBtn.TotalNum = (int)ret["totalMember"];
                        isCallOver = true;
                        
                        // When the expanded window is active the popup stays hidden, otherwise the
                        // popup is shown.
                        if (CallOverViewModel.GetInstance().IsActive)
                        {
                            ShowCalloverPop(false);
                        }
                        else
                        {
                            ShowCalloverPop(true);
                        }

                        callOverBtn.CallOverNum = 0;
                        CallOverViewModel.GetInstance().totalCount = callOverBtn.TotalNum;
                        CallOverViewModel.GetInstance().notSignupCount = callOverBtn.TotalNum;
                        CallOverViewModel.GetInstance().arrivalRate = "0%";

                        // With sign info present, time first holds the seconds elapsed since
                        // beginTime; without it, time keeps its previous value before the
                        // subtraction below.
                        if (RoomInfo.SignInfo.Count > 0)
                        {
                            callOverBtn.time = (DateTime.Now - TimeConversion.ToDateTime(RoomInfo.SignInfo.FindValue("beginTime").ToDouble())).TotalSeconds;
                        }
                        // Example: a 60-second countdown begun 15 seconds ago leaves 45 seconds on
                        // the button.
                        callOverBtn.time = SettingCalloverViewModel.GetInstance().CalloverCountdown - callOverBtn.time;

                        callOverBtn.TimerStart();
                        // The local countdown starts from the full configured value, while the
                        // button uses the remaining time computed above.
                        TimerStart(SettingCalloverViewModel.GetInstance().CalloverCountdown);
                        IMManager.SendingCallOverMsg();

                        // Polls every three seconds while isCallOver holds; request exceptions are
                        // swallowed so one failure does not end the loop.
                        Task.Run(() =>
                        {
                            while (isCallOver)
                            {
                                try
                                {
                                    HttpRequest.getSignResult((signed, total) =>
                                    {
                                        CallOverViewModel.GetInstance().SetArriveRate(signed, total);
                                    });
                                }
                                catch { }
                                System.Threading.Thread.Sleep(3000);
                            }
                        });
                    }, DispatcherPriority.Normal);
                });
            }
        }

        /// <summary>
        /// 展开点名信息
        /// </summary>
        public void ExpandCallOverInfo()
        {
            // Opens the expanded window only when it is not already shown, then hides the popup
            // and raises the main window.
            if (!CallOverViewModel.GetInstance().IsActive)
            {
                MainViewModel.GetInstance().windowManager.ShowWindow(CallOverViewModel.GetInstance());
            }
            ShowCalloverPop(false);
        }


        /// <summary>
        /// Restores a roll call already in progress from the given counts; unlike CallOver it makes
        /// no server request before setting state.
        /// </summary>
        public void RecoveryCallOverInfo(int students, int studentSigns)
        {
            isCallOver = true;
            ShowCalloverPop(true);
            callOverBtn.CallOverNum = 0;
            callOverBtn.TotalNum = students;
            callOverBtn.CallOverNum = studentSigns;
            CallOverViewModel.GetInstance().totalCount = students;
            CallOverViewModel.GetInstance().notSignupCount = students - studentSigns;
            CallOverViewModel.GetInstance().arrivalRate = "0%";
            // Example: 12 of 40 signed gives 30, shown as "30.00%"; a zero rate keeps the plain
            // "0%".
            double rate = callOverBtn.CallOverNum * 1.0 / callOverBtn.TotalNum * 100;

            if (rate != 0)
            {
                CallOverViewModel.GetInstance().arrivalRate = String.Format("{0:N2}%", rate);
            }
            else
            {
                CallOverViewModel.GetInstance().arrivalRate = "0%";
            }

            if (RoomInfo.SignInfo.Count > 0)
            {
                // Remaining seconds come straight from leftTime; with no sign info the previous
                // time is kept.
                callOverBtn.time = Convert.ToDouble(RoomInfo.SignInfo.FindValue("leftTime"));
            }

            callOverBtn.TimerStart();
            // Convert.ToInt32 rounds to the nearest integer, ties to even, so 44.5 becomes 44.
            TimerStart(Convert.ToInt32(callOverBtn.time));

            Task.Run(() =>
            {
                while (isCallOver)
                {
                    try
                    {
                        HttpRequest.getSignResult((signed, total) =>
                        {
                            CallOverViewModel.GetInstance().SetArriveRate(signed, total);
                        });
                    }
                    catch { }
                    System.Threading.Thread.Sleep(3000);
                }
            });
        }

        /// <summary>
        /// 显示或者隐藏点名弹窗
        /// </summary>
        /// <param name="isVisible"></param>
        public void ShowCalloverPop(bool isVisible)
        {
            callOverBtn.IsVisible = isVisible;
            WhiteBoardView.GetInstance().CalloverPopUp.IsOpen = isVisible;
            // Hiding the popup brings the main window forward: a minimized window is maximized,
            // and toggling Topmost on then off raises it without leaving it pinned.
            if (!isVisible)
            {
                if (MainView.GetInstance().WindowState == System.Windows.WindowState.Minimized)
                {
                    MainView.GetInstance().WindowState = System.Windows.WindowState.Maximized;
                }
                MainView.GetInstance().Topmost = true;
                MainView.GetInstance().Topmost = false;
            }
        }

        /// <summary>
        /// 开启倒计时
        /// </summary>
        public void TimerStart(int time)
        {
            timer = new Timer();
            timer.Interval = 1000;
            // Elapsed fires on a pool thread once a second and decrements the captured time, so a
            // start of 60 shows "00:59" after the first tick; only minutes and seconds are
            // formatted.
            timer.Elapsed += (s, e) =>
            {
                time--;
                var t = TimeSpan.FromSeconds(time);
                CallOverViewModel.GetInstance().CalloverTime = string.Format("{0}:{1}", t.Minutes.ToString().PadLeft(2, '0'), t.Seconds.ToString().PadLeft(2, '0'));
                CallOverTime = string.Format("{0}:{1}", t.Minutes.ToString().PadLeft(2, '0'), t.Seconds.ToString().PadLeft(2, '0'));
                // Reaching zero stops the countdown, and TimerStop then expands the result view.
                if (time is 0)
                {
                    TimerStop();
                    return;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Called from the Elapsed handler on a pool thread, so the UI work is posted to the
        /// dispatcher while CalloverTime is set directly.
        /// </summary>
        public void TimerStop()
        {
            timer.Stop();
            CallOverViewModel.GetInstance().CalloverTime = "00:00";

            DispatcherManager.BeginInvoke(() => 
            {
                GetInstance().ExpandCallOverInfo();
                CallOverViewModel.GetInstance().SetCallOver();
            }, DispatcherPriority.Normal);
        }
    }
}
