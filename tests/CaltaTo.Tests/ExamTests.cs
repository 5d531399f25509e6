using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>Quiz cards, the word test and multi-question quizzes as their view models call the layer.</summary>
    public partial class HttpRequestTests
    {
        [Fact]
        public void QuizCardIsPublishedWithAnIdItsVotersAndStopAreAskedBy()
        {
            var sheet = new Answersheet { Type = 0, Answers = "B", Options = AnswersheetOptions.GetOptions(SelectType.ABC) };
            long questionId = Wait<long>(done => HttpRequest.pushQuestionnaire(sheet, done, err => done(-1)));
            Assert.True(questionId > 0);

            HandIn(new { questionId, userId = "s1", userName = "Ann", answer = "B" });
            var item = new AnswersheetStaticsItem { AnswerText = "B" };
            Wait<bool>(done => HttpRequest.getQuestionnaireStudentList(questionId, item, false, () => done(true), () => done(false)));
            Assert.Equal("Ann", item.SelectUserList.Single().Name);
            Assert.True(Wait<bool>(done => HttpRequest.stopQuestionnaire(questionId, () => done(true), () => done(false))));
            Assert.Equal(questionId, (long)server.Requests(RequestUrl.QuestionnaireStop).Single()["questionId"]);
        }

        [Fact]
        public void AFailedQuizPollGivesNullAfterItsErrorCallback()
        {
            server.SeedFailure(RequestUrl.QuestionnaireResult, 500, "busy");
            bool failed = false;
            Assert.Null(HttpRequest.getQuestionnaireResult(7, () => failed = true));
            Assert.True(failed);
        }

        [Fact]
        public void MultiQuestionQuizRunsUntilStoppedAsItsRecordsTell()
        {
            var exams = new List<Examination> { new Examination { PaperId = "p", TopicId = "t1" } };
            dynamic reply = Wait<object>(done => HttpRequest.pushSelectedTopics(exams, 180, 0, "class_in_test", done, err => done(null)));
            string serialNumber = reply["result"]["serialNumber"];

            Func<ExamPublishStatus> recorded = () =>
            {
                dynamic records = Wait<object>(done => HttpRequest.getSelectedTopicRecords(done, err => done(null)));
                dynamic record = ((IEnumerable<object>)records["result"]["records"]).Single();
                Assert.Equal(serialNumber, (string)record["serialNumber"]);
                return ExamCourseware.ExamPublishStatusCouvert((int)record["publishStatus"]);
            };
            // Recovery reads Publishing and PERIOD; the quiz bar counts only Published as running.
            Assert.Equal(ExamPublishStatus.Published, recorded());
            Wait<bool>(done => HttpRequest.stopAnswer(serialNumber, err => done(false), TriggerType.INTERFACE, () => done(true)));
            Assert.Equal(ExamPublishStatus.End, recorded());
        }
    }
}
