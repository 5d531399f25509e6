/*
 * Restores multi-topic exam tabs from the server's publish records when the room reports published
 * selected topics. Each record's topic list becomes Examination objects, from which a tab is
 * generated and appended to RoomInfo.MultiExamHistory. A record still publishing is shown and
 * becomes the publishing tab of the shared exam control instance. Its timer then resumes with the
 * remaining seconds, or the exam is stopped if time has run out. A failed request shows an alert
 * asking the user to re-enter the room.
 */
using CaltaTo.Model;
using CaltaTo.BLL;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel : Stylet.Screen
    {
        // 恢复多题发布信息
        public void RecoverMultiSelectedExam()
        {
            // Skips the request entirely when the room has no published selected topics.
            if (!RoomInfo.HasPublishSelectedTopics)
            {
                return;
            }
            HttpRequest.getSelectedTopicRecords(retData =>
            {
                // 获取多题发布记录
                foreach (dynamic record in retData["result"]["records"])
                {
                    String serialNumber = record["serialNumber"];
                    ExamPublishStatus publishStatus = ExamCourseware.ExamPublishStatusCouvert((int)record["publishStatus"]);
                    // Topics keep the order in which the record lists them.
                    List<Examination> selTopicInfo = new List<Examination>();
                    foreach (dynamic item in record["topicInfos"])
                    {
                        Examination topic = new Examination
                        {
                            PageId = item["whiteboardId"],
                            PaperId = item["paperId"],
                            TopicId = item["topicId"],
                            H5imgstr = item["h5Url"],
                            TopicName = item["whiteboardName"]
                        };
                        selTopicInfo.Add(topic);
                    }

                    string examTypeName = ExamCourseware.ExamTypeNameConvert(record["type"]);

                    // 顺序
                    Examination selTopic = selTopicInfo.FirstOrDefault(w => w.TopicName.StartsWith(examTypeName));
                    // Stays 0 when no topic name starts with the type name; for example, the name
                    // "Quiz-3" with type name "Quiz" yields 3.
                    int topicIndex = 0;
                    if (selTopic != null)
                    {
                        topicIndex = selTopic.TopicName.Replace(examTypeName + "-", "").ToInt32();
                    }
                    TabPage tab = GenerateMultiExamCourseware(selTopicInfo, serialNumber, record["type"], topicIndex, publishStatus);
                    ExamCourseware courseware = tab.BaseInfo.ToExamCourseware();
                    // Publish time and limit are read from the record itself, because the timer
                    // below needs them.
                    courseware.PublishTime = Convert.ToInt64(record["publishTime"]);
                    courseware.LimitTime = record["limitTime"];

                    // Every record is added to history, whatever its status.
                    RoomInfo.MultiExamHistory.Add(tab);

                    switch (publishStatus)
                    {
                        case ExamPublishStatus.Publishing:
                            ShowMultiExamCourseware(tab);
                            // 发题任务存在时，发布考试
                            CommonExamControlViewModel.GetInstance().PublishingTab = tab;

                            // Computes publish time plus limit minus server time, in seconds, plus
                            // 2; for example, publish at 100 with limit 60 and server time 130
                            // gives 32.
                            long leftTime = ((TimeConversion.ToDateTime(courseware.PublishTime).AddSeconds(courseware.LimitTime) - TimeConversion.ToDateTime(HttpRequest.RetrieveTimestamp())).TotalSeconds).ToLong() + 2;
                            if (leftTime <= 0)
                            {
                                CommonExamControlViewModel.GetInstance().StopExam(false);
                                break;
                            }
                            else
                            {
                                // 恢复发题，继续计时
                                CommonExamControlViewModel.GetInstance().StartExamTimer(leftTime);
                                break;
                            }
                        // Records with this status stay in history without being shown or timed.
                        case ExamPublishStatus.PERIOD:
                            break;
                        default:
                            // Other statuses are only logged.
                            LogHelper.Error("恢复多题发题 错误状态" + publishStatus.ToString());
                            break;
                    }
                }
            }, errMsg =>
            {
                // The error message itself is not used.
                MainViewModel.GetInstance().ShowAlert("恢复多题发布记录失败，请重新进入教室");
            });
        }
    }
}
