/*
 * Runs quiz cards, word tests, oral questions and multi-question quizzes through HttpRequest
 * against the test backend. Students' answers are handed in directly as students. Each
 * callback-style request is wrapped in Wait, which gives the value passed to done. Results are
 * then read back through statistics, result and record requests, or by teacher init. The quiz test
 * also puts the topics' pages on the whiteboard and saves the page relations, so the record can
 * link each topic to its board.
 */
using System.Collections.Generic;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>Quiz cards, word tests, oral questions and multi-question quizzes, with students' answers handed in.</summary>
    public partial class HttpRequestTests
    {
        /// <summary>
        /// Hands in an answer as a student; the result is the backend's "accepted" flag, which
        /// these tests do not check.
        /// </summary>
        private static bool HandIn(object answer) => (bool)TestBackend.Student("student/answer", answer)["accepted"];

        [Fact]
        public void WordTestIsSpellCheckedPublishedCountedAndFinished()
        {
            dynamic checkedText = Wait<object>(done => HttpRequest.LightMSCCheckSpell("good morning", LightMSCInfo.OralTestType.sentence, (ok, data) => done(data)));
            Assert.Equal("pass", (string)checkedText["result"]["suggest"]);

            dynamic published = Wait<object>(done => HttpRequest.LightMSCPublish(LightMSCInfo.TextType.English, LightMSCInfo.OralTestType.sentence, "good morning", (ok, data) => done(data)));
            string serialNumber = published["result"]["serialNumber"];
            // Ann hands in nothing and Bob hands in a recording, so 1 of 2 students count as
            // submitted.
            HandIn(new { serialNumber, userId = "s1", userName = "Ann" });
            HandIn(new { serialNumber, userId = "s2", userName = "Bob", answer = "rec-s2.mp3" });
            dynamic counts = Wait<object>(done => HttpRequest.LightMSCGetSubmitStatistics(serialNumber, (ok, data) => done(data)));
            Assert.Equal((1, 2), ((int)counts["result"]["submitNumber"], (int)counts["result"]["totalNumber"]));
            // LightMSCViewModel.RestartRecovery on entering again
            server.Seed(RequestUrl.TeacherInit, new JObject());
            TestBackend.TeacherInit();
            Assert.Equal((0, serialNumber), (RoomInfo.lightMSCInfo.publishStatus, RoomInfo.lightMSCInfo.serialNumber));

            Assert.True(Wait<bool>(done => HttpRequest.LightMSCFinish(serialNumber, (ok, data) => done(ok))));
        }

        [Fact]
        public void EndingAnOralQuestionGivesItsCountsAndRanksTheScores()
        {
            var question = new OralQuestion { PaperId = "oral-1", TopicId = "oral-topic-1" };
            Wait<bool>(done => HttpRequest.pushTopic("oral-1", "oral-topic-1", 3, 60, "Reading 1", 1, false, () => done(true), err => done(false)));
            HandIn(new { paperId = "oral-1", topicId = "oral-topic-1", userId = "s1", userName = "Ann" });
            // Ann hands in no recording; Bob and Cid hand in recordings with scores 88 and 95.
            HandIn(new { paperId = "oral-1", topicId = "oral-topic-1", userId = "s2", userName = "Bob", answer = "rec-s2.mp3", score = 88 });
            HandIn(new { paperId = "oral-1", topicId = "oral-topic-1", userId = "s3", userName = "Cid", answer = "rec-s3.mp3", score = 95 });

            // ExamInfoViewModel.StopAnswer ends the question only on a result.
            dynamic stopped = Wait<object>(done => HttpRequest.stopSubmitAnswer("oral-1", "oral-topic-1", 3, done, err => done(null)));
            // Only the two answers with a recording count as submits.
            Assert.Equal(2, (int)stopped["submits"]);

            // getOralResult returns at once and fills question.Static. Scores are ranked highest
            // first, so Cid's 95 comes before Bob's 88, and Ann, with no recording, is absent.
            List<OralScore> scores = HttpRequest.getOralResult("oral-1", "oral-topic-1", question, err => { });
            Assert.Equal(new[] { ("Cid", 95, "rec-s3.mp3"), ("Bob", 88, "rec-s2.mp3") }, scores.Select(s => (s.UserName, s.Score, s.AudioSource)));
            // Three students joined and two submitted.
            Assert.Equal((3, 2), (question.Static.MemberJoin, question.Static.SubmitedCount));
        }

        [Fact]
        public void QuizOfListedQuestionsShowsItsPagesOnBoardsAndIsRecoveredByTheirTabName()
        {
            // The board controller must exist before pages can be switched.
            TEuBoardWrapper.CreateBoardController();
            server.Seed(RequestUrl.TeacherInit, JObject.Parse("{roomStatus: 2}"));
            var exams = new List<Examination>
            {
                new Examination { PaperId = "paper-1", TopicId = "topic-1", ContentImg = "topic-1.png" },
                new Examination { PaperId = "paper-1", TopicId = "topic-2", ContentImg = "topic-2.png" }
            };
            dynamic reply = Wait<object>(done => HttpRequest.pushSelectedTopics(exams, 180, 0, "class_in_test", done, err => done(null)));
            // As ExamViewModel reads the reply.
            foreach (var url in (IEnumerable<object>)reply["result"]["h5Urls"])
                exams.Single(e => e.TopicId == (string)((dynamic)url)["topicId"]).H5imgstr = ((dynamic)url)["h5Url"];
            // The name is the converted type name, "-" and the sequence padded to two digits, so
            // sequence 3 gives "-03".
            string name = ExamCourseware.ExamTypeNameConvert("class_in_test") + "-" + ((int)reply["result"]["sequence"]).ToString().PadLeft(2, '0');
            var quiz = new ExamCourseware { ExamList = exams, MaxPage = 2, SerialNumber = reply["result"]["serialNumber"], Descript = name };
            string firstPage = quiz.GetPageId(0);
            WhiteboardManager.SwitchPage(firstPage, 1);
            Assert.Equal(firstPage, WhiteboardManager.GetCurrentPage());
            // NextPage returns true on moving to the second of the two pages.
            Assert.True(quiz.NextPage());
            // The quiz pages belong to the "#DEFAULT" board file.
            Assert.Contains(quiz.CurrentWhiteBoard.PageId, WhiteboardManager.GetFileBoardList("#DEFAULT"));
            Assert.False(string.IsNullOrEmpty(exams[1].H5imgstr));

            // Each relation's resourceId joins paper and topic, such as "paper-1_topic-1", and
            // links it to the topic's page and the quiz name.
            HttpRequest.saveWhiteBoardRelationList(exams.Select(e => new CoursewarePageRelation { resourceId = e.PaperId + "_" + e.TopicId, whiteBoardId = e.PageId, whiteboardName = name }).ToList(), ResourceType.MultiTopic);
            server.Received(RequestUrl.BoardRelationList);
            TestBackend.TeacherInit();
            // Teacher init now reports a quiz of listed questions as published.
            Assert.True(RoomInfo.HasPublishSelectedTopics);
            dynamic record = QuizRecord();
            Assert.Equal(ExamPublishStatus.Published, ExamCourseware.ExamPublishStatusCouvert((int)record["publishStatus"]));
            // The record's topics must list the saved page ids and quiz name, in the exams' order.
            Assert.Equal(exams.Select(e => (e.PageId, name)), ((IEnumerable<object>)record["topicInfos"]).Cast<dynamic>().Select(t => ((string)t["whiteboardId"], (string)t["whiteboardName"])));

            // ExamViewModel's stop.
            Wait<bool>(done => HttpRequest.stopAnswer(quiz.SerialNumber, err => done(false), TriggerType.INTERFACE, () => done(true)));
            Assert.Equal(ExamPublishStatus.End, ExamCourseware.ExamPublishStatusCouvert((int)QuizRecord()["publishStatus"]));
        }

        /// <summary>
        /// Single throws unless the backend holds exactly one quiz record.
        /// </summary>
        private static dynamic QuizRecord() => ((IEnumerable<object>)((dynamic)Wait<object>(done => HttpRequest.getSelectedTopicRecords(done, err => done(null))))["result"]["records"]).Cast<dynamic>().Single();

        [Fact]
        public void QuizCardIsPublishedWithAnIdItsVotersAndStopAreAskedBy()
        {
            var sheet = new Answersheet { Type = 0, Answers = "B", Options = AnswersheetOptions.GetOptions(SelectType.ABC) };
            // The callback passes -1 on error, so an id above 0 means the card was published.
            long questionId = Wait<long>(done => HttpRequest.pushQuestionnaire(sheet, done, err => done(-1)));
            Assert.True(questionId > 0);

            HandIn(new { questionId, userId = "s1", userName = "Ann", answer = "B" });
            var item = new AnswersheetStaticsItem { AnswerText = "B" };
            // Filling the item lists the students who answered "B".
            Wait<bool>(done => HttpRequest.getQuestionnaireStudentList(questionId, item, false, () => done(true), () => done(false)));
            Assert.Equal("Ann", item.SelectUserList.Single().Name);
            Assert.True(Wait<bool>(done => HttpRequest.stopQuestionnaire(questionId, () => done(true), () => done(false))));
            // The stop request must carry the id that publishing returned.
            Assert.Equal(questionId, (long)server.Requests(RequestUrl.QuestionnaireStop).Single()["questionId"]);
        }
    }
}
