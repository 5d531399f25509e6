/*
 * Tracks whether an AI personalized-study session is running and whether a recommended task has
 * been pushed (0 or 1), keeping the push status in RoomInfo rather than in a field of its own.
 * AiStudyRecommendTaskTimer polls the server every five seconds and stops itself once a session is
 * running or the status reaches 1. InitAiStudyPanel restores the running flag from RoomInfo and
 * resumes the statistics clock. StartAiStudy is refused while the status is 0; otherwise it asks
 * the server to start, starts the statistics clock and loads an H5 page as the whiteboard
 * background.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Timers;

namespace CaltaTo.Pages
{
    public class AiStudyPanelViewModel : Screen
    {
        #region 实例化
        /// <summary>
        /// The constructor also assigns this field, so an instance built directly (not via
        /// GetInstance) becomes the one GetInstance returns afterwards.
        /// </summary>
        public static AiStudyPanelViewModel instance = null;

        private static object _Lock = new object();

        public static AiStudyPanelViewModel GetInstance()
        {
            //第一重判断和锁定      
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new AiStudyPanelViewModel();
                }
            }
            return instance;
        }

        #endregion


        /// <summary>
        /// Has no backing field here; it reads and writes RoomInfo.AiStudyRecommendTaskStatus, so
        /// other code reading RoomInfo sees the same value. The setter returns early when
        /// unchanged, then calls both NotifyOfPropertyChange and OnPropertyChanged.
        /// </summary>
        public int AiStudyRecommendTaskStatus // 推题状态：0-未推题|1-已推题
        {
            set
            {
                if (AiStudyRecommendTaskStatus == value) return;
                RoomInfo.AiStudyRecommendTaskStatus = value;
                NotifyOfPropertyChange(() => AiStudyRecommendTaskStatus);
                OnPropertyChanged(nameof(AiStudyRecommendTaskStatus));
            }
            get { return RoomInfo.AiStudyRecommendTaskStatus; }
        }


        private System.Timers.Timer aiStudyTimer;
        /// <summary>
        /// Builds a new timer and stores it in aiStudyTimer; the handler reads that field when it
        /// fires, and polling starts only when Enabled is set below.
        /// </summary>
        public void AiStudyRecommendTaskTimer()
        {
            aiStudyTimer = new System.Timers.Timer();
            aiStudyTimer.Interval = 5000;
            aiStudyTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
            {
                try
                {
                    // Once a session is running or a task has been pushed, the timer disables
                    // itself; nothing here restarts it, so later changes back to 0 are not polled
                    // unless this method is called again.
                    if (IsAiStudyProgressing || AiStudyRecommendTaskStatus == 1)
                    {
                        aiStudyTimer.Enabled = false;
                        aiStudyTimer.Stop();
                        return;
                    }
                    // Elapsed runs on a thread-pool thread, so this setter and its change
                    // notifications run there too.
                    AiStudyRecommendTaskStatus = HttpRequest.getAiStudyRecommendTaskStatus();
                    
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the timer stays enabled and retries on the next 5000
                    // ms tick.
                    LogHelper.Error("请求以人推题异常 信息：" + ex.Message);
                }
            };
            aiStudyTimer.Enabled = true;
        }

        public AiStudyPanelViewModel()
        {
            instance = this;
        }

        private bool _isAiStudyProgressing;
        public bool IsAiStudyProgressing
        {
            get
            {
                return _isAiStudyProgressing;
            }

            set
            {
                if (_isAiStudyProgressing != value)
                {
                    _isAiStudyProgressing = value;
                    OnPropertyChanged(nameof(IsAiStudyProgressing));
                }
            }
        }

        public void ControlLoaded(object sender, EventArgs e)
        {
        }

        public void InitAiStudyPanel()
        {
            IsAiStudyProgressing = RoomInfo.IsAiStudyProgressing;
            if (IsAiStudyProgressing)
            {
                // TimeCount is in seconds; seeding it from RoomInfo.AiStudyDuration before
                // StartTimer lets the clock continue from the stored duration instead of counting
                // from its current value.
                AiStudyStaticsViewModel.GetInstance().TimeCount = RoomInfo.AiStudyDuration;
                AiStudyStaticsViewModel.GetInstance().StartTimer();
            }
            if (AiStudyRecommendTaskStatus == 0 && IsAiStudyProgressing == false)
            {
                var roomType = RoomInfo.RoomType;
            }
        }


        /// <summary>
        /// Hides the courseware page info, animation and upload controls and both covers, then
        /// switches the whiteboard to the given page's PageId.
        /// </summary>
        public void ActiveAiStudyAtlasTab(TabPage activePage)
        {
            var viewModel = WhiteBoardViewModel.GetInstance();
            viewModel.CoursewarePageInfoDisplay = false;
            viewModel.AnimationControlDisplay = false;
            viewModel.UploadingDisplay = false;
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            CoverViewModel.GetInstance().VideoCoverDisplay = false;
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
            LogHelper.Info("白板操作：切换到" + activePage.PageName);
            WhiteboardManager.SwitchPage(activePage.Whiteboard.PageId, DirectionEnum.UNKNOW);
            WhiteBoardListViewModel.GetInstance().SetCover();
        }


        public void StartAiStudy()
        {
            Action act = () =>
            {
                HttpRequest.startAiStudy((int startResult) =>
                {
                    // The flag is set on any success callback, while the IM start command is sent
                    // only when startResult is 0.
                    IsAiStudyProgressing = true;
                    if (startResult == 0)
                    {
                        IMManager.SendAiStudyStartCmd(); // 发送im命令，课程开始
                    }
                    AiStudyStaticsViewModel.GetInstance().StartTimer();

                    //显示AI个性学首页
                    HttpRequest.getAiStudyAiH5Url(
                        ((H5Url)=>{
                            // Shows the returned H5 page as the whiteboard background; a failure
                            // to get the URL only raises an alert, and the session stays marked as
                            // running.
                            WhiteboardManager.OnSetBackground(H5Url);
                        }),
                        ((errorMsg) =>
                        {
                            MainViewModel.GetInstance().ShowAlert("开始Ai个性学失败：" + errorMsg);
                        }
                    ));
                },
                (errMsg) =>
                {
                    MainViewModel.GetInstance().ShowAlert("开始Ai个性学失败：" + errMsg);
                });
            };

            // The action above is only defined at this point; it runs at the end, after this
            // status check.
            if (AiStudyRecommendTaskStatus == 0)
            {
                MainViewModel .GetInstance().ShowAlert("课程尚未开始，暂不能发布");
                return;
            }
                
            act();
        }

        public void OpenAiStudyStatics()
        {
            // Opens the shared statistics instance, so the window shows the clock and lists that
            // StartTimer has been filling.
            MainViewModel.GetInstance().windowManager.ShowWindow(AiStudyStaticsViewModel.GetInstance());
        }
    }
}
