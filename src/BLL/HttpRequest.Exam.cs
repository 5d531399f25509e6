using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaTo.BLL
{
    /// <summary>Quiz cards, questions, oral tests, multi-question quizzes and the word/phrase test.</summary>
    public static partial class HttpRequest
    {
        /// <summary>Publishes a quiz card; the callback gets result.questionId.</summary>
        public static void pushQuestionnaire(Answersheet sheet, Action<long> onSuccess, Action<Dictionary<string, string>> onError)
        {
            var payload = new { type = sheet.Type, answers = sheet.Answers, options = sheet.Options, questionDesc = sheet.QuestionDesc };
            SendPublish(RequestUrl.QuestionnairePush, payload, r => onSuccess((long?)r?["questionId"] ?? 0), onError);
        }

        public static void stopQuestionnaire(long questionId, Action onSuccess, Action onError)
        {
            Send(RequestUrl.QuestionnaireStop, new { questionId }, r => onSuccess(), e => onError());
        }

        /// <summary>The quiz card's statistics; null after onError on failure. Waits.</summary>
        public static AnswersheetStatics getQuestionnaireResult(long questionId, Action onError)
        {
            return Fetch(RequestUrl.QuestionnaireResult, new { questionId }, e => onError())?.ToObject<AnswersheetStatics>();
        }

        /// <summary>Puts the quiz card's ranking into sheet.RankInfo.RankList.</summary>
        public static void getQuestionnaireRank(long questionId, Answersheet sheet, Action onSuccess, Action onError)
        {
            Send(RequestUrl.QuestionnaireRank, new { questionId }, r =>
            {
                sheet.RankInfo.RankList = ListOf<RankStatic>(r);
                onSuccess();
            }, e => onError());
        }

        /// <summary>
        /// Puts the students who chose item.AnswerText [{userId, userName}] into
        /// item.SelectUserList, after the ones already there when append is true.
        /// </summary>
        public static void getQuestionnaireStudentList(long questionId, AnswersheetStaticsItem item, bool append, Action onSuccess, Action onError)
        {
            Send(RequestUrl.QuestionnaireStudents, new { questionId, answer = item.AnswerText }, r =>
            {
                if (!append) item.SelectUserList.Clear();
                foreach (var user in r as JArray ?? new JArray())
                    item.SelectUserList.Add(new Member { ID = (string)user["userId"], Name = (string)user["userName"] });
                onSuccess();
            }, e => onError());
        }

        /// <summary>A page of papers {totalPages, topPaperList, paperList}; null on failure. Waits.</summary>
        public static dynamic GetPapers(int pageSize, int page, Action<string> onError)
        {
            return Plain(Fetch(RequestUrl.Papers, new { pageSize, page }, onError));
        }

        /// <summary>The oral-test packages [{packageId, packageName}]. Waits.</summary>
        public static dynamic getOralPackage(Action<string> onError)
        {
            return Plain(Fetch(RequestUrl.OralPackages, null, onError));
        }

        /// <summary>The questions of a paper as read by key. Waits.</summary>
        public static dynamic GetTopicsOfPaper(string paperId, Action<string> onError)
        {
            return Plain(Fetch(RequestUrl.PaperTopics, new { paperId }, onError));
        }

        /// <summary>The oral questions of a package; empty on failure. Waits.</summary>
        public static List<OralQuestion> getOralTopicList(string paperId, Action<string> onError)
        {
            var topics = ListOf<OralQuestion>(Fetch(RequestUrl.OralTopics, new { paperId }, onError));
            topics.ForEach(t => t.PaperId = paperId);
            return topics;
        }

        /// <summary>Publishes a question; a failure hands {errorCode, errorInfo, serialNumber}.</summary>
        public static void pushTopic(string paperId, string topicId, int online, int totalTime, string paperName, int topicNumber, bool isSubject,
            Action onSuccess, Action<Dictionary<string, string>> onError)
        {
            var payload = new { paperId, topicId, online, totalTime, paperName, topicNumber, isSubject };
            SendPublish(RequestUrl.TopicPush, payload, r => onSuccess(), onError);
        }

        /// <summary>Stops the answering of a multi-question quiz or standard-courseware test by its serial number.</summary>
        public static void stopAnswer(string serialNumber, Action<string> onError, int triggerType, Action onSuccess)
        {
            Send(RequestUrl.SerialStop, new { serialNumber, triggerType }, r => onSuccess(), onError);
        }

        public static void stopAnswer(string serialNumber, Action<string> onError, TriggerType triggerType, Action onSuccess)
        {
            stopAnswer(serialNumber, onError, (int)triggerType, onSuccess);
        }

        /// <summary>Stops one question; the callback gets {submits, corrects, participates}.</summary>
        public static void stopAnswer(string paperId, string topicId, int online, Action<dynamic> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.TopicStop, new { paperId, topicId, online }, r => onSuccess(Plain(r)), onError);
        }

        /// <summary>Stops an oral question; the callback gets its result.</summary>
        public static void stopSubmitAnswer(string paperId, string topicId, int online, Action<dynamic> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.OralStop, new { paperId, topicId, online }, r => onSuccess(Plain(r)), onError);
        }

        /// <summary>
        /// Copies the question's counts {participates, submits, corrects} into question.Static, and
        /// a row per given answer (options {answer: count}) into its AnswersheetStaticsItems; a row
        /// already shown keeps its object, with the students loaded for it. Waits.
        /// </summary>
        public static void getTopicCourseResult(string paperId, string topicId, ClassQuestion question, Action<string> onError)
        {
            var result = Fetch(RequestUrl.TopicResult, new { paperId, topicId }, onError);
            if (result == null) return;
            question.Static.MemberJoin = (int?)result["participates"] ?? question.Static.MemberJoin;
            question.Static.SubmitedCount = (int?)result["submits"] ?? question.Static.SubmitedCount;
            question.Static.CorrectCount = (int?)result["corrects"] ?? question.Static.CorrectCount;
            if (!(result["options"] is JObject options)) return;
            question.Static.AnswersheetStaticsItems = options.Properties().Select(option =>
            {
                var item = question.Static.AnswersheetStaticsItems.FirstOrDefault(w => w.AnswerText == option.Name) ?? new AnswersheetStaticsItem { AnswerText = option.Name };
                item.Count = (int)option.Value;
                return item;
            }).ToList();
        }

        /// <summary>
        /// The students who gave answerText; the callback gets the answer's JSON
        /// (result.studentList) and fills item itself.
        /// </summary>
        public static void getTopicStudentList(string paperId, string topicId, string answerText, AnswersheetStaticsItem item,
            Action<string> onSuccess, Action<string> onError)
        {
            Task.Run(() =>
            {
                var reply = Post(RequestUrl.TopicStudents, new { paperId, topicId, answerText });
                Handle(reply, r => onSuccess(reply.Body.ToString()), onError);
            });
        }

        /// <summary>
        /// The oral question's scores {participates, submits, scores}; the counts go into
        /// question.Static. Empty on failure. Waits.
        /// </summary>
        public static List<OralScore> getOralResult(string paperId, string topicId, ClassQuestion question, Action<string> onError)
        {
            var result = Fetch(RequestUrl.OralResult, new { paperId, topicId }, onError);
            if (result == null) return new List<OralScore>();
            question.Static.MemberJoin = (int?)result["participates"] ?? question.Static.MemberJoin;
            question.Static.SubmitedCount = (int?)result["submits"] ?? question.Static.SubmitedCount;
            return ListOf<OralScore>(result["scores"]);
        }

        /// <summary>One student's oral scores and recording, read by key. Waits.</summary>
        public static dynamic getOralResultDetail(string paperId, string topicId, string userId, Action<string> onError)
        {
            return Fetch(RequestUrl.OralResultDetail, new { paperId, topicId, userId }, onError);
        }

        public static void generateCourseware(string paperId, string topicId, Action onSuccess, Action<string> onError)
        {
            Send(RequestUrl.GenerateCourseware, new { paperId, topicId }, r => onSuccess(), onError);
        }

        /// <summary>Generates a question's page; the callback gets result.h5Url.</summary>
        public static void generateTopicCourseware(string paperId, string topicId, Action<string> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.GenerateTopicCourseware, new { paperId, topicId }, r => onSuccess((string)r?["h5Url"]), onError);
        }

        /// <summary>
        /// Publishes several questions as one quiz of totalTime (at least minTime) seconds; the
        /// callback gets the whole answer, read as result.serialNumber, result.sequence and
        /// result.h5Urls [{paperId, topicId, h5Url}].
        /// </summary>
        public static void pushSelectedTopics(List<Examination> exams, long totalTime, long minTime, string examType, Action<object> onSuccess, Action<string> onError)
        {
            var topicInfos = exams.Select(e => new { paperId = e.PaperId, topicId = e.TopicId, whiteboardId = e.PageId, whiteboardName = e.TopicName, h5Url = e.H5imgstr });
            Task.Run(() =>
            {
                var reply = Post(RequestUrl.SelectedTopicsPush, new { topicInfos, totalTime, minTime, type = examType });
                Handle(reply, r => onSuccess(Plain(reply.Body)), onError);
            });
        }

        /// <summary>The room's multi-question quizzes; the callback reads result.records.</summary>
        public static void getSelectedTopicRecords(Action<dynamic> onSuccess, Action<string> onError)
        {
            Task.Run(() =>
            {
                var reply = Post(RequestUrl.SelectedTopicRecords, null);
                Handle(reply, r => onSuccess(Plain(reply.Body)), onError);
            });
        }

        public static void LightMSCCheckSpell(string text, int oralType, Action<bool, dynamic> callback)
        {
            SendFlag(RequestUrl.MscCheckSpell, new { text, oralType }, callback);
        }

        public static void LightMSCPublish(int textType, int oralType, string text, Action<bool, dynamic> callback)
        {
            SendFlag(RequestUrl.MscPublish, new { textType, oralType, text }, callback);
        }

        public static void LightMSCGetSubmitStatistics(string serialNumber, Action<bool, dynamic> callback)
        {
            SendFlag(RequestUrl.MscStatistics, new { serialNumber }, callback);
        }

        public static void LightMSCFinish(string serialNumber, Action<bool, dynamic> callback)
        {
            SendFlag(RequestUrl.MscFinish, new { serialNumber }, callback);
        }

        public static void LightMSCGetTestDetailInfo(string serialNumber, string role, LightMSCType type, Action<bool, dynamic> callback)
        {
            SendFlag(RequestUrl.MscDetail, new { serialNumber, role, type = type.ToString() }, callback);
        }
    }
}
