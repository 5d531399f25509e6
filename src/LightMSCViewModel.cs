/*
 * A view model for a teacher-side word or phrase speaking test. It checks the entered text locally
 * and through a spell check, then publishes it and counts elapsed time. While the test runs it
 * polls the server for submission counts, and it ends the test after a minimum run time.
 * PublishStatus is the central flag: it locks the tabs and text box, picks publish or finish in
 * ConfirmLightMSC, and keeps the background polling loops running. State is shared through the
 * static instance with LightMSCView, MainViewModel and InteractionViewModel, and server results
 * come back through HttpRequest callbacks. Most failures show a closable toast under a named key,
 * and a timer closes that toast three seconds later on the dispatcher.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using Sentry;
using Stylet;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
namespace CaltaTo.Pages
{
    public class LightMSCViewModel : Screen
    {
        /// <summary>
        /// Holds the last constructed instance. The constructor overwrites it, so any new
        /// LightMSCViewModel replaces what GetInstance returns.
        /// </summary>
        private static LightMSCViewModel _instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Registers itself as the shared instance, so an instance created elsewhere (for example
        /// by the view framework) is the one that GetInstance hands back.
        /// </summary>
        public LightMSCViewModel() {
            _instance = this;
        }

        /// <summary>
        /// Returns the registered instance and creates one only when none exists yet. Creation also
        /// goes through the constructor, which stores it in _instance.
        /// </summary>
        public static LightMSCViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new LightMSCViewModel();
                }
            }
            return _instance;
        }


        /// <summary>
        /// When false, the test text cannot be edited. It is cleared on publish and on recovery,
        /// and set again after a successful finish.
        /// </summary>
        private bool _LightMSCTextBoxEnable = true;
        public bool LightMSCTextBoxEnable {
            get { return _LightMSCTextBoxEnable; }
            set
            {
                if (_LightMSCTextBoxEnable == value)
                    return;
                _LightMSCTextBoxEnable = value;
                this.OnPropertyChanged(nameof(LightMSCTextBoxEnable));
                NotifyOfPropertyChange(() => LightMSCTextBoxEnable);
            }
        }

        /// <summary>
        /// True while a published test is running. Both polling loops stop on their next pass once
        /// this turns false.
        /// </summary>
        private bool _PublishStatus;
        /// <summary>
        /// 评测发布状态
        /// </summary>
        public bool PublishStatus
        {
            get { return _PublishStatus; }
            set
            {
                if (_PublishStatus == value)
                    return;
                _PublishStatus = value;
                this.OnPropertyChanged(nameof(PublishStatus));
                NotifyOfPropertyChange(() => PublishStatus);
            }
        }

        /// <summary>
        /// This default prompt text also serves as a sentinel. ConfirmLightMSC treats text equal to
        /// it as empty input, and every reset path restores it.
        /// </summary>
        private string _OralTestText = "单词评测仅支持单个英文单词，短语评测支持2-30个单词";
        /// <summary>
        /// 评测内容
        /// </summary>
        public string OralTestText
        {
            get { return _OralTestText; }
            set
            {
                if (string.Equals(_OralTestText, value, StringComparison.Ordinal))
                    return;
                _OralTestText = value;
                this.OnPropertyChanged(nameof(OralTestText));
                NotifyOfPropertyChange(() => OralTestText);
            }
        }

        private int _OralTestType = LightMSCInfo.OralTestType.word;
        /// <summary>
        /// 评测类型
        /// </summary>
        public int OralTestType
        {
            get { return _OralTestType; }
            set
            {
                if (_OralTestType == value)
                    return;
                _OralTestType = value;
                this.OnPropertyChanged(nameof(OralTestType));
                NotifyOfPropertyChange(() => OralTestType);
            }
        }

        /// <summary>
        /// Static, so the text type sent with each publish is shared by all instances and is not
        /// tied to one screen.
        /// </summary>
        public static int textType { get; set; } = LightMSCInfo.TextType.English;//评测文本类型

        private string _SubmitStatisticsText = "";
        /// <summary>
        /// 提交统计文本
        /// </summary>
        public string SubmitStatisticsText
        {
            get { return _SubmitStatisticsText; }
            set
            {
                if (string.Equals(_SubmitStatisticsText, value, StringComparison.Ordinal))
                    return;
                _SubmitStatisticsText = value;
                this.OnPropertyChanged(nameof(SubmitStatisticsText));
                NotifyOfPropertyChange(() => SubmitStatisticsText);
            }
        }

        /// <summary>
        /// Elapsed time as "mm:ss". FinishLightMSC parses it back into seconds, so the format must
        /// keep two-digit fields at positions 0 and 3.
        /// </summary>
        private string _LightMSCTime = "00:00";
        /// <summary>
        /// 发布时间
        /// </summary>
        public string LightMSCTime
        {
            get { return _LightMSCTime; }
            set
            {
                if (string.Equals(_LightMSCTime, value, StringComparison.Ordinal))
                    return;
                _LightMSCTime = value;
                // Mirrors every tick into InteractionViewModel so that view can show the same
                // running time. The setter runs on the timer's thread-pool thread.
                InteractionViewModel.GetInstance().lightMSCTimer = value;
                this.OnPropertyChanged(nameof(LightMSCTime));
                NotifyOfPropertyChange(() => LightMSCTime);
            }
        }

        private string _LightMSCSerialNumber = "";
        /// <summary>
        /// 流水号
        /// </summary>
        public string LightMSCSerialNumber
        {
            get { return _LightMSCSerialNumber; }
            set
            {
                if (string.Equals(_LightMSCSerialNumber, value, StringComparison.Ordinal))
                    return;
                _LightMSCSerialNumber = value;
                this.OnPropertyChanged(nameof(LightMSCSerialNumber));
                NotifyOfPropertyChange(() => LightMSCSerialNumber);
            }
        }


        /// <summary>
        /// Replaced by a fresh timer on every TimerStart, so TimerStop acts only on the most recent
        /// one.
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer();//计时器

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public void CloseWindow()
        {
            // While a test is live, the chosen type and text are kept so they still show when the
            // window reopens. Otherwise they return to their defaults.
            if (!PublishStatus)
            {
                OralTestType = LightMSCInfo.OralTestType.word;
                OralTestText = "单词评测仅支持单个英文单词，短语评测支持2-30个单词";
            }
            LightMSCView.GetInstance().CloseWindow();
        }

        /// <summary>
        /// 确定
        /// </summary>
        public void ConfirmLightMSC()
        {
            // The same button publishes or ends the test, and PublishStatus chooses which.
            if (PublishStatus)
            {
                FinishLightMSC(LightMSCSerialNumber);
            }
            else
            {
                // Reads the text straight from the view's text box instead of the bound
                // OralTestText property.
                string oralText = LightMSCView.GetInstance().OralTextBox.Text;
                // Input counts as empty if it is still the prompt text or has only whitespace. For
                // example, "  \t " becomes "" after removing \s and is rejected.
                if (oralText == "单词评测仅支持单个英文单词，短语评测支持2-30个单词" || Regex.Replace(oralText, @"\s", "") == "")
                {
                    MainViewModel.GetInstance().ShowCloseableToast("请输入内容", "发布评测内容为空提醒");
                    // Auto-closes the toast after three seconds. The close is marshalled to the
                    // dispatcher at Background priority because the timeout callback may not run
                    // on the UI thread.
                    TimerHelper.SetTimeOut(3.00, () =>
                        DispatcherManager.BeginInvoke(() => {
                            MainViewModel.GetInstance().CloseCloseableToast("发布评测内容为空提醒");
                        }, System.Windows.Threading.DispatcherPriority.Background)
                    );
                    return;
                }
                // CheckInput shows its own toast, so this path only needs to return.
                if (!CheckInput(oralText))
                {
                    return;
                }
                // Publishing happens only when the server's spell check result has suggest equal
                // to "pass". Any other value shows the server-supplied tips instead.
                HttpRequest.LightMSCCheckSpell(oralText, OralTestType, (checkSpellResult, checkSpellRetData) =>
                {
                    if (checkSpellResult)
                    {
                        // Data from a successful check is indexed by string keys. When the check
                        // fails, the second callback argument is shown directly as the toast
                        // message.
                        if (checkSpellRetData["result"]["suggest"] == "pass")
                        {
                            PublishLightMSC(oralText);
                        }
                        else
                        {
                            string tips = checkSpellRetData["result"]["tips"];
                            MainViewModel.GetInstance().ShowCloseableToast(tips, "发布评测内容拼写错误提醒");
                            TimerHelper.SetTimeOut(3.00, () =>
                                DispatcherManager.BeginInvoke(() => {
                                    MainViewModel.GetInstance().CloseCloseableToast("发布评测内容拼写错误提醒");
                                }, System.Windows.Threading.DispatcherPriority.Background)
                            );
                        }
                    }
                    else
                    {
                        MainViewModel.GetInstance().ShowCloseableToast(checkSpellRetData, "发布评测内容拼写检查失败提醒");
                        TimerHelper.SetTimeOut(3.00, () =>
                            DispatcherManager.BeginInvoke(() => {
                                MainViewModel.GetInstance().CloseCloseableToast("发布评测内容拼写检查失败提醒");
                            }, System.Windows.Threading.DispatcherPriority.Background)
                        );
                    }
                });
            }
        }

        /// <summary>
        /// 发布单词短语评测
        /// </summary>
        /// <param name="oralText">评测文本</param>
        public void PublishLightMSC(string oralText)
        {
            // On success this sets the serial number, flags, timer, UI lock, IM notice and polling
            // loop. On failure it only shows the returned data as a toast.
            HttpRequest.LightMSCPublish(textType, OralTestType, oralText, (publishResult, publishRetData) =>
            {
                if (publishResult == true)
                {
                    // Lets the interaction view know a test is live before the rest of the state
                    // is updated.
                    InteractionViewModel.GetInstance().isPublishLightMSC = true;
                    LightMSCSerialNumber = publishRetData["result"]["serialNumber"];
                    // Must be set before Task.Run below, because the polling loop checks this flag
                    // first. If it were still false, the loop would exit at once.
                    PublishStatus = true;
                    // Counting starts from 0 seconds. RestartRecovery instead resumes from the
                    // server's publish time.
                    TimerStart(0);
                    OralTestText = oralText;
                    LightMSCTextBoxEnable = false;
                    IMManager.PublishLightMSCMsg(LightMSCSerialNumber);
                    // A background loop requests submission counts every three seconds until
                    // PublishStatus turns false. Exceptions from the request call are swallowed so
                    // that one failed poll does not end the loop.
                    Task.Run(() =>
                    {
                        while (PublishStatus)
                        {
                            try
                            {
                                // The callback may arrive after a later pass has begun. Each
                                // successful response overwrites SubmitStatisticsText with the
                                // latest counts.
                                HttpRequest.LightMSCGetSubmitStatistics(LightMSCSerialNumber, (getResult, SubmitRetData) =>
                                {
                                    if (getResult)
                                    {
                                        int submitNum = Convert.ToInt32(SubmitRetData["result"]["submitNumber"]);
                                        int totalNum = Convert.ToInt32(SubmitRetData["result"]["totalNumber"]);
                                        SetSubmitStatistics(submitNum, totalNum);
                                    }
                                });
                            }
                            catch { }
                            Thread.Sleep(3000);
                        }
                    });
                }
                else
                {
                    MainViewModel.GetInstance().ShowCloseableToast(publishRetData, "发布单词短语评测失败提醒");
                    TimerHelper.SetTimeOut(3.00, () =>
                        DispatcherManager.BeginInvoke(() => {
                            MainViewModel.GetInstance().CloseCloseableToast("发布单词短语评测失败提醒");
                        }, System.Windows.Threading.DispatcherPriority.Background)
                    );
                }
            });
        }

        /// <summary>
        /// 结束单词短语评测
        /// </summary>
        /// <param name="serialNumber"></param>
        public void FinishLightMSC(string serialNumber)
        {
            // Turns "mm:ss" back into seconds and refuses to finish within the first five seconds.
            // For example, "00:05" gives 0*60+5 = 5, which is rejected, while "00:06" gives 6 and
            // continues.
            if (TypeExtension.ToInt32(LightMSCTime.Substring(0, 2)) * 60 + TypeExtension.ToInt32(LightMSCTime.Substring(3, 2)) <= 5)
            {
                MainViewModel.GetInstance().ShowCloseableToast("结束单词短语评测过快，请重试", "结束单词短语评测过快提醒");
                TimerHelper.SetTimeOut(3.00, () =>
                    DispatcherManager.BeginInvoke(() => {
                        MainViewModel.GetInstance().CloseCloseableToast("结束单词短语评测过快提醒");
                    }, System.Windows.Threading.DispatcherPriority.Background)
                );
                return;
            }
            // Local state resets only after the server confirms the finish. A failed finish leaves
            // the test running and the timer counting.
            HttpRequest.LightMSCFinish(serialNumber, (finishResult, finishRetData) =>
            {
                if (finishResult == true)
                {
                    InteractionViewModel.GetInstance().isPublishLightMSC = false;
                    IMManager.FinishLightMSCMsg(LightMSCSerialNumber);
                    TimerStop();
                    // Setting this false ends the polling loop within about one sleep interval of
                    // three seconds.
                    PublishStatus = false;
                    LightMSCSerialNumber = string.Empty;
                    LightMSCTime = "00:00";
                    OralTestType = LightMSCInfo.OralTestType.word;
                    OralTestText = "单词评测仅支持单个英文单词，短语评测支持2-30个单词";
                    LightMSCTextBoxEnable = true;
                    // Closing goes through the dispatcher because this callback may run off the UI
                    // thread. By then PublishStatus is false, so CloseWindow resets the type and
                    // text again.
                    DispatcherManager.BeginInvoke(() =>
                    {
                        CloseWindow();
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }
                else
                {
                    MainViewModel.GetInstance().ShowCloseableToast(finishRetData, "结束单词短语评测失败提醒");
                    TimerHelper.SetTimeOut(3.00, () =>
                        DispatcherManager.BeginInvoke(() => {
                            MainViewModel.GetInstance().CloseCloseableToast("结束单词短语评测失败提醒");
                        }, System.Windows.Threading.DispatcherPriority.Background)
                    );
                }
            });
        }

        /// <summary>
        /// 文本输入校验
        /// </summary>
        /// <param name="oralText">文本</param>
        /// <returns></returns>
        public bool CheckInput(string oralText)
        {
            bool checkRes = true;
            // Whitespace is removed first, so spaces between phrase words never count as
            // disallowed characters.
            string logText = Regex.Replace(oralText, @"\s", "");
            for (int i = 0; i < logText.Length; i++)
            {
                // Each remaining character must be a digit, an ASCII letter, or one of . , ; ? ! :
                // " & '. For example, "it's fine!" passes, while "café" stops at "é", and the
                // toast names that character.
                if (!Regex.IsMatch(logText[i].ToString(), @"^[0-9A-Za-z.,;?!:""&']+$"))
                {
                    checkRes = false;
                    string tips = "请检查输入内容，特殊字符“" + logText[i].ToString() + "”不支持";
                    MainViewModel.GetInstance().ShowCloseableToast(tips, "检测到特殊字符提醒");
                    TimerHelper.SetTimeOut(3.00, () =>
                        DispatcherManager.BeginInvoke(() => {
                            MainViewModel.GetInstance().CloseCloseableToast("检测到特殊字符提醒");
                        }, System.Windows.Threading.DispatcherPriority.Background)
                    );
                    break;
                }
            }
            // An empty string returns true because the loop never runs. ConfirmLightMSC screens
            // out empty input before calling this.
            return checkRes;
        }

        /// <summary>
        /// 设置提交统计文本
        /// </summary>
        /// <param name="submit"></param>
        /// <param name="total"></param>
        public void SetSubmitStatistics(int submit, int total)
        {
            // Formats progress as submitted over total. For example, 12 of 30 gives "已完成（12/30）".
            SubmitStatisticsText = "已完成（" + Convert.ToString(submit) + "/" + Convert.ToString(total) + "）";
        }

        /// <summary>
        /// 选中单词选项卡
        /// </summary>
        public void SelectWordTab()
        {
            // The tabs cannot be changed while a test is published. Switching to a different type
            // also resets the text to the prompt.
            if (PublishStatus) return;
            if (OralTestType != LightMSCInfo.OralTestType.word)
            {
                OralTestType = LightMSCInfo.OralTestType.word;
                OralTestText = "单词评测仅支持单个英文单词，短语评测支持2-30个单词";
            }
        }

        /// <summary>
        /// 选中短语选项卡
        /// </summary>
        public void SelectSentenceTab()
        {
            if (PublishStatus) return;
            if (OralTestType != LightMSCInfo.OralTestType.sentence)
            {
                OralTestType = LightMSCInfo.OralTestType.sentence;
                OralTestText = "单词评测仅支持单个英文单词，短语评测支持2-30个单词";
            }
        }

        /// <summary>
        /// 开始计时
        /// </summary>
        /// <param name="time">起始时间 单位秒</param>
        public void TimerStart(int time)
        {
            // A new timer is built on each call, and the closure captures the starting seconds in
            // the parameter time.
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            // Elapsed fires on a thread-pool thread once per second. Each tick increments the
            // captured counter and then formats it.
            timer.Elapsed += new System.Timers.ElapsedEventHandler((object s, ElapsedEventArgs e) =>
            {
                time++;
                var timespan = TimeSpan.FromSeconds(time);
                // Uses the Minutes and Seconds components of the TimeSpan. For example, 91 seconds
                // gives "01:31", but 3700 seconds gives "01:40" because whole hours are not
                // included.
                LightMSCTime = string.Format("{0}:{1}", timespan.Minutes.ToString().PadLeft(2, '0'), timespan.Seconds.ToString().PadLeft(2, '0'));
            });
            timer.Start();
        }

        /// <summary>
        /// 停止计时
        /// </summary>
        public void TimerStop()
        {
            // Stops only the timer created by the latest TimerStart. It is not disposed, and
            // LightMSCTime keeps its last value until it is reset.
            timer.Stop();
        }

        /// <summary>
        /// 断线恢复
        /// </summary>
        public void RestartRecovery()
        {
            // Restores a running test after reconnecting. This applies only to English lessons
            // whose stored test info has publishStatus 0, which this code treats as a test still
            // in progress.
            if (RoomInfo.courseSubjectCode == SubjectType.English && RoomInfo.lightMSCInfo.publishStatus == 0)
            {
                InteractionViewModel.GetInstance().isPublishLightMSC = true;
                GetInstance().PublishStatus = true;
                // Resumes counting from the stored publish time in seconds. The first tick then
                // shows publishTime plus one.
                GetInstance().TimerStart(RoomInfo.lightMSCInfo.publishTime);
                GetInstance().LightMSCTextBoxEnable = false;
                GetInstance().LightMSCSerialNumber = RoomInfo.lightMSCInfo.serialNumber;
                // Fetches the published text and type so the locked text box and tabs show the
                // running test. If the request fails, the current values remain.
                HttpRequest.LightMSCGetTestDetailInfo(LightMSCSerialNumber, "Teacher", LightMSCType.Student, (getDetailInfoResult, infoRetData) =>
                {
                    if (getDetailInfoResult)
                    {
                        OralTestText = Convert.ToString(infoRetData["result"]["mscDetailInfo"]["text"]);
                        OralTestType = Convert.ToInt32(infoRetData["result"]["mscDetailInfo"]["oralType"]);
                    }
                });
                // Restarts the same three-second submission polling loop that PublishLightMSC
                // runs. It ends when PublishStatus becomes false.
                Task.Run(() =>
                {
                    while (PublishStatus)
                    {
                        try
                        {
                            HttpRequest.LightMSCGetSubmitStatistics(LightMSCSerialNumber, (getResult, SubmitRetData) =>
                            {
                                if (getResult)
                                {
                                    int submitNum = Convert.ToInt32(SubmitRetData["result"]["submitNumber"]);
                                    int totalNum = Convert.ToInt32(SubmitRetData["result"]["totalNumber"]);
                                    SetSubmitStatistics(submitNum, totalNum);
                                }
                            });
                        }
                        catch { }
                        Thread.Sleep(3000);
                    }
                });
            }
        }
    }
}
