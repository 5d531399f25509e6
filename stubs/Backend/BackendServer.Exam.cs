// Stand-in for the classroom backend's quizzes, questions, oral tests, word tests and
// multi-question quizzes: what the teacher publishes and stops, the students' answers that a try
// hands in through student/answer, and the figures computed from them.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Backend
{
    /// <summary>
    /// Publishing hands out the id the client goes on with: a quiz card's questionId, a word test's
    /// serialNumber, and for a multi-question quiz its serialNumber, its sequence among the
    /// quizzes of its type and the h5Url of each question (the question's generated page where the
    /// client sent none). The quizzes are kept as records (publishStatus 1, and 2 once
    /// exam/stopAnswer names them); the boards and tab name that whiteboard/saveRelationList
    /// (MultiTopic) later gives their questions go into the records' whiteboardId and
    /// whiteboardName.
    /// A student's answer is posted to student/answer {questionId | serialNumber | paperId and
    /// topicId, userId, userName, answer, and for an oral question score, accuracyScore,
    /// fluencyScore, integrityScore, standardScore, evaluationResultUrl}; a body without answer
    /// only joins. The student's last body counts; once the activity is stopped, an answer is
    /// refused ({accepted: false}). The counts: participates (students who joined or answered),
    /// submits (who answered), corrects (answer equal to the quiz card's answers or to the seeded
    /// question's standardAnswer, paper/topics).
    /// </summary>
    public partial class BackendServer
    {
        partial void ExamRoutes()
        {
            handlers["student/answer"] = body =>
            {
                if (Stopped(Activity(body))) return new JObject { ["accepted"] = false };
                Items("answers").Add((JObject)body.DeepClone());
                return new JObject { ["accepted"] = true };
            };

            handlers["questionnaire/push"] = body =>
            {
                var sheet = (JObject)body?.DeepClone() ?? new JObject();
                sheet["questionId"] = nextId++;
                Items("questionnaires").Add(sheet);
                return new JObject { ["questionId"] = sheet["questionId"] };
            };
            handlers["questionnaire/stop"] = body => Stop(body);
            handlers["questionnaire/result"] = body =>
            {
                var sheet = Items("questionnaires").FirstOrDefault(q => (string)q["questionId"] == (string)body?["questionId"]);
                var students = Answers(body);
                var submitted = students.Where(a => a["answer"] != null).ToList();
                var options = new JObject();
                foreach (var option in (sheet?["options"] as JArray ?? new JArray()).Select(o => (string)o))
                    options[option] = submitted.Count(a => ((string)a["answer"]).Contains(option));
                return new JObject
                {
                    ["answer"] = sheet?["answers"],
                    ["options"] = options,
                    ["submitRate"] = (students.Count == 0 ? 0 : submitted.Count * 100 / students.Count) + "%",
                    ["submits"] = submitted.Count,
                    ["totals"] = students.Count,
                    ["type"] = sheet?["type"],
                    ["unSubmits"] = students.Count - submitted.Count
                };
            };
            handlers["questionnaire/rank"] = body =>
            {
                var sheet = Items("questionnaires").FirstOrDefault(q => (string)q["questionId"] == (string)body?["questionId"]);
                return new JArray(Answers(body).Where(a => (string)a["answer"] == (string)sheet?["answers"])
                    .Select(a => new JObject { ["userName"] = a["userName"] }));
            };
            handlers["questionnaire/students"] = body => Students(Answers(body)
                .Where(a => a["answer"] != null && ((string)a["answer"]).Contains((string)body?["answer"] ?? "")));

            handlers["topic/push"] = body =>
            {
                Items("stopped").RemoveAll(a => (string)a["activity"] == Activity(body));
                return null;
            };
            handlers["topic/stopAnswer"] = body =>
            {
                Stop(body);
                return TopicCounts(body);
            };
            handlers["topic/courseResult"] = body =>
            {
                var counts = TopicCounts(body);
                var options = new JObject();
                foreach (var answer in Answers(body).Select(a => (string)a["answer"]).Where(a => a != null).OrderBy(a => a))
                    options[answer] = ((int?)options[answer] ?? 0) + 1;
                counts["options"] = options;
                return counts;
            };
            handlers["topic/students"] = body => new JObject
            {
                ["studentList"] = Students(Answers(body).Where(a => (string)a["answer"] == (string)body?["answerText"]))
            };
            handlers["topic/generateTopicCourseware"] = body => new JObject { ["h5Url"] = TopicPage(body) };

            handlers["oral/stopSubmit"] = body =>
            {
                Stop(body);
                return OralCounts(body);
            };
            handlers["oral/result"] = body =>
            {
                var result = OralCounts(body);
                result["scores"] = new JArray(Answers(body).Where(a => a["answer"] != null).OrderByDescending(a => (int?)a["score"] ?? 0)
                    .Select(a => new JObject
                    {
                        ["userId"] = a["userId"],
                        ["userName"] = a["userName"],
                        ["paperId"] = a["paperId"],
                        ["topicId"] = a["topicId"],
                        ["score"] = (int?)a["score"] ?? 0,
                        ["audioSource"] = a["answer"]
                    }));
                return result;
            };
            handlers["oral/resultDetail"] = body =>
            {
                var answer = Answers(body).FirstOrDefault(a => (string)a["userId"] == (string)body?["userId"]);
                if (answer == null) return null;
                var detail = new JObject { ["voiceRecordUrl"] = answer["answer"] };
                foreach (var key in new[] { "accuracyScore", "fluencyScore", "integrityScore", "standardScore", "evaluationResultUrl" })
                    detail[key] = answer[key];
                return detail;
            };

            handlers["lightMsc/checkSpell"] = body => CheckSpell((string)body?["text"] ?? "", (int?)body?["oralType"] ?? 1);
            handlers["lightMsc/publish"] = body =>
            {
                var test = (JObject)body?.DeepClone() ?? new JObject();
                test["serialNumber"] = "msc-" + nextId++;
                test["publishedAt"] = DateTimeOffset.Now.ToUnixTimeSeconds();
                Items("wordTests").Add(test);
                return new JObject { ["serialNumber"] = test["serialNumber"] };
            };
            handlers["lightMsc/statistics"] = body =>
            {
                var students = Answers(body);
                return new JObject { ["submitNumber"] = students.Count(a => a["answer"] != null), ["totalNumber"] = students.Count };
            };
            handlers["lightMsc/finish"] = body => Stop(body);
            handlers["lightMsc/detail"] = body =>
            {
                var test = Items("wordTests").FirstOrDefault(t => (string)t["serialNumber"] == (string)body?["serialNumber"]);
                return test == null ? null : new JObject { ["mscDetailInfo"] = new JObject { ["text"] = test["text"], ["oralType"] = test["oralType"] } };
            };

            handlers["exam/pushSelected"] = body =>
            {
                var records = Items("examRecords");
                string type = (string)body?["type"];
                var topics = (JArray)body?["topicInfos"]?.DeepClone() ?? new JArray();
                foreach (JObject topic in topics)
                    if (string.IsNullOrEmpty((string)topic["h5Url"])) topic["h5Url"] = TopicPage(topic);
                var record = new JObject
                {
                    ["serialNumber"] = "exam-" + nextId++,
                    ["sequence"] = records.Count(r => (string)r["type"] == type) + 1,
                    ["type"] = type,
                    ["publishStatus"] = 1,
                    ["publishTime"] = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                    ["limitTime"] = body?["totalTime"],
                    ["topicInfos"] = topics,
                    ["relationsFrom"] = Requests("whiteboard/saveRelationList").Count
                };
                records.Add(record);
                return new JObject
                {
                    ["serialNumber"] = record["serialNumber"],
                    ["sequence"] = record["sequence"],
                    ["h5Urls"] = new JArray(topics.Select(t => new JObject { ["paperId"] = t["paperId"], ["topicId"] = t["topicId"], ["h5Url"] = t["h5Url"] }))
                };
            };
            handlers["exam/stopAnswer"] = body =>
            {
                foreach (var stopped in Items("examRecords").Where(r => (string)r["serialNumber"] == (string)body?["serialNumber"]))
                    stopped["publishStatus"] = 2;
                return Stop(body);
            };
            handlers["exam/selectedRecords"] = body =>
            {
                var records = Items("examRecords");
                var relations = Requests("whiteboard/saveRelationList");
                for (int i = 0; i < relations.Count; i++)
                {
                    if ((string)relations[i]?["type"] != "MultiTopic") continue;
                    foreach (var relation in relations[i]["relations"] as JArray ?? new JArray())
                    {
                        var topic = records.Where(r => (int)r["relationsFrom"] <= i)
                            .Select(r => r["topicInfos"].FirstOrDefault(t => $"{t["paperId"]}_{t["topicId"]}" == (string)relation["resourceId"]))
                            .LastOrDefault(t => t != null);
                        if (topic == null) continue;
                        topic["whiteboardId"] = relation["whiteBoardId"];
                        topic["whiteboardName"] = relation["whiteboardName"];
                    }
                }
                return new JObject { ["records"] = new JArray(records.Select(r => new JObject(r.Properties().Where(p => p.Name != "relationsFrom")))) };
            };
        }

        /// <summary>What an answer or request is about: a quiz card, a question, or a test by its serial number.</summary>
        private static string Activity(JObject body)
        {
            if (body?["questionId"] != null) return "questionnaire:" + body["questionId"];
            if (body?["topicId"] != null) return $"topic:{body["paperId"]}/{body["topicId"]}";
            return "serial:" + body?["serialNumber"];
        }

        /// <summary>Whether a stop (exam/stop and the like) ended that activity.</summary>
        private bool Stopped(string activity)
        {
            return Items("stopped").Any(s => (string)s["activity"] == activity);
        }

        /// <summary>The word test still running, as the room's lightMSCInfo carries it for RestartRecovery; null without one.</summary>
        private JObject RunningWordTest()
        {
            var test = Items("wordTests").LastOrDefault(t => !Stopped("serial:" + t["serialNumber"]));
            return test == null ? null : new JObject
            {
                ["publishStatus"] = 0,
                ["publishTime"] = DateTimeOffset.Now.ToUnixTimeSeconds() - (long)test["publishedAt"],
                ["serialNumber"] = test["serialNumber"]
            };
        }

        private JToken Stop(JObject body)
        {
            Items("stopped").Add(new JObject { ["activity"] = Activity(body) });
            return null;
        }

        /// <summary>The last body each student handed in for the activity of the request, in the order they first came.</summary>
        private List<JObject> Answers(JObject request)
        {
            string activity = Activity(request);
            return Items("answers").Where(a => Activity(a) == activity).GroupBy(a => (string)a["userId"]).Select(g => g.Last()).ToList();
        }

        private static JArray Students(IEnumerable<JObject> answers)
        {
            return new JArray(answers.Select(a => new JObject { ["userId"] = a["userId"], ["userName"] = a["userName"] }));
        }

        private JObject TopicCounts(JObject body)
        {
            var topic = (Seeded("paper/topics") as JArray)?.FirstOrDefault(t => (string)t["topicId"] == (string)body?["topicId"]);
            var students = Answers(body);
            return new JObject
            {
                ["participates"] = students.Count,
                ["submits"] = students.Count(a => a["answer"] != null),
                ["corrects"] = students.Count(a => topic?["standardAnswer"] != null && (string)a["answer"] == (string)topic["standardAnswer"])
            };
        }

        private JObject OralCounts(JObject body)
        {
            var students = Answers(body);
            return new JObject { ["participates"] = students.Count, ["submits"] = students.Count(a => a["answer"] != null) };
        }

        /// <summary>The page the backend generates for a question.</summary>
        private static string TopicPage(JObject topic)
        {
            return $"H5/exam/topic.html?paperId={Uri.EscapeDataString((string)topic?["paperId"] ?? "")}&topicId={Uri.EscapeDataString((string)topic?["topicId"] ?? "")}";
        }

        /// <summary>
        /// A word test takes one English word, a phrase test 2 to 30; a word is letters, with an
        /// apostrophe or hyphen inside, and the punctuation around it is left aside.
        /// </summary>
        private static JObject CheckSpell(string text, int oralType)
        {
            var words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim('.', ',', ';', '?', '!', ':', '"', '&')).Where(w => w.Length > 0).ToList();
            string tips = null;
            if (oralType == 1 && words.Count != 1) tips = "单词评测仅支持单个英文单词";
            else if (oralType != 1 && (words.Count < 2 || words.Count > 30)) tips = "短语评测支持2-30个单词";
            else
            {
                var wrong = words.FirstOrDefault(w => !Regex.IsMatch(w, @"^[A-Za-z]+(['-][A-Za-z]+)*$"));
                if (wrong != null) tips = "“" + wrong + "”拼写有误，请检查";
            }
            return new JObject { ["suggest"] = tips == null ? "pass" : "block", ["tips"] = tips ?? "" };
        }
    }
}
