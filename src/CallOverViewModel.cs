/*
 * Backs the roll-call screen: it shows whether a roll call is running, the arrival count and rate,
 * and up to 24 names of members who have not signed in. GetInstance returns one shared instance
 * and, on every call, copies the running flag from InteractionViewModel and sets isShowResult to
 * its opposite. SetCallOver either asks the server to finish the roll call or hands starting it to
 * InteractionViewModel. When the finish succeeds it stops the pop timers, sends an IM notice and
 * fills notSignupList on the dispatcher. The SetArriveRate overloads keep callOverBtn's counts,
 * notSignupCount and the formatted percentage in step.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public class CallOverViewModel : Screen
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; _Lock guards its creation.
        /// </summary>
        private static CallOverViewModel _callOverViewModel = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Filled by SetCallOver after a finished roll call, capped at 24 entries.
        /// </summary>
        public ObservableCollection<Member> notSignupList { get; set; } = new ObservableCollection<Member>();

        private bool _isCallOver, _isShowResult, _isShowAllNotSignupList;
        private int _totalCount, _notSignupCount;
        private string _arrivalRate, _CalloverTime;
        public bool isCallOver { get => _isCallOver; set { _isCallOver = value; NotifyOfPropertyChange(); } }
        public bool isShowResult { get => _isShowResult; set { _isShowResult = value; NotifyOfPropertyChange(); } }
        public bool isShowAllNotSignupList { get => _isShowAllNotSignupList; set { _isShowAllNotSignupList = value; NotifyOfPropertyChange(); } }
        public int totalCount { get => _totalCount; set { _totalCount = value; NotifyOfPropertyChange(); } }
        public int notSignupCount { get => _notSignupCount; set { _notSignupCount = value; NotifyOfPropertyChange(); } }
        public string arrivalRate { get => _arrivalRate; set { _arrivalRate = value; NotifyOfPropertyChange(); } }
        public string CalloverTime { get => _CalloverTime; set { _CalloverTime = value; NotifyOfPropertyChange(); } }

        /// <summary>
        /// Read once from CalloverPopViewModel when this instance is built; later reads go through
        /// this field, except the timer stop in SetCallOver, which asks the pop directly.
        /// </summary>
        private CallOverBtnInfo callOverBtn = CalloverPopViewModel.GetInstance().callOverBtn;

        public static CallOverViewModel GetInstance()
        {
            if (_callOverViewModel == null)
            {
                lock (_Lock)
                {
                    _callOverViewModel = new CallOverViewModel();
                }
            }

            // Resynced on every GetInstance call, so callers always see the running flag held by
            // InteractionViewModel; the result panel is shown only when no roll call is running.
            _callOverViewModel.isCallOver = InteractionViewModel.GetInstance().isCallOver;
            _callOverViewModel.isShowResult = !_callOverViewModel.isCallOver;

            return _callOverViewModel;
        }

        public CallOverViewModel()
        {
        }

        /// <summary>
        /// 点名恢复后数据更新
        /// </summary>
        public void RecoverCallOverInfo()
        {
            // Closing the screen runs OnClose, which shows or hides the roll-call pop to match the
            // current state.
            RequestClose(null);
        }

        /// <summary>
        /// 点击点名或结束点名按钮
        /// </summary>
        public void SetCallOver()
        {
            // A running roll call is finished through the server; otherwise a new one is started.
            if (isCallOver)
            {
                HttpRequest.FinishSignInfo(data =>
                {
                    #region BeginInvoke Block
                    DispatcherManager.BeginInvoke(new Action(() =>
                    {
                        // The response is read as result.studentList, a list of the names that did
                        // not sign in.
                        var returnList = JsonConverter.Deserialize<dynamic>(data)["result"]["studentList"];
                        // Cleared before the null check, so a response without a list still marks
                        // the roll call as ended on this screen.
                        isCallOver = false;
                        if (returnList != null)
                        {
                            //结束师生点名按钮操作
                            InteractionViewModel.GetInstance().isCallOver = false;
                            CalloverPopViewModel.GetInstance().ShowCalloverPop(false);
                            CalloverPopViewModel.GetInstance().callOverBtn.TimerStop();
                            CalloverPopViewModel.GetInstance().timer.Stop();
                            GetInstance().CalloverTime = "00:00";
                            IMManager.SendingCallOverTimeOut();
                            LogHelper.Info("IM消息：教师结束点名");
                            notSignupList.Clear();
                            foreach (var not in returnList)
                            {
                                var name = (string)not;
                                notSignupList.Add(new Member() { Name = name });
                                // Only the first 24 names are kept; the loop stops once the list
                                // reaches that size.
                                if (notSignupList.Count == 24)
                                {
                                    break;
                                }
                            }

                            isShowResult = !isCallOver;
                            // The list area is shown only when at least one name came back.
                            isShowAllNotSignupList = notSignupList.Count == 0 ? false : true;
                            callOverBtn.PrevCallOverTime = DateTime.Now;
                        }
                    }), DispatcherPriority.Normal);
                    #endregion
                }, () =>
                {
                    // On failure only an alert is shown; the roll-call state is left as it was.
                    MainViewModel.GetInstance().ShowAlert("结束点名失败，请重试");
                });
            }
            else
            {
                InteractionViewModel.GetInstance().SettingCallOver();
            }
        }

        /// <summary>
        /// 设置点名比例以及剩余人数
        /// </summary>
        public void SetArriveRate()
        {
            // Adds one arrival. For example, with TotalNum 40 and CallOverNum going from 10 to 11,
            // per = 11 / 40 * 100 = 27.5, shown as "27.50%".
            callOverBtn.CallOverNum += 1;
            notSignupCount -= 1;
            //统计报到率
            double per = callOverBtn.CallOverNum * 1.0 / callOverBtn.TotalNum * 100;
            // A zero rate is shown as "0%" rather than "0.00%".
            if (per != 0)
            {
                var d = string.Format("{0:N2}", per) + "%";
                arrivalRate = d;
            }
            else
            {
                arrivalRate = "0%";
            }
        }

        /// <summary>
        /// 设置报名率以及剩余人数
        /// </summary>
        /// <param name="arrived"></param>
        /// <param name="total"></param>
        public void SetArriveRate(int arrived, int total)
        {
            // Queued through DispatcherManager at Normal priority, so the counts and rate change
            // after this method returns. For example, arrived 30 and total 40 give notSignupCount
            // 10 and "75.00%".
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                callOverBtn.CallOverNum = arrived;
                notSignupCount = total - arrived;
                callOverBtn.TotalNum = total;
                //统计报到率
                double per = callOverBtn.CallOverNum * 1.0 / callOverBtn.TotalNum * 100;
                if (per != 0)
                {
                    var d = string.Format("{0:N2}", per) + "%";
                    arrivalRate = d;
                }
                else
                {
                    arrivalRate = "0%";
                }
            }), DispatcherPriority.Normal);
        }

        protected override void OnClose()
        {
            // The pop is shown again only if InteractionViewModel still reports a roll call in
            // progress.
            if (InteractionViewModel.GetInstance().isCallOver)
            {
                CalloverPopViewModel.GetInstance().ShowCalloverPop(true);
            }
            else
            {
                CalloverPopViewModel.GetInstance().ShowCalloverPop(false);
            }
        }

        #region 点击查看点名详情
        /// <summary>
        /// Static, so the throttle applies across all instances.
        /// </summary>
        private static DateTime lastExecTime { get; set; }
        public void LookUpCallOverDetailClicked()
        {
            //拦截后续请求
            if ((DateTime.Now - lastExecTime).TotalSeconds < 3)
            {
                return;
            }
            lastExecTime = DateTime.Now;
            string adress = H5Resources.NotSignupStudentList + "?userSignId=" + RoomInfo.UserSignId;
            // The page's messages (module CallOverNotSignupList) need its view model, also for a roll call recovered on entering.
            CalloverDetailViewModel.GetInstance();
            // Loads the not-signed-in list page, passing RoomInfo.UserSignId in the query string.
            CalloverDetailView.GetInstance().SetAdress(adress);
        }
        #endregion
    }
}
