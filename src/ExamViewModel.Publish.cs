/*
 * Publishes a question from the exam list to students and then tracks it while it runs.
 * ExamPublish runs the guard checks and picks a route: a confirm prompt for subjective questions,
 * or a time-setting dialog for objective and oral ones. Either route ends in ExecExamPublish,
 * which sends the question to the server on a background task and, on success, updates the
 * whiteboard, the shared Const.ExaminationPublishedList and the question status on the UI
 * dispatcher. For timed questions, SetExamTimer then starts a one-second countdown on the
 * ExamInfoViewModel singleton and a three-second polling loop that runs while the question stays
 * Published.
 */
using System;
using System.Windows;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Web;
using System.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 学生举比列表ViewModel
    /// </summary>
    public partial class ExamViewModel : Screen
    {
        /// <summary>
        /// The guards run in a fixed order and each one returns early. A second click on an already
        /// published question does nothing, and a question is never sent while any entry in
        /// Const.ExaminationPublishedList is still Published.
        /// </summary>
        public void ExamPublish(ClassQuestion examination)
        {
            if (examination.PublishStatus == ExamPublishStatus.Published)
            {
                return;
            }
            // An oral question cannot be published while the multi-connect session is open. Common
            // questions are not affected by this check.
            if (MultiConnectViewModel.GetInstance().IsOpen && examination.ExamCategory==(int)ExamCategory.Oral)
            {
                MainViewModel.GetInstance().ShowAlert("当前版本不支持同时连麦与口语评测");
                return;
            }
            // A Common-category question is assumed to be an Examination, so the cast would throw
            // for any other type. A question with no ContentImg is rejected with an alert.
            if (examination.ExamCategory==(int)ExamCategory.Common&&((Examination)examination).ContentImg == null)
            {
                MainViewModel.GetInstance().ShowAlert("发布失败，题目不存在！");
                return;
            }
            //如果已有题目正在作答，禁止发题
            if (Const.ExaminationPublishedList.Where(w => w.BaseInfo.ToClassQuestion().PublishStatus == ExamPublishStatus.Published).Count() > 0)
            {
                MainViewModel.GetInstance().ShowAlert("已有题目作答中");
                return;
            }


            // Takes the first package whose PaperId matches the question. Its PaperId and
            // PaperName are later sent in the publish request.
            ExamPackage package = PackageList.Where(w => w.PaperId == examination.PaperId).FirstOrDefault();
            // Subjective common questions go through a plain confirm and keep the default
            // totalTime of 0. Objective common questions and oral questions go through the time
            // dialog. Objective questions also record a publish count. Any other category is
            // ignored.
            switch (examination.ExamCategory)
            {
                case (int)ExamCategory.Common:
                    if (((Examination)examination).IsSubject)
                    {
                        //主观题时不需要计时
                        MainViewModel.GetInstance().ShowConfirm("确认要发布吗？", () =>
                        {
                            ExecExamPublish(package, examination);
                        }, null, "当前题型非选择题，发布后仅展示题面及答案信息，学生无法作答。", 500);
                    }
                    else
                    {
                        //选择题
                        OpenPublishTimeSettingWindow(package, examination);
                        ///计算课件作业使用
                        UserActionManager.ExamPublishCount(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);
                    }
                    break;
                case (int)ExamCategory.Oral:
                    OpenPublishTimeSettingWindow(package, examination);
                    break;
                default:
                    break;
            }


        }


        public void OpenPublishTimeSettingWindow(ExamPackage package, ClassQuestion examination)
        {
            // The dialog shows only an OK button labelled for publishing. The height depends on
            // the category: common questions use 140 and oral questions use 190, since the oral
            // dialog has more to show.
            MessageBoxInfo info = new MessageBoxInfo() { Opcity = 0, Width = 382, Height = 190, OkText = "发布" };
            switch (examination.ExamCategory)
            {
                case (int)ExamCategory.Common:
                    info.MessageType = MessageType.ExamPublish;
                    info.Height = 140;
                    break;
                case (int)ExamCategory.Oral:
                    info.MessageType = MessageType.OralExamPublish;
                    info.Height = 190;
                    break;
                default:
                    break;
            }
            MessageViewModel message = new MessageViewModel(info);
            message.OkEvent = () =>
            {
                // The dialog value is converted to seconds. When TimeType is 0 it is read as
                // minutes, so "5" becomes 300. Any other TimeType uses the value as seconds.
                int totalTime = message.TimeType == 0 ? message.ExamTotalTime.ToInt32() * 60 : message.ExamTotalTime.ToInt32();
                ExecExamPublish(package, examination, totalTime);
            };

            // Nothing is sent to the server until the user presses OK, because the publish call
            // lives in OkEvent.
            MainViewModel.GetInstance().ShowExamConfirm(message);
        }



        /// <summary>
        /// Keeps exactly one question highlighted within its own list. For categories other than
        /// Common or Oral, no list is cleared and only the given question is marked.
        /// </summary>
        public void SelectExam(ClassQuestion examination)
        {
            switch (examination.ExamCategory)
            {
                case (int)ExamCategory.Common:
                    foreach (Examination item in ExaminationList)
                    {
                        item.IsSelected = false;
                    }
                    break;
                case (int)ExamCategory.Oral:
                    foreach (OralQuestion item in OralList)
                    {
                        item.IsSelected = false;
                    }
                    break;
                default:
                    break;
            }
            examination.IsSelected = true;
        }


        public void ExecExamPublish(ExamPackage package, ClassQuestion examination, int totalTime = 0)
        {
            SelectExam(examination);
            // Oral questions and objective common questions take the timed path. Because of
            // short-circuit evaluation, the Examination cast only runs for non-oral questions.
            if (examination.ExamCategory==(int)ExamCategory.Oral || !((Examination)examination).IsSubject)
            {

                //选择题或口语评测            
                Task.Run(() =>
                {
                    LogHelper.Info("开始发题");
                    // The request carries the current online student count and the total time in
                    // seconds. The false flag marks the question as not subjective, while the
                    // subjective branch below passes true.
                    HttpRequest.pushTopic(package.PaperId, examination.TopicId, CommunicateViewModel.GetInstance().OnlineStudentCount, totalTime, package.PaperName, examination.TopicNumber, false,()=> {
                        LogHelper.Info("开始发题 请求成功");
                        DispatcherManager.BeginInvoke(() =>
                        {
                            LogHelper.Info("开始发题 开始添加白板");
                            WhiteBoardListViewModel.GetInstance().AddExamItem(examination, package);
                            LogHelper.Info("开始发题 添加白板完成");
                            // This finds the tab that AddExamItem just created. The Contains check
                            // keeps the shared list free of duplicates. Setting the tab's question
                            // to Published is what the "already answering" guard in ExamPublish
                            // counts.
                            var publishedTab = WhiteBoardListViewModel.GetInstance().tabList.FindExamPage(examination);
                            if (publishedTab != null)
                            {
                                if (!Const.ExaminationPublishedList.Contains(publishedTab)) Const.ExaminationPublishedList.Add(publishedTab);
                                publishedTab.BaseInfo.ToClassQuestion().PublishStatus = ExamPublishStatus.Published;
                            }
                            LogHelper.Info("开始发题 更新状态");
                            //正在发题的题目
                            if (examination.PublishStatus != ExamPublishStatus.Subject)
                            {
                                examination.PublishStatus = ExamPublishStatus.Published;
                            }
                            LogHelper.Info("开始发题 更新状态完成");
                            //更新考试状态统计
                            ExamInfoDialogViewModel.GetInstance().UpdateExamStatics(examination);

                            LogHelper.Info($"IM操作：教师发题 题包Id:{package.PaperId} 题目Id:{examination.TopicId} 题目类型：{examination.ExamCategory} 总答题时间:{totalTime}");

                            //设置题目发布状态，发布Im消息
                            IMManager.SendingStudentQuestion(totalTime, package.PaperId, examination.TopicId, examination.ExamCategory);
                            LogHelper.Info("开始发题 发送im消息成功");
                            // Both values start at totalTime before the timer starts, because each
                            // tick decrements ExamRemainTime. With totalTime 0, the first tick
                            // sees 0 and finishes the exam.
                            ExamInfoViewModel.GetInstance().ExamRemainTime = totalTime;
                            ExamInfoViewModel.GetInstance().TotalTime = totalTime;
                            SetExamTimer(examination);
                            LogHelper.Info("开始发题 设置计时器");

                        });
                    }, (errMsg) => {
                        // In both branches the server's errorInfo text is shown as an alert. The
                        // 7504 case is only marked by its comment.
                        if (errMsg["errorCode"].Equals("7504")) {
                            //题目正在作答中
                            MainViewModel.GetInstance().ShowAlert(errMsg["errorInfo"]);
                        }
                        else
                        {
                            MainViewModel.GetInstance().ShowAlert(errMsg["errorInfo"]);
                        }
                        
                    });

                });
            }
            else
            {
                //发布主观题                
                Task.Run(() =>
                {
                    // A subjective question is pushed with time 0 and the subjective flag set. No
                    // IM message, countdown or polling loop is started. The status is set to
                    // Subject rather than Published.
                    HttpRequest.pushTopic(package.PaperId, examination.TopicId, CommunicateViewModel.GetInstance().OnlineStudentCount, 0, package.PaperName, examination.TopicNumber,true, () => {
                        LogHelper.Info($"IM操作：教师发布主观题");
                        DispatcherManager.BeginInvoke(() =>
                        {
                            WhiteBoardListViewModel.GetInstance().AddExamItem((Examination)examination, package);
                            var subjectTab = WhiteBoardListViewModel.GetInstance().tabList.FindExamPage(examination);
                            if (subjectTab != null && !Const.ExaminationPublishedList.Contains(subjectTab)) Const.ExaminationPublishedList.Add(subjectTab);
                            if (examination.PublishStatus != ExamPublishStatus.Subject)
                            {
                                examination.PublishStatus = ExamPublishStatus.Subject;
                            }
                        });
                    },(errMsg) => {
                        // Error 7509 passes the conflicting serialNumber to StopTopicAnswer, which
                        // lets the teacher stop the earlier question. Any other error only shows
                        // its text.
                        if (errMsg["errorCode"].Equals("7509"))
                        {
                            //存在已经发布的主观题，需弹窗提示是否停止之前题目继续发布
                            MainViewModel.GetInstance().StopTopicAnswer(errMsg["serialNumber"], errMsg["errorInfo"]);
                        }
                        else
                        {
                            MainViewModel.GetInstance().ShowAlert(errMsg["errorInfo"]);
                        }
                        
                    });                    
                });
            }
        }


        /// <summary>
        /// Starts two independent activities for one question: a per-second countdown and a
        /// results-polling loop. Each is created fresh on every call.
        /// </summary>
        public void SetExamTimer(ClassQuestion examination)
        {
            // System.Timers.Timer raises Elapsed on thread-pool threads, so the countdown does not
            // run on the UI thread.
            System.Timers.Timer examTimer = new System.Timers.Timer(1000);//1000ms
            examTimer.Elapsed += (sender, e) =>
            {
                try
                {
                    // With totalTime 60, ticks 1 to 60 bring the value down to 0, and tick 61
                    // stops the timer and calls FinishExam. The local variable is set to null
                    // after Stop, and the lambda has already captured it.
                    if (ExamInfoViewModel.GetInstance().ExamRemainTime <= 0)
                    {
                        LogHelper.Info($"答题倒计时结束，执行关闭题目流程,题目信息:PaperId:{examination.PaperId} TopicId:{examination.TopicId} TopicNumber:{examination.TopicNumber}");
                        //时间到了
                        examTimer.Enabled = false;
                        examTimer.Stop();
                        examTimer = null;
                        ExamInfoViewModel.GetInstance().FinishExam(examination);
                        return;
                    }
                    ExamInfoViewModel.GetInstance().ExamRemainTime -= 1;
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"测试题计时器发生错误SetExamTimer->Exception:{ex.ToString()}");
                }

            };
            // Setting Enabled to true starts the timer. Until this point, no ticks fire.
            examTimer.Enabled = true;
            Task.Run(() =>
            {
                // The first fetch happens immediately. The loop is re-checked after each
                // three-second sleep and ends once the question's PublishStatus is anything other
                // than Published.
                while (examination.PublishStatus == ExamPublishStatus.Published)
                {
                    try
                    {
                        // For oral questions, the latest scores are fetched and then applied on
                        // the UI thread.
                        if (examination.ExamCategory == (int)ExamCategory.Oral)
                        {
                            //口语评测
                            var scores = HttpRequest.getOralResult(examination.PaperId, examination.TopicId, examination, errMsg => {
                                LogHelper.Error($"口语评测获取结果数据错误,题目信息:PaperId:{examination.PaperId} TopicId:{examination.TopicId} TopicNumber:{examination.TopicNumber} MemberJoin:{examination.Static.MemberJoin} UnSubmitCount:{examination.Static.UnSubmitCount} SubmitedCount:{examination.Static.SubmitedCount} 错误信息:{errMsg}");
                            });

                            DispatcherManager.BeginInvoke(() =>
                            {
                                // If the media player's reference data is an OralScore, its
                                // playback status is copied onto the matching score in the new
                                // results. This stops a refresh from losing the audio state shown
                                // on the student's avatar.
                                if (CaltaTo.BLL.MediaPlayerHelper.RefData != null && CaltaTo.BLL.MediaPlayerHelper.RefData.GetType().Name == "OralScore")
                                {
                                    //口语评测人头像状态
                                    var item = scores.Where(w => w.TopicId == CaltaTo.BLL.MediaPlayerHelper.RefData.TopicId).FirstOrDefault();
                                    if (item != null)
                                        item.AudioStatus = CaltaTo.BLL.MediaPlayerHelper.Status;
                                }
                                examination.Static.OralScores.Update(scores);
                                LogHelper.Info($"口语评测获取结果数据,排行信息:{scores.Count}");
                            });
                        }
                        else
                        {
                            //默认从接口获取
                            if (!ConfigHelper.GetAppConfig("IsUseIMStatics").ToBool())
                            {
                                HttpRequest.getTopicCourseResult(examination.PaperId, examination.TopicId, examination, (errMsg) => {
                                    LogHelper.Info($"课中作业获取结果数据错误,题目信息:PaperId:{examination.PaperId} TopicId:{examination.TopicId} TopicNumber:{examination.TopicNumber} MemberJoin:{examination.Static.MemberJoin} UnSubmitCount:{examination.Static.UnSubmitCount} SubmitedCount:{examination.Static.SubmitedCount}");
                                    MainViewModel.GetInstance().ShowAlert(errMsg);
                                });
                            }
                        }


                        // This runs on every pass for both categories. It refreshes the online
                        // member count, rebuilds the statistics and raises a change notification
                        // for the answer-sheet items. Parse errors are only logged.
                        DispatcherManager.BeginInvoke(() =>
                        {
                            try
                            {
                                //考试成功后开始接收统计信息
                                examination.Static.MemberOnline = CommunicateViewModel.GetInstance().OnlineStudentCount;
                                examination.Static.SetStatics();
                                NotifyOfPropertyChange(() => examination.Static.AnswersheetStaticsItems);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Info("课中作业/口语评测结果解析失败：" + ex.Message);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error($"口语评测获取结果数据异常SetExamTimer->Exception:{ex.ToString()}");
                    }
                    // Waits three seconds between polls. This sleep blocks the worker thread, not
                    // the UI thread.
                    Thread.Sleep(3000);
                }
            });
        }

        /// <summary>
        /// 接收学生加入作答
        /// </summary>
        public void OnStudentJoinQuestion()
        {
            // Passes the join event to the shared statistics handler under the "Join" key, with no
            // message data.
            OnReciveExamStatics("Join", null);
        }

        /// <summary>
        /// 接收学生提交状态
        /// </summary>
        public void OnGetStudentAnswer(dynamic msgData)
        {
            // Passes the raw dynamic message to the shared statistics handler under the "Submit"
            // key.
            OnReciveExamStatics("Submit", msgData);
        }
    }
}
