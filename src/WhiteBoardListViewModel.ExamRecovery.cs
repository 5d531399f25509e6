/*
 * Rebuilds the classroom exercise tabs when a session is restored. RecoverExamTab walks the
 * dynamic quiz list in Const.QuizList and turns each entry into an Examination (examCategory 0) or
 * an OralQuestion (examCategory 1), with its publish status and statistics. It then finds the
 * topic's whiteboard page in recoverData and renames and retypes the matching board from
 * WhiteboardManager.AllBoards. Each matched board is wrapped in a TabPage and recorded in
 * Const.ExaminationPublishedList. Visible tabs are also added to tabList on the dispatcher, which
 * selects them, refreshes statistics and restarts the countdown for exams still running.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public partial class WhiteBoardListViewModel : Screen
    {
        /// <summary>
        /// 恢复课堂练习tab
        /// </summary>
        public void RecoverExamTab()
        {

            // Everything sits in one try, so a bad entry stops recovery of the remaining items,
            // while tabs already recorded stay.
            try
            {


                // Only Examination or Oral boards can host a recovered question; this list
                // supplies the existence check and the Hidden flag.
                var relatedWhiteboardList = RoomInfo.WhiteboardList.Where(w => w.Type == WhiteboardType.Examination || w.Type == WhiteboardType.Oral).ToList();
                // Dynamic access resolves keys and casts at run time, so a missing key or wrong
                // type throws into the catch.
                dynamic paperList = Const.QuizList;
                var topicList = new List<OralQuestion>();
                // Oral topic numbers come only from the first oral package; with no package
                // topicList stays empty and oral questions keep their default TopicNumber.
                if (ExamViewModel.GetInstance().OralPackageList.Count != 0)
                {
                    topicList = ExamViewModel.GetInstance().GetOralTopicList(ExamViewModel.GetInstance().OralPackageList[0].PaperId);
                }
                foreach (var item in paperList)
                {
                    // When examCategory is neither 0 nor 1 no case matches, and this fresh
                    // ClassQuestion is what the topic lookup below uses.
                    ClassQuestion question = new ClassQuestion();
                    switch ((int)item["examCategory"])
                    {
                        case 0:
                            Examination basicQuestion = new Examination();
                            basicQuestion.IsSelected = false;
                            basicQuestion.IsSubject = item["isSubject"];
                            basicQuestion.PaperId = item["paperId"];
                            basicQuestion.ContentImg = item["contentImg"];
                            basicQuestion.AnswerImg = item["answerImg"];
                            basicQuestion.AnalysisImg = item["analysisImg"];
                            basicQuestion.TopicId = item["topicId"];
                            basicQuestion.TopicNumber = (int)item["topicNumber"];
                            // Status "3" means Pushing and no statistics are read; otherwise 0
                            // gives Publishing and any other value, e.g. 2, gives PushFinished
                            // plus submits, participates and totalNum.
                            if (item["status"].ToString() == "3")
                            {
                                basicQuestion.PublishStatus = ExamPublishStatus.Pushing;
                            }
                            else
                            {
                                basicQuestion.PublishStatus = item["status"] == 0 ? ExamPublishStatus.Publishing : ExamPublishStatus.PushFinished;
                                ExamStatics basicStatics = new ExamStatics();
                                basicStatics.SubmitedCount = (int)item["submits"];
                                basicStatics.MemberJoin = (int)item["participates"];
                                basicStatics.MemberOnline = (int)item["totalNum"];
                                basicQuestion.Static = basicStatics;
                                basicQuestion.Static.SetStatics();
                                // Each element of standardAnswer is appended onto StandardAnswer
                                // in array order.
                                foreach (var standardAnswer in item["standardAnswer"])
                                {
                                    basicQuestion.StandardAnswer += standardAnswer;
                                }
                            }
                            question = basicQuestion;
                            break;
                        case 1:
                            {
                                OralQuestion oralQuestion = new OralQuestion();
                                oralQuestion.IsSelected = false;
                                oralQuestion.Text = item["text"];
                                oralQuestion.TextThubS = item["textThubS"];
                                oralQuestion.PaperId = item["paperId"];
                                oralQuestion.TextThubmL = item["textThubmL"];
                                oralQuestion.TextOriginalImg = item["textOriginalImg"];
                                oralQuestion.TopicId = item["topicId"];
                                oralQuestion.TextType = (int)item["textType"];
                                oralQuestion.StandardVideo = item["standardVideo"];
                                oralQuestion.OralType = (int)item["oralType"];
                                oralQuestion.TextThubM = item["textThubM"];
                                if (item["status"].ToString() == "3")
                                {
                                    oralQuestion.PublishStatus = ExamPublishStatus.Pushing;
                                }
                                else
                                {
                                    oralQuestion.PublishStatus = item["status"] == 0 ? ExamPublishStatus.Publishing : ExamPublishStatus.PushFinished;
                                    ExamStatics oralStatics = new ExamStatics();
                                    oralStatics.SubmitedCount = (int)item["submits"];
                                    oralStatics.MemberJoin = (int)item["participates"];
                                    oralStatics.MemberOnline = (int)item["totalNum"];
                                    oralQuestion.Static = oralStatics;
                                }
                                // The oral topic number is copied from the package topic with the
                                // same TopicId; without a match it stays unset.
                                var matchedTopic = topicList.Where(w => w.TopicId == oralQuestion.TopicId).FirstOrDefault();
                                if (matchedTopic != null)
                                {
                                    oralQuestion.TopicNumber = matchedTopic.TopicNumber;
                                }
                                question = oralQuestion;
                            }
                            break;

                    }
                    // recoverData links a question to the page it was published on by paperId and
                    // topicId; the first match wins and no match means no tab.
                    var topicData = recoverData.result.topics.Where(w => w.paperId == question.PaperId && w.topicId == question.TopicId).FirstOrDefault();
                    if (topicData != null)
                    {
                        var relatedWhiteboard = relatedWhiteboardList.Where(w => w.PageId == topicData.whiteBoardId).FirstOrDefault();
                        if (relatedWhiteboard != null)
                        {
                            //白板名字
                            string whiteboardName = question.GenerateTopicName(item["examCategory"] == 0 ? item["paperName"] : "");
                            // The name above passes paperName only for category 0 questions. The
                            // board placed in the tab comes from AllBoards, not RoomInfo; if
                            // AllBoards lacks the page, the next line dereferences null and ends
                            // recovery in the catch.
                            var relateWhiteBoard = WhiteboardManager.AllBoards.Where(w => w.PageId == topicData.whiteBoardId).FirstOrDefault();
                            relateWhiteBoard.Type = question.WhiteboardType;
                            relateWhiteBoard.Name = whiteboardName;
                            TabPage tab = new TabPage()
                            {
                                PageName = whiteboardName,
                                Whiteboard = relateWhiteBoard,
                                BaseInfo = question
                            };
                            // TimeStamp is multiplied by 1000, so a TimeStamp of 1700 gives a
                            // CreateTime of 1700000.
                            tab.CreateTime = tab.Whiteboard.TimeStamp * 1000;
                            // Every matched tab is recorded here, hidden or not; only visible ones
                            // reach tabList.
                            Const.ExaminationPublishedList.Add(tab);
                            if (!relatedWhiteboard.Hidden)
                            {
                                // UI collections change on the dispatcher thread. The queued
                                // lambda runs after this method moves on, so the surrounding catch
                                // does not cover its exceptions.
                                DispatcherManager.BeginInvoke(() =>
                                {
                                    tabList.Add(tab);
                                    // Each queued callback reapplies the first tab's style and
                                    // selects its own tab, so the last visible recovered tab ends
                                    // up selected.
                                    tabList[0].IsRightAngle = true;
                                    selectedItem = tab;
                                    SetTabWith();
                                    //添加课堂统计模块
                                    ExamInfoDialogViewModel.GetInstance().UpdateExamStatics(selectedItem.BaseInfo.ToClassQuestion());
                                    // Runs after the statistics dialog is updated for the newly
                                    // selected tab.
                                    SetCover();
                                    RightTabViewModel.GetInstance().ActiveContent = ExamViewModel.GetInstance();
                                    // Only status 0 (Publishing) exams have a running countdown to
                                    // restore.
                                    if (item["status"].ToString() == "0")
                                    {
                                        var examInfoVM = ExamInfoViewModel.GetInstance();
                                        examInfoVM.TotalTime = item["totalTimes"];
                                        // Remaining seconds are the minutes field, parsed as a
                                        // date and time, minus now; an end 90 seconds ahead gives
                                        // 90, and a past end gives a negative value.
                                        examInfoVM.ExamRemainTime = Convert.ToInt32((Convert.ToDateTime(item["minutes"]) - DateTime.Now).TotalSeconds);
                                        ExamViewModel.GetInstance().SetExamTimer(question);
                                    }
                                }, DispatcherPriority.Normal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown.
                LogHelper.Error("初始化题目失败：" + ex.Message);
            }
        }
    }
}
