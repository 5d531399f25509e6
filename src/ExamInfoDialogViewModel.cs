/*
 * Backs a dialog that shows statistics for one selected question: which students picked each
 * answer option and, for oral questions, a score ranking and one student's scoring detail.
 * UpdateExamStatics sets the selected question and has to run first, because the other methods
 * read examination's PaperId, TopicId and Static. Background tasks make the HTTP requests and pass
 * results back through DispatcherManager.BeginInvoke, so bound collections and properties change
 * on the UI thread. Callers share one instance through GetInstance. RankViewType switches the view
 * between the ranking list and a detail panel.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 试题信息面板
    /// </summary>
    public class ExamInfoDialogViewModel : Screen
    {
        private Answersheet _examsheetInfo;
        /// <summary>
        /// 试题信息
        /// </summary>
        public Answersheet ExamsheetInfo
        {
            get { return _examsheetInfo; }
            set
            {
                // Equals also covers null on either side, so assigning the same object again
                // raises no notification.
                if (Equals(_examsheetInfo, value))
                {
                    return;
                }
                _examsheetInfo = value;
                OnPropertyChanged("ExamsheetInfo");
            }
        }

        /// <summary>
        /// UpdateExamStatics sets this to false for unpublished or cancelled questions and leaves
        /// it unchanged for published ones.
        /// </summary>
        private bool _OralExamStaticVisible;
        public bool OralExamStaticVisible
        {
            get { return _OralExamStaticVisible; }
            set
            {
                if (_OralExamStaticVisible == value) return;
                _OralExamStaticVisible = value;
                OnPropertyChanged("OralExamStaticVisible");
            }
        }

        /// <summary>
        /// ViewOralDetail resets this to false, and it turns true once the detail content has been
        /// generated, either at once from known URLs or after the polling in
        /// RefreshOralResultDetail ends.
        /// </summary>
        private bool _IsHasOralResultDetail = false;
        /// <summary>
        /// 是否有口语作答详情（打分和录音等数据）
        /// </summary>
        public bool IsHasOralResultDetail
        {
            get { return _IsHasOralResultDetail; }
            set
            {
                if (_IsHasOralResultDetail == value) return;
                _IsHasOralResultDetail = value;
                OnPropertyChanged("IsHasOralResultDetail");
            }
        }

        private string _OralResultLoadingText;
        /// <summary>
        /// 口语作答内容加载提示
        /// </summary>
        public string OralResultLoadingText
        {
            get { return _OralResultLoadingText; }
            set
            {
                if (string.Equals(_OralResultLoadingText, value)) return;
                _OralResultLoadingText = value;
                OnPropertyChanged("OralResultLoadingText");
            }
        }

        /// <summary>
        /// ViewOralDetail sets this to 1, while UpdateExamStatics and BackToRankList set it back to
        /// 0.
        /// </summary>
        private int _RankViewType;
        /// <summary>
        /// 问题，选项统计的界面类型。0=统计列表，1=口语成绩详情
        /// </summary>
        public int RankViewType
        {
            get { return _RankViewType; }
            set
            {
                if (_RankViewType == value) return;
                _RankViewType = value;
                OnPropertyChanged("RankViewType");
            }
        }

        /// <summary>
        /// 分数等级 分数/10取整，95分及以上为10
        /// </summary>
        public int ScoreLevel
        {
            // Reads OralScore, so one must be assigned first. For example, 87 gives 8, and 96
            // first gives 9 from the division and is then raised to 10.
            get { int result = Convert.ToInt32(OralScore.Score) / 10; if (OralScore.Score >= 95) result = 10; return result; }
        }

        /// <summary>
        /// Starts as an empty ClassQuestion so bindings have an object to read before
        /// UpdateExamStatics assigns a real question.
        /// </summary>
        private ClassQuestion _examination = new ClassQuestion();
        /// <summary>
        /// 选择的题
        /// </summary>
        public ClassQuestion examination
        {
            get { return _examination; }
            set
            {
                if (Equals(_examination, value))
                {
                    return;
                }
                _examination = value;
                OnPropertyChanged("examination");
            }
        }

        private OralScore _OralScore;
        /// <summary>
        /// 口语问题的成绩
        /// </summary>
        public OralScore OralScore
        {
            get { return _OralScore; }
            set
            {
                if (Equals(_OralScore, value))
                {
                    return;
                }
                _OralScore = value;
                // ScoreLevel has no setter and is derived from OralScore, so its change is raised
                // here whenever a different score object is assigned.
                OnPropertyChanged("ScoreLevel");
                OnPropertyChanged("OralScore");
            }
        }

        //防词试题的已选人员信息列表刷新中
        private bool _IsRefreshingList = false;
        public bool IsRefreshingList
        {
            get { return _IsRefreshingList; }
            set
            {
                if (_IsRefreshingList == value)
                {
                    return;
                }
                _IsRefreshingList = value;
                OnPropertyChanged("IsRefreshingList");
            }
        }

        /// <summary>
        /// RefreshOralRank sets this to true at its start and clears it after a short timer.
        /// </summary>
        private bool _IsOralRankRefreshing = false;
        /// <summary>
        /// 口语作答排行统计刷新中
        /// </summary>
        public bool IsOralRankRefreshing
        {
            get { return _IsOralRankRefreshing; }
            set
            {
                if (_IsOralRankRefreshing == value)
                {
                    return;
                }
                _IsOralRankRefreshing = value;
                OnPropertyChanged("IsOralRankRefreshing");
            }
        }

        /// <summary>
        /// Public, so the field can also be read or replaced directly, bypassing GetInstance.
        /// </summary>
        public static ExamInfoDialogViewModel _instance = null;
        private static readonly object _Lock = new object();
        /// <summary>
        /// 试题界面实例
        /// </summary>
        public static ExamInfoDialogViewModel GetInstance()
        {
            if (_instance == null)
            {
                // The outer null check skips the lock once the instance exists, and the inner
                // check stops two threads that both saw null from each creating one.
                lock (_Lock)
                {
                    if (_instance == null)
                        _instance = new ExamInfoDialogViewModel();
                }
            }

            return _instance;
        }

        /// <summary>
        /// 查看选项元素的选择学生列表
        /// </summary>
        /// <param name="answersheetStaticsItem"></param>
        public void ViewSelectUserList(AnswersheetStaticsItem answersheetStaticsItem)
        {
            // Toggling and then refreshing means the list is re-requested both when it opens and
            // when it closes.
            answersheetStaticsItem.IsUserListVisible = !answersheetStaticsItem.IsUserListVisible;
            RefreshSelectUserList(answersheetStaticsItem);
        }

        /// <summary>
        /// 刷新选项元素的选择学生列表
        /// </summary>
        /// <param name="answersheetStaticsItem"></param>
        public void RefreshSelectUserList(AnswersheetStaticsItem answersheetStaticsItem)
        {
            Task.Run(() =>
            {
                // The item itself is passed along with the answer text, and the request results
                // arrive through the two callbacks rather than a return value.
                HttpRequest.getTopicStudentList(
                    examination.PaperId,
                    examination.TopicId,
                    answersheetStaticsItem.AnswerText,
                    answersheetStaticsItem,
                    (string json) =>
                    {
                        // SelectUserList is bound to the view, so it is cleared and filled on the
                        // dispatcher.
                        DispatcherManager.BeginInvoke(() =>
                        {
                            dynamic rdata = JsonConverter.Deserialize<dynamic>(json);
                            // An unparsable response adds no rows. The list is cleared before the
                            // rows are added.
                            if (rdata == null) return;
                            answersheetStaticsItem.SelectUserList.Clear();
                            // Expects the response shape result.studentList, where each entry
                            // supplies userId and userName for a Member.
                            foreach (var item in rdata["result"]["studentList"])
                            {
                                answersheetStaticsItem.SelectUserList.Add(new Member
                                {
                                    ID = item["userId"],
                                    Name = item["userName"]
                                });
                            }
                        }, DispatcherPriority.Normal);
                    }, (string errMsg) =>
                    {
                        // On error only an alert is shown, so the list keeps whatever rows it had
                        // before.
                        MainViewModel.GetInstance().ShowAlert(errMsg);
                    });
            });
        }

        /// <summary>
        /// 刷新口语作答排行统计
        /// </summary>
        public void RefreshOralRank()
        {
            IsOralRankRefreshing = true;
            string paperId = examination.PaperId;
            string topicId = examination.TopicId;
            // getOralResult returns its list directly, so the caller waits for the request. Errors
            // are only logged.
            List<OralScore> resultTop = HttpRequest.getOralResult(paperId, topicId, examination, (string errMsg) =>
            {
                LogHelper.Error(errMsg);
            });
            OralScoreExtend.Update(examination.Static.OralScores, resultTop);
            UpdateWindow();

            //更新口语提交人数和口语提交率
            examination.Static.NotifyOfPropertyChange(nameof(ExamStatics.MemberJoin));
            examination.Static.NotifyOfPropertyChange(nameof(ExamStatics.SubmitedCount));
            Console.WriteLine($"examination.Static.SubmitedCount：{examination.Static.SubmitedCount}");
            // For example, 40 joined and 30 submitted give 10 not submitted.
            examination.Static.UnSubmitCount = examination.Static.MemberJoin - examination.Static.SubmitedCount;
            Console.WriteLine($"examination.Static.UnSubmitCount{examination.Static.UnSubmitCount}");
            examination.Static.NotifyOfPropertyChange(nameof(ExamStatics.UnSubmitCount));
            // The zero check avoids dividing by zero when nobody has joined. With 30 of 40 the
            // rate is 0.75.
            var SubmitRate = examination.Static.MemberJoin == 0 ? 0 : examination.Static.SubmitedCount * 1.0 / examination.Static.MemberJoin;
            Console.WriteLine($"submitrate:{ SubmitRate}");
            // P0 formats the rate as a whole percentage in the current culture, so 0.75 becomes
            // roughly "75%".
            examination.Static.SubmitRateStr = string.Format("{0:P0}", SubmitRate);
            Console.WriteLine($"SubmitRateStr{examination.Static.SubmitRateStr}");
            examination.Static.NotifyOfPropertyChange(nameof(ExamStatics.SubmitRateStr));

            //界面展示刷新延时，避免一闪而过
            TimerHelper.SetTimeOut(1, () =>
            {
                IsOralRankRefreshing = false;
            });
        }

        /// <summary>
        /// 查看口语问题成绩的详情
        /// </summary>
        /// <param name="score"></param>
        public void ViewOralDetail(OralScore score)
        {
            // Switches to the detail panel and clears the detail flag, so the loading state shows
            // until content is ready.
            RankViewType = 1;
            IsHasOralResultDetail = false;
            OralScore = score;
            // The player's status is copied only when its current RefData is an OralScore for the
            // same user, paper and topic, so another student's playback does not show on this
            // score.
            score.AudioStatus = (MediaPlayerHelper.RefData != null
                                && MediaPlayerHelper.RefData.GetType().Name == "OralScore"
                                && MediaPlayerHelper.RefData.UserId == score.UserId
                                && MediaPlayerHelper.RefData.PaperId == score.PaperId
                                && MediaPlayerHelper.RefData.TopicId == score.TopicId)
                                ? MediaPlayerHelper.Status : MediaPlayerStatus.Empty;

            // If either URL is missing, the detail is polled in the background. Otherwise the
            // assessment content is built at once from the known evaluation URL.
            if (string.IsNullOrEmpty(score.EvaluationResultUrl) || string.IsNullOrEmpty(score.VoiceRecordUrl))
            {
                Task.Run(() =>
                {
                    RefreshOralResultDetail();
                });
            }
            else
            {
                IsHasOralResultDetail = true;
                // Casts the selected question to OralQuestion, so this branch requires an oral
                // question to be selected.
                ExamInfoDialogView.GetInstance().GenerateOralAssessmentContent(
                    OralAssessmentAnalyzer.GetParagraph(OralScore.EvaluationResultUrl, ((OralQuestion)examination).Text));
            }
        }

        /// <summary>
        /// 刷新同步界面数据
        /// </summary>
        public void UpdateWindow()
        {
            // Copies the live online count into the statistics and then asks ExamInfoViewModel to
            // refresh its bindings.
            examination.Static.MemberOnline = CommunicateViewModel.GetInstance().OnlineStudentCount;
            ExamInfoViewModel.GetInstance().NotifyChange();
        }

        /// <summary>
        /// 刷新口语作答内容
        /// </summary>
        public void RefreshOralResultDetail()
        {
            // Limits polling to 30 rounds with a one-second sleep each, so about 30 seconds at
            // most.
            int remainTime = 30;
            Task.Run(() =>
            {
                // Polling stops when both URLs are filled, when the rounds run out, or when the
                // error callback has set remainTime to 0.
                while (remainTime > 0 && (string.IsNullOrEmpty(OralScore.VoiceRecordUrl) || string.IsNullOrEmpty(OralScore.EvaluationResultUrl)))
                {
                    try
                    {
                        var tempResultDetail = HttpRequest.getOralResultDetail(examination.PaperId, examination.TopicId, OralScore.UserId, (string errMsg) =>
                        {
                            //break while
                            remainTime = 0;
                            LogHelper.Error(errMsg);
                        });
                        // The try block covers only the request call and queuing this update. The
                        // assignments run later on the dispatcher, outside it.
                        DispatcherManager.BeginInvoke(() =>
                        {
                            // The number of dots cycles from 0 to 3: remainTime 30 gives "加载中", 29
                            // gives one dot, 27 gives three, and 26 gives none again.
                            OralResultLoadingText = "加载中".PadRight(3 + (30 - remainTime) % 4, '.');
                            OralScore.AccuracyScore = tempResultDetail["accuracyScore"];
                            OralScore.FluencyScore = tempResultDetail["fluencyScore"];
                            OralScore.IntegrityScore = tempResultDetail["integrityScore"];
                            OralScore.StandardScore = tempResultDetail["standardScore"];
                            OralScore.VoiceRecordUrl = tempResultDetail["voiceRecordUrl"];
                            OralScore.EvaluationResultUrl = tempResultDetail["evaluationResultUrl"];
                            // An empty property name tells listeners that every property of the
                            // score changed.
                            OralScore.NotifyOfPropertyChange(string.Empty);
                        }, DispatcherPriority.Normal);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error($"RefreshOralResultDetail->Exception:{ex.ToString()}");
                    }

                    remainTime--;
                    Thread.Sleep(1000);
                }

                // Runs however the loop ended, including timeout or error, so the content is built
                // from whatever EvaluationResultUrl holds at that point.
                DispatcherManager.BeginInvoke(() =>
                {
                    ExamInfoDialogView.GetInstance().GenerateOralAssessmentContent(
                            OralAssessmentAnalyzer.GetParagraph(OralScore.EvaluationResultUrl, ((OralQuestion)examination).Text));
                    IsHasOralResultDetail = true;
                }, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// 选择试题统计列表中的一个试题进行试题统计
        /// </summary>
        /// <param name="exam">试题</param>
        public void UpdateExamStatics(ClassQuestion exam)
        {
            // Assigned first because NotifyChange, SetStatics and the switch below all read the
            // new question.
            examination = exam;

            //在线人数和提交人数数据由界面上的属性绑定直接取值
            //根据Topicid查询的统计列表无在线人数和提交人数数据，二者之和为0 
            //从PublishQuestion得到的参与人数有值，二者之和为参与人数

            ExamInfoViewModel.GetInstance().NotifyChange();
            RankViewType = 0;

            examination.Static.SetStatics();

            // UnPublish and Cancle hide the oral statistics. Published loads the ranking only when
            // none is loaded yet.
            switch (exam.PublishStatus)
            {
                case ExamPublishStatus.UnPublish:
                case ExamPublishStatus.Cancle:
                    OralExamStaticVisible = false;
                    break;
                case ExamPublishStatus.Published:
                    // The ranking is fetched only while OralScores is empty, so reselecting a
                    // question keeps its earlier ranking until RefreshOralRank is called.
                    if (examination.Static.OralScores.Count == 0 && examination.ExamCategory == 1)
                    {
                        //口语作答题默认加载排行统计
                        string paperId = examination.PaperId;
                        string topicId = examination.TopicId;
                        List<OralScore> resultTop = HttpRequest.getOralResult(paperId, topicId, examination, (string errMsg) =>
                        {
                            LogHelper.Error(errMsg);
                        });
                        OralScoreExtend.Update(examination.Static.OralScores, resultTop);
                    }
                    break;
                default:
                    break;
            }

            // For oral questions that are cancelled or unpublished, visibility is cleared again.
            // For published ones it keeps its earlier value.
            if (exam.ExamCategory == 1)
            {
                if (examination.PublishStatus == ExamPublishStatus.Cancle 
                    || examination.PublishStatus == ExamPublishStatus.UnPublish)
                {
                    OralExamStaticVisible = false;
                }
            }
            // Runs last so the online count and bindings reflect the statistics set above.
            UpdateWindow();
        }

        /// <summary>
        /// 返回口语问题统计排名列表
        /// </summary>
        public void BackToRankList()
        {
            // Only the view type changes, so OralScore keeps the last viewed detail.
            RankViewType = 0;
        }


        /// <summary>
        /// 通知请求播放口语作答语音
        /// </summary>
        /// <param name="source">OralScore</param>
        public void PlayAudio(dynamic source)
        {
            // The playback request is passed on unchanged to ExamInfoViewModel.
            ExamInfoViewModel.GetInstance().PlayAudio(source);
        }

        /// <summary>
        /// 强制刷新播放按钮状态
        /// </summary>
        public void NotifyChange()
        {
            // The property name comes from the expression's last member, AudioStatus, and is
            // raised on this view model rather than on the OralScore object.
            this.NotifyOfPropertyChange(() => OralScore.AudioStatus);
        }
    }
}
