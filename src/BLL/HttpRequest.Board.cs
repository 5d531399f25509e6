using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaTo.BLL
{
    /// <summary>Whiteboards, courseware, AI study and exercises, small-class PK.</summary>
    public static partial class HttpRequest
    {
        public static void getWhiteBoardList(Action<List<Whiteboard>> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.BoardList, null, r => onSuccess(ListOf<Whiteboard>(r)), onError);
        }

        /// <summary>What the room's boards showed {result: {coursewares, topics}}.</summary>
        public static void restoreWhiteBoardDataList(Action<RecoverData> onSuccess, Action<string> onError)
        {
            Task.Run(() =>
            {
                var reply = Post(RequestUrl.BoardRestore, null);
                Handle(reply, r => onSuccess(reply.Body.ToObject<RecoverData>()), onError);
            });
        }

        /// <summary>Saves a new board; body is the JSON of what it shows (or empty).</summary>
        public static void addWhiteBoard(string pageId, string name, WhiteboardType type, string body, Action onSuccess, Action<string> onError)
        {
            Send(RequestUrl.BoardAdd, new { pageId, name, type, body }, r => onSuccess(), onError);
        }

        /// <summary>Saves a board's changed fields (such as Hidden).</summary>
        public static void modifyWhiteBoard(Whiteboard whiteboard, Action onSuccess = null, Action<string> onError = null)
        {
            Send(RequestUrl.BoardModify, whiteboard, r => onSuccess?.Invoke(), onError);
        }

        /// <summary>Saves the page a courseware board shows.</summary>
        public static void saveWhiteBoardCourseware(string pageId, int currentIndex, Action<string> onError)
        {
            Send(RequestUrl.BoardCourseware, new { pageId, currentIndex }, null, onError);
        }

        public static void saveWhiteBoardRelation(string pageId, string resourceId, ResourceType type)
        {
            Send(RequestUrl.BoardRelation, new { whiteBoardId = pageId, resourceId, type = type.ToString() });
        }

        public static void saveWhiteBoardRelationList(List<CoursewarePageRelation> relations, ResourceType type)
        {
            Send(RequestUrl.BoardRelationList, new { relations, type = type.ToString() });
        }

        /// <summary>The room's courseware; result is null on failure. Waits.</summary>
        public static HttpResult<List<Courseware>> RequestCoursewareInfo()
        {
            bool ok = Try(RequestUrl.CoursewareList, null, out JToken list);
            return new HttpResult<List<Courseware>> { result = ok ? ListOf<Courseware>(list) : null };
        }

        /// <summary>Registers an uploaded file (the caller's JSON); the answer holds {id, previewUrl}. Waits.</summary>
        public static dynamic AddCourseware(string json)
        {
            return Fetch(RequestUrl.CoursewareAdd, JObject.Parse(json));
        }

        /// <summary>
        /// Waits for the transcoding of courseware id, asking again while result.status is
        /// "processing": the callback gets true with the result's JSON {h5Url, pages, resolution},
        /// or false with the message.
        /// </summary>
        public static void GetCoursewareTransferResult(string id, Action<bool, string> callback)
        {
            Task.Run(async () =>
            {
                var reply = Post(RequestUrl.CoursewareTranscode, new { id });
                while (reply.Ok && (string)(reply.Result as JObject)?["status"] == "processing")
                {
                    await Task.Delay(2000);
                    reply = Post(RequestUrl.CoursewareTranscode, new { id });
                }
                Handle(reply, r => callback(true, r?.ToString()), msg => callback(false, msg));
            });
        }

        public static void RemoveCourseware(string id, Action onSuccess = null, Action<string> onError = null)
        {
            Send(RequestUrl.CoursewareRemove, new { id }, r => onSuccess?.Invoke(), onError);
        }

        /// <summary>The pages of the lesson's standard courseware, in order.</summary>
        public static void getStandardCoursewarePages(Action<List<StandardCoursewarePage>> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.StandardCoursewarePages, null, r => onSuccess(ListOf<StandardCoursewarePage>(r)), onError);
        }

        public static void getWorkTopicList(Action<List<AiExercise>> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.AiWorkTopics, null, r => onSuccess(ListOf<AiExercise>(r)), onError);
        }

        /// <summary>The knowledge atlas; the callback gets the answer's JSON (result.knowledgeCoursewares).</summary>
        public static void getKnowledgeCourseware(Action<string> onSuccess, Action<string> onError)
        {
            Task.Run(() =>
            {
                var reply = Post(RequestUrl.AiKnowledgeCourseware, null);
                Handle(reply, r => onSuccess(reply.Body.ToString()), onError);
            });
        }

        /// <summary>Whether exercises were recommended (0: not yet). Waits.</summary>
        public static int getAiStudyRecommendTaskStatus()
        {
            return Fetch(RequestUrl.AiRecommendTaskStatus, null) is JValue { Type: JTokenType.Integer } status ? (int)status : 0;
        }

        /// <summary>Starts AI study; the callback gets the result code (0: newly started).</summary>
        public static void startAiStudy(Action<int> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.AiStartStudy, null, r => onSuccess((int?)r ?? 0), onError);
        }

        public static void getAiStudyAiH5Url(Action<string> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.AiH5Url, null, r => onSuccess((string)r?["h5Url"]), onError);
        }

        /// <summary>Each student's progress as Key userId, Value userName, Data "True" when finished.</summary>
        public static void getTrainingProgress(Action<List<KeyValue>> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.AiTrainingProgress, null, r => onSuccess((r as JArray ?? new JArray()).Select(p => new KeyValue
            {
                Key = (string)p["userId"],
                Value = (string)p["userName"],
                Data = ((bool?)p["finished"] ?? false).ToString()
            }).ToList()), onError);
        }

        /// <summary>Starts a small-class PK (result.pkId); a failure hands {errorCode, errorInfo}.</summary>
        public static void startSmclassPK(Action<bool, dynamic> callback)
        {
            SendFlag(RequestUrl.PkStart, null, callback, true);
        }

        /// <summary>The PK's winners to praise.</summary>
        public static void getPraiseList(Action<List<string>> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.PraiseList, new { pkId = RoomInfo.SmallClass.SmallClassPkId }, r => onSuccess(ListOf<string>(r)), onError);
        }

        /// <summary>The boards of the praise tab {whiteboardName, whiteBoardId}.</summary>
        public static void getPraiseWhiteBoardRelations(Action<List<CoursewarePageRelation>> onSuccess, Action<string> onError)
        {
            Send(RequestUrl.PraiseRelations, null, r => onSuccess(ListOf<CoursewarePageRelation>(r)), onError);
        }
    }
}
