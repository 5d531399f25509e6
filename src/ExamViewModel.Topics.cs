/*
 * Loads a paper's topics from the server and turns each into an Examination, linking it to an
 * already open examination whiteboard tab when the paper and topic match. Topics found in the
 * multi-question quiz history are switched to the questionnaire whiteboard type, and the list is
 * sorted by topic number. Double-clicking a question selects it and then opens its preview.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel : Screen
    {
        public List<Examination> GetTopicList(string paperId)
        {
            List<Examination> list = new List<Examination>();
            // Request errors are shown to the user as an alert.
            var data = HttpRequest.GetTopicsOfPaper(paperId, (errMsg) =>
                 MainViewModel.GetInstance().ShowAlert(errMsg));
            if (data != null)
            {
                list.Clear();
                foreach (var item in data)
                {
                    Examination examination = new Examination()
                    {
                        ContentImg = item["contentImg"],
                        PublishStatus = (ExamPublishStatus)Convert.ToInt32(item["status"]),
                        PaperId = paperId,
                        TopicNumber = (int)item["topicNumber"],
                        TopicId = item["topicId"],
                        AnalysisImg = item["analysisImg"],
                        AnswerImg = item["answerImg"],
                        SectionName = item["sectionName"],
                        StandardAnswer = item["standardAnswer"],
                        IsSubject = item["isSubject"]
                    };

                    // Looks for an open examination tab whose paper and topic ids both equal this
                    // topic's.
                    TabPage examPage = WhiteBoardListViewModel.GetInstance().tabList.Find(WhiteboardType.Examination)
                        .FirstOrDefault(w => w.BaseInfo.ToExamination().PaperId == examination.PaperId
                        && w.BaseInfo.ToExamination().TopicId == examination.TopicId);
                    if (examPage != null)
                    {
                        // Reusing the tab's page id ties the topic to that existing whiteboard
                        // page.
                        examination.PageId = examPage.Whiteboard.PageId;
                    }
                    // A question of a multi-question quiz is presented again through its quiz.
                    if (RoomInfo.MultiExamHistory.Any(w => w.BaseInfo.ToExamCourseware().GetIndex(examination) >= 0))
                    {
                        examination.WhiteboardType = WhiteboardType.Questionnaire;
                    }

                    list.Add(examination);
                }

                // OrderBy is stable, so topics 3, 1, 1 become 1, 1, 3 with the tied ones kept in
                // server order.
                list = list.OrderBy(w => w.TopicNumber).ToList();
            }
            // When no data comes back, the result is an empty list.
            return list;
        }


        public void MouseDoubleClickCommand(ClassQuestion examination)
        {
            // Selection happens before the preview opens.
            SelectExam(examination);
            MainViewModel.GetInstance().OpenExamPreview(examination);
        }
    }
}
