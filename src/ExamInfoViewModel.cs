/*
 * Presents the question currently held by ExamInfoDialogViewModel and lets the teacher end
 * answering and play student recordings. Most properties read through
 * ExamInfoDialogViewModel.GetInstance().examination, so that instance and its examination must
 * exist before any binding reads them. Ending runs from OpenFinishExamDialog to FinishExam to
 * StopAnswer. StopAnswer sends a stop request chosen by question category. Its success callback
 * sends the IM end message, schedules the ranking push and, on the dispatcher, marks questions
 * ended and zeroes the countdown. Audio goes through the static MediaPlayerHelper, and the
 * constructor replaces that helper's callbacks, so the most recently built instance handles player
 * events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CaltaTo.Model;
using CaltaTo.BLL;
using CaltaTo.Utils.Logger;
using System.Collections.ObjectModel;
using Stylet;
using System.Windows.Threading;
using CaltaTo.Utils;

namespace CaltaTo.Pages
{
    public class ExamInfoViewModel : Screen
    {
        /// <summary>
        /// Holds the most recently constructed instance. The constructor overwrites it, so an
        /// instance created by the framework replaces one created by GetInstance.
        /// </summary>
        private static ExamInfoViewModel _instance = null;
        private static readonly object _Lock = new object();

        public int ExamCategory
        {
            get { return ExamInfoDialogViewModel.GetInstance().examination.ExamCategory; }
        }

        /// <summary>
        /// Creates an instance only when none is stored yet. Because the constructor also stores
        /// itself, the returned object is whichever instance was built last.
        /// </summary>
        public static ExamInfoViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new ExamInfoViewModel();
                }
            }

            return _instance;
        }
        public ExamInfoViewModel()
        {
            _instance = this;

            // These handlers are static fields of MediaPlayerHelper, so each new view-model
            // replaces the previous handlers. Download start and finish only refresh PlayerStatus
            // and the dialog.
            MediaPlayerHelper.OnDownloadComplete = () =>
            {
                NotifyOfPropertyChange(() => PlayerStatus);
                ExamInfoDialogViewModel.GetInstance().NotifyChange();
            };
            MediaPlayerHelper.OnDownloadStart = () =>
            {
                NotifyOfPropertyChange(() => PlayerStatus);
                ExamInfoDialogViewModel.GetInstance().NotifyChange();
            };
            // Close is queued at ContextIdle, so it runs on the UI thread after pending UI work
            // rather than inside the player's own callback.
            MediaPlayerHelper.OnPlayComplete = () =>
            {
                DispatcherManager.BeginInvoke((Action)(() =>
                {
                    MediaPlayerHelper.Close();
                }), DispatcherPriority.ContextIdle);
            };
            // Close is only queued, while the state reset below runs at once. Each playlist item
            // that is not idle goes back to ReadyNoPlaying and loses its AudioSource. PlayAudio
            // then rejects those items with the recording-error alert, because it checks for an
            // empty source.
            MediaPlayerHelper.OnError = (string errMsg) =>
            {
                DispatcherManager.BeginInvoke((Action)(() =>
                {
                    MediaPlayerHelper.Close();
                }), DispatcherPriority.ContextIdle);
                MediaPlayerHelper.PlayList.Where(w => w.AudioStatus != MediaPlayerStatus.ReadyNoPlaying).ToList().ForEach(p => { p.AudioStatus = MediaPlayerStatus.ReadyNoPlaying; p.AudioSource = null; });
                MediaPlayerHelper.Status = MediaPlayerStatus.ReadyNoPlaying;
                MediaPlayerHelper.FileName = "";
                MediaPlayerHelper.RefData = null;
                NotifyOfPropertyChange(() => PlayerStatus);
                LogHelper.Error("播放录音失败 " + errMsg);
                MainViewModel.GetInstance().ShowAlert("该学生录音文件生成异常，换一个学生播放吧~");
            };
        }

        public ClassQuestion examination
        {
            get { return ExamInfoDialogViewModel.GetInstance().examination; }
        }

        public void OpenFinishExamDialog(ClassQuestion exam = null)
        {
            // Setting Topmost to true and then false brings the dialog window to the front without
            // leaving it pinned above other windows.
            ExamInfoDialogView.GetInstance().Topmost = true;
            ExamInfoDialogView.GetInstance().Topmost = false;
            MainViewModel.GetInstance().ShowConfirm("确认要结束作答吗？",
                () =>
                {
                    // A null exam makes FinishExam use the dialog's question and send end type 5
                    // (manual). In both the confirm and cancel branches the dialog is raised again
                    // after a 0.5 second delay.
                    FinishExam(exam);
                    UserActionManager.StopAnswerQuestionTwiceDisplay(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
                    TimerHelper.SetTimeOut(0.5, () =>
                    {
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            ExamInfoDialogView.GetInstance().Topmost = true;
                            ExamInfoDialogView.GetInstance().Topmost = false;
                        }), DispatcherPriority.ContextIdle);
                    });
                },
                () =>
                {
                    TimerHelper.SetTimeOut(0.5, () =>
                    {
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            ExamInfoDialogView.GetInstance().Topmost = true;
                            ExamInfoDialogView.GetInstance().Topmost = false;
                        }), DispatcherPriority.ContextIdle);
                    });
                }, "结束作答后，所有学生停止作答。", 300, "结束作答", "", false);
        }

        /// <summary>
        /// The initial new ClassQuestion() is always replaced: by exam when given, otherwise by the
        /// dialog's question. Whether exam is null also picks the IM end type below.
        /// </summary>
        public void FinishExam(ClassQuestion exam = null)
        {
            ClassQuestion target = new ClassQuestion();
            if (exam != null)
            {
                target = exam;
            }
            else
            {
                target = ExamInfoDialogViewModel.GetInstance().examination;
            }
            // A question already in End is skipped, so repeated calls send no second stop request
            // or IM message.
            if (target.PublishStatus != ExamPublishStatus.End)
            {
                StopAnswer(target, () =>
                {
                    //停止答题10秒后推送排行榜
                    TimerHelper.SetTimeOut(10, () =>
                    {
                        // The delayed ranking message is sent only for category 1 questions.
                        if (target.ExamCategory == 1)
                        {
                            IMManager.SendingStudentShowRankMsg(target.PaperId, target.TopicId);
                        }

                    });
                    //结束类型 0:自动结束 5:老师手动停止收集
                    if (exam == null)
                    {
                        //IM消息记录：手动结束答题
                        LogHelper.Info(string.Format("IM消息：开始手动结束答题,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2}",
                              target.PaperId,
                              target.TopicId,
                              target.TopicNumber));
                        IMManager.SendingOverQuestion(target.PaperId, target.TopicId, 5);
                    }
                    else
                    {
                        //IM消息记录：自动结束答题
                        LogHelper.Info(string.Format("IM消息：开始自动结束答题,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2}",
                             target.PaperId,
                             target.TopicId,
                             target.TopicNumber));
                        IMManager.SendingOverQuestion(target.PaperId, target.TopicId, 0);
                    }

                    // Runs only after StopAnswer reports success. Setting ExamRemainTime to 0
                    // resets the countdown text to "00:00" and the colour to grey.
                    // UpdatePublishedExamStatus also ends any other question still marked in
                    // progress.
                    DispatcherManager.BeginInvoke((Action)(() =>
                    {
                        target.PublishStatus = ExamPublishStatus.End;
                        UpdatePublishedExamStatus();
                        ExamRemainTime = 0;
                        NotifyChange();
                    }), DispatcherPriority.ContextIdle);
                });
            }
        }

        /// <summary>
        /// Category 0 uses the evaluation stop request and category 1 the oral one. Any other
        /// category sends nothing and never calls onStopSucc. On a failed request only a log entry
        /// and an alert follow, so the question keeps its current publish status.
        /// </summary>
        public void StopAnswer(ClassQuestion target, Action onStopSucc)
        {
            ClassQuestion examination = target;
            switch (target.ExamCategory)
            {
                case 0:
                    // The cast to Examination requires a category 0 question to be an Examination
                    // instance; its online count is sent with the request.
                    HttpRequest.stopAnswer(target.PaperId, target.TopicId, ((Examination)target).Static.MemberOnline, (dynamic examRetData) =>
                    {
                        // A null result skips the statistics update, but the course-result request
                        // and the onStopSucc call below still run.
                        if (examRetData != null)
                        {
                            DispatcherManager.BeginInvoke((Action)(() =>
                            {
                                // The reply is read as a dynamic object keyed by "submits",
                                // "corrects" and "participates". The writes are queued to the UI
                                // thread.
                                target.Static.SubmitedCount = examRetData["submits"];
                                target.Static.CorrectCount = examRetData["corrects"];
                                target.Static.MemberJoin = examRetData["participates"];
                                target.Static.SetStatics();
                            }), DispatcherPriority.ContextIdle);
                            // The log reads the counts from examRetData, because the assignments
                            // to target.Static above are still queued and may not have run yet.
                            LogHelper.Info(string.Format("结束评测题成功,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2} SubmitedCount:{3} CorrectCount:{4} MemberJoin:{5}",
                                target.PaperId,
                                target.TopicId,
                                target.TopicNumber,
                                examRetData["submits"],
                                examRetData["corrects"],
                                examRetData["participates"]));
                        }
                        //获取课中做题,口语的准确率等信息
                        HttpRequest.getTopicCourseResult(examination.PaperId, examination.TopicId, examination, errMsg =>
                        {
                            // This log runs only when fetching the course result fails, and
                            // records the statistics as they stand at that moment.
                            LogHelper.Info(string.Format("课中作业获取结果数据错误,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2} MemberJoin:{3} UnSubmitCount:{4} SubmitedCount:{5}",
                                examination.PaperId,
                                examination.TopicId,
                                examination.TopicNumber,
                                examination.Static.MemberJoin,
                                examination.Static.UnSubmitCount,
                                examination.Static.SubmitedCount));
                            MainViewModel.GetInstance().ShowAlert(errMsg);
                        });
                        // MemberOnline is refreshed from CommunicateViewModel's current count
                        // before the statistics are recomputed. Any exception is logged and
                        // swallowed, so onStopSucc is still invoked.
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                examination.Static.MemberOnline = CommunicateViewModel.GetInstance().OnlineStudentCount;
                                examination.Static.SetStatics();
                                this.NotifyOfPropertyChange(() => examination.Static.AnswersheetStaticsItems);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Info("课中作业/口语评测结果解析失败：" + ex.Message);
                            }
                            onStopSucc.Invoke();
                        }), DispatcherPriority.ContextIdle);
                    }, errMsg =>
                    {
                        LogHelper.Info(string.Format("结束评测题失败,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2}，错误信息：{3}",
                            target.PaperId,
                            target.TopicId,
                            target.TopicNumber,
                            errMsg));
                        MainViewModel.GetInstance().ShowAlert(errMsg);
                    });
                    break;
                case 1:
                    // For oral questions the current online student count is sent, not the
                    // Static.MemberOnline value used in the evaluation branch.
                    HttpRequest.stopSubmitAnswer(target.PaperId, target.TopicId, CommunicateViewModel.GetInstance().OnlineStudentCount, (dynamic oralRetData) =>
                    {
                        if (oralRetData != null)
                        {
                            // The sequence returned by getOralResult is copied into a new
                            // ObservableCollection that replaces OralScores. This assignment
                            // happens in the callback itself, not on the dispatcher.
                            target.Static.OralScores = new ObservableCollection<OralScore>(
                                HttpRequest.getOralResult(target.PaperId, target.TopicId, target, errMsg =>
                                {
                                    MainViewModel.GetInstance().ShowAlert(errMsg);
                                })
                             );
                            // Unlike the evaluation branch, onStopSucc runs here only when the
                            // stop reply is not null.
                            DispatcherManager.BeginInvoke((Action)(() =>
                            {
                                target.Static.MemberOnline = CommunicateViewModel.GetInstance().OnlineStudentCount;
                                target.Static.SetStatics();
                                // This log sits inside the dispatcher block, so it reports the
                                // counts after SetStatics has run.
                                LogHelper.Info(string.Format("结束评测题成功,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2} SubmitedCount:{3} MemberJoin:{4}",
                                    target.PaperId,
                                    target.TopicId,
                                    target.TopicNumber,
                                    target.Static.SubmitedCount,
                                    target.Static.MemberJoin));
                                onStopSucc.Invoke();
                            }), DispatcherPriority.ContextIdle);
                        }
                    }, errMsg =>
                    {
                        LogHelper.Info(string.Format("结束口语题失败,题目信息:PaperId:{0} TopicId:{1} TopicNumber:{2}，错误信息：{3}",
                            target.PaperId,
                            target.TopicId,
                            target.TopicNumber,
                            errMsg));
                        MainViewModel.GetInstance().ShowAlert(errMsg);
                    });
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Gathers questions whose status is "ing" from the oral list, the examination list and
        /// Const.ExaminationPublishedList, then marks all of them End. Published entries are
        /// matched through the status of BaseInfo.ToClassQuestion().
        /// </summary>
        public void UpdatePublishedExamStatus()
        {
            List<ClassQuestion> results = new List<ClassQuestion>();
            results.AddRange(ExamViewModel.GetInstance().OralList.Where(w => w.PublishStatus == ExamPublishStatus.ing).ToList());
            results.AddRange(ExamViewModel.GetInstance().ExaminationList.Where(w => w.PublishStatus == ExamPublishStatus.ing).ToList());
            results.AddRange(Const.ExaminationPublishedList.Where(w => w.BaseInfo.ToClassQuestion().PublishStatus == ExamPublishStatus.ing).Select(s => s.BaseInfo.ToClassQuestion()).ToList());
            results.ForEach(p => { p.PublishStatus = ExamPublishStatus.End; });
        }

        public System.Action<List<OralParagraph>> GenerateOralAssessmentContent;

        #region 操作状态 
        /// <summary>
        /// Reads and writes the dialog's question directly. An unchanged value returns early, so no
        /// notification is raised.
        /// </summary>
        public ExamPublishStatus PublishStatus
        {
            get { return ExamInfoDialogViewModel.GetInstance().examination.PublishStatus; }
            set
            {
                if (PublishStatus == value)
                {
                    return;
                }
                ExamInfoDialogViewModel.GetInstance().examination.PublishStatus = value;
                NotifyOfPropertyChange(() => PublishStatus);
                OnPropertyChanged("PublishStatus");
            }
        }
        #endregion


        #region 是否校对
        /// <summary>
        /// Category 1 questions always report false. Only category 0 questions store the value,
        /// through ToExamination().
        /// </summary>
        public bool IsSubject
        {
            get
            {
                if (ExamCategory == 1) return false;
                return ExamInfoDialogViewModel.GetInstance().examination.ToExamination().IsSubject;
            }
            set
            {
                if (IsSubject == value)
                {
                    return;
                }
                // For other categories the value is not stored, but the notifications below still
                // fire.
                if (ExamCategory == 0)
                {
                    ExamInfoDialogViewModel.GetInstance().examination.ToExamination().IsSubject = value;
                }

                NotifyOfPropertyChange(() => IsSubject);
                OnPropertyChanged("IsSubject");
            }
        }
        #endregion

        #region 打开预览
        public void OpenExamPreview()
        {
            MainViewModel.GetInstance().OpenExamPreview(ExamInfoDialogViewModel.GetInstance().examination);
        }
        #endregion
        #region 音频播放

        /// <summary>
        /// For category 1 this is the oral question's AudioStatus converted to int; for other
        /// categories it is 0. The cast requires a category 1 examination to be an OralQuestion.
        /// </summary>
        public int PlayerStatus
        {
            get
            {
                int value = 0;
                if (ExamInfoDialogViewModel.GetInstance().examination.ExamCategory == 1)
                {
                    value = (int)((OralQuestion)ExamInfoDialogViewModel.GetInstance().examination).AudioStatus;
                }
                return value;
            }
        }


        /// <summary>
        /// source is used dynamically and must expose AudioSource and AudioStatus. The item's own
        /// status decides the action: idle plays, PlayingDown pauses and PausePlaying resumes. Any
        /// other status does nothing, but the refresh at the end still runs.
        /// </summary>
        public void PlayAudio(object source)
        {
            // Playback is refused while the media tool is shown with a file that is not audio.
            if (MediaPlayerViewModel.GetInstance().MediaToolDisplay && PocketPlayerManager.File.Type != (long)PocketPlayMediaType.Audio)
            {
                MainViewModel.GetInstance().ShowAlert("请先关闭正在播放的多媒体音频");
                return;
            }
            if (string.IsNullOrEmpty(((dynamic)source).AudioSource))
            {
                MainViewModel.GetInstance().ShowAlert("该学生录音文件生成异常，换一个学生播放吧~");
                return;
            }
            MediaPlayerStatus AudioStatus = (MediaPlayerStatus)((dynamic)source).AudioStatus;
            switch (AudioStatus)
            {
                case MediaPlayerStatus.ReadyNoPlaying:
                    // Only one recording may play at a time, so a new one is refused while the
                    // helper is in a playing status.
                    if (MediaPlayerHelper.IsPalyingStatus(MediaPlayerHelper.Status))
                    {
                        MainViewModel.GetInstance().ShowAlert("已有音频正在播放，请播放完成或暂停后切换播放");
                        return;
                    }
                    LogHelper.Info("媒体播放：播放音频" + ((dynamic)source).AudioSource);
                    // When the helper is paused on a different file, it is closed first and the
                    // new play is chained through OnClose. OnClose clears itself after playing, so
                    // a later close does not replay this source.
                    if (!MediaPlayerHelper.CheckFileIsPlaying(((dynamic)source).AudioSource) && MediaPlayerHelper.Status == MediaPlayerStatus.PausePlaying)
                    {
                        MediaPlayerHelper.Close();
                        MediaPlayerHelper.OnClose = () =>
                        {
                            DispatcherManager.BeginInvoke((Action)(() =>
                            {
                                MediaPlayerHelper.Play((dynamic)source);
                                MediaPlayerHelper.OnClose = null;
                            }), DispatcherPriority.ContextIdle);
                        };
                        OnPlayingClose();
                    }
                    else
                    {
                        // Otherwise play is queued directly at ContextIdle.
                        DispatcherManager.BeginInvoke((Action)(() =>
                        {
                            MediaPlayerHelper.Play((dynamic)source);
                        }), DispatcherPriority.ContextIdle);
                    }
                    break;
                case MediaPlayerStatus.PlayingDown:
                    LogHelper.Info("媒体播放：暂停播放音频");
                    MediaPlayerHelper.Pause();
                    break;
                case MediaPlayerStatus.PausePlaying:
                    LogHelper.Info("媒体播放：恢复播放音频");
                    MediaPlayerHelper.Resume();
                    break;
            }
            NotifyOfPropertyChange(() => PlayerStatus);//这个通知就是刷新使用
            ExamInfoDialogViewModel.GetInstance().NotifyChange();
        }

        /// <summary>
        /// The reset of playlist and helper state is queued, while OnClose is executed immediately.
        /// In PlayAudio, that OnClose queues its Play at the same ContextIdle priority.
        /// </summary>
        public void OnPlayingClose()
        {
            LogHelper.Info("媒体播放：结束播放音频");
            DispatcherManager.BeginInvoke((Action)(() =>
            {
                MediaPlayerHelper.PlayList.Where(w => w.AudioStatus != MediaPlayerStatus.ReadyNoPlaying).ToList().ForEach(p => p.AudioStatus = MediaPlayerStatus.ReadyNoPlaying);
                MediaPlayerHelper.Status = MediaPlayerStatus.ReadyNoPlaying;
                MediaPlayerHelper.FileName = "";
                MediaPlayerHelper.RefData = null;
                NotifyOfPropertyChange(() => PlayerStatus);//这个通知就是刷新使用
                ExamInfoDialogViewModel.GetInstance().NotifyChange();
            }), DispatcherPriority.ContextIdle);
            MediaPlayerHelper.OnClose.Execute();
        }
        #endregion

        private string _ExamRemainTimeStr = null;
        public string ExamRemainTimeStr
        {
            get
            {
                return _ExamRemainTimeStr;
            }
            set
            {
                if (string.Equals(_ExamRemainTimeStr, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ExamRemainTimeStr = value;
                OnPropertyChanged("ExamRemainTimeStr");
            }
        }


        private int _TotalTime = 0;
        public int TotalTime
        {
            get
            {
                return _TotalTime;
            }
            set
            {
                if (_TotalTime == value)
                {
                    return;
                }
                _TotalTime = value;
                OnPropertyChanged("TotalTime");
            }
        }

        /// <summary>
        /// Default grey; ExamRemainTime switches this between grey and red.
        /// </summary>
        private string _ExTimeColor = "#FF555555";

        public string ExTimeColor
        {
            get
            {
                return _ExTimeColor;
            }
            set
            {
                if (string.Equals(_ExTimeColor, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ExTimeColor = value;
                OnPropertyChanged("ExTimeColor");
            }
        }
        private int _ExamRemainTime = 0;
        /// <summary>
        /// Value is in seconds. It shows red only when 0 &lt; value &lt; TotalTime / 6, computed in
        /// double. For example, with TotalTime 100 the threshold is 16.67, so 16 is red and 17 is
        /// grey. Every other value takes the else branch and turns grey.
        /// </summary>
        public int ExamRemainTime
        {
            get
            {
                return _ExamRemainTime;
            }
            set
            {
                if (_ExamRemainTime == value)
                {
                    return;
                }
                _ExamRemainTime = value;
                OnPropertyChanged("ExamRemainTime");
                if (_ExamRemainTime == 0)
                {
                    ExTimeColor = "#FF555555";//结束时间为0，字体改成黑色
                }
                if (value < TotalTime * 1d / 6 && value > 0)
                {
                    ExTimeColor = "#FFF04864";//改变时间颜色红色
                }
                else
                {
                    ExTimeColor = "#FF555555";//改变时间颜色
                }
                NotifyOfPropertyChange(() => ExTimeColor);//这个通知就是刷新使用
                // Hours appear only when non-zero: 3725 gives "01:02:05" and 125 gives "02:05".
                // TimeSpan.Hours excludes whole days, so values of one day or more drop the day
                // part.
                TimeSpan timespan = TimeSpan.FromSeconds(ExamRemainTime);
                string pr = string.Empty;
                if (timespan.Hours != 0)
                {
                    pr = $"{timespan.Hours.ToString().PadLeft(2, '0')}:";
                }
                ExamRemainTimeStr = pr + $"{timespan.Minutes.ToString().PadLeft(2, '0')}:{timespan.Seconds.ToString().PadLeft(2, '0')}";
                NotifyOfPropertyChange(() => ExamRemainTime);
                NotifyOfPropertyChange(() => ExamRemainTimeStr);
            }
        }

        /// <summary>
        /// Shows the dialog through the window manager and raises it to the front. For oral
        /// questions the oral statistics panel is shown unless the question is Closed.
        /// </summary>
        public void ShowStatics()
        {
            MainViewModel.GetInstance().windowManager.ShowWindow(ExamInfoDialogViewModel.GetInstance());
            ExamInfoDialogView.GetInstance().Topmost = true;
            ExamInfoDialogView.GetInstance().Topmost = false;
            if (examination.ExamCategory == 1)
            {
                ExamInfoDialogViewModel.GetInstance().OralExamStaticVisible = true;
                if (examination.PublishStatus == ExamPublishStatus.Closed)
                {
                    ExamInfoDialogViewModel.GetInstance().OralExamStaticVisible = false;
                }
            }
        }

        /// <summary>
        /// Refreshes every property that reads through the dialog's examination. Call it after that
        /// question changes, because these properties keep no backing fields.
        /// </summary>
        public void NotifyChange()
        {
            NotifyOfPropertyChange(() => examination);
            NotifyOfPropertyChange(() => PlayerStatus);
            NotifyOfPropertyChange(() => ExamCategory);
            NotifyOfPropertyChange(() => PublishStatus);
            NotifyOfPropertyChange(() => IsSubject);
        }
    }
}
