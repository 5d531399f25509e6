using CaltaTo.Utils;
using CaltaTo.Utils.Http;
using CaltaTo.Utils.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The backend HTTP API. Every member posts a JSON payload to RequestUrl.adress + its route,
    /// signed with MD5Encrypt and carrying the session of LiveHttpRequestUtil, and reads the
    /// envelope {code, msg, result}: code 0 is success, any other code hands msg to the error
    /// callback. AuthExpiredCode reaches LiveHttpRequestUtil.AuthExpired instead.
    /// </summary>
    public static partial class HttpRequest
    {
        public const int SuccessCode = 0;
        public const int AuthExpiredCode = 401;
        /// <summary>Another question is being answered; result.serialNumber names it.</summary>
        public const int TopicAnsweringCode = 7509;
        /// <summary>A vote is running; result.voteId names it.</summary>
        public const int VotingCode = 7510;

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>One parsed answer of the backend.</summary>
        private sealed class Reply
        {
            public int Code;
            public string Msg;
            public JToken Result;
            public JObject Body;
            public bool Ok => Code == SuccessCode;
        }

        /// <summary>
        /// The request core: posts the payload and parses the envelope. A transport failure or an
        /// unreadable answer becomes a failed reply with code -1.
        /// </summary>
        private static Reply Post(string route, object payload)
        {
            try
            {
                string body = JsonConvert.SerializeObject(payload ?? new object());
                string timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                var request = new HttpRequestMessage(HttpMethod.Post, RequestUrl.adress.TrimEnd('/') + "/" + route)
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                request.Headers.Add("token", LiveHttpRequestUtil.Token);
                request.Headers.Add("roomNo", LiveHttpRequestUtil.RoomNo);
                request.Headers.Add("userId", LiveHttpRequestUtil.UserId);
                request.Headers.Add("timestamp", timestamp);
                request.Headers.Add("sign", MD5Encrypt.Sign(timestamp + body));
                using (var response = client.Send(request))
                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    var envelope = JObject.Parse(reader.ReadToEnd());
                    var reply = new Reply
                    {
                        Code = envelope.Value<int?>("code") ?? -1,
                        Msg = envelope.Value<string>("msg") ?? "",
                        Result = envelope["result"],
                        Body = envelope
                    };
                    if (!reply.Ok) LogHelper.Warn($"接口 {route} 返回 {reply.Code}：{reply.Msg}");
                    if (reply.Code == AuthExpiredCode) LiveHttpRequestUtil.AuthExpired();
                    return reply;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"接口 {route} 请求失败：{ex.Message}");
                return new Reply { Code = -1, Msg = "网络异常，请重试" };
            }
        }

        /// <summary>
        /// Hands a reply to ok (its result) or err (its msg). An expired session reaches neither;
        /// a conflict with a running question or vote also asks the UI to stop it.
        /// </summary>
        private static void Handle(Reply reply, Action<JToken> ok, Action<string> err)
        {
            if (reply.Ok)
            {
                ok?.Invoke(reply.Result);
                return;
            }
            if (reply.Code == AuthExpiredCode) return;
            if (reply.Code == TopicAnsweringCode)
                CommonBLL.GetInstance().StopTopicAnswerAction?.Invoke((string)reply.Result?["serialNumber"], reply.Msg);
            if (reply.Code == VotingCode)
                CommonBLL.GetInstance().StopVoteAction?.Invoke((string)reply.Result?["voteId"], reply.Msg);
            err?.Invoke(reply.Msg);
        }

        /// <summary>Posts on the thread pool; the callbacks run there.</summary>
        private static void Send(string route, object payload, Action<JToken> ok = null, Action<string> err = null)
        {
            Task.Run(() => Handle(Post(route, payload), ok, err));
        }

        /// <summary>Posts and waits: whether it succeeded, with its result.</summary>
        private static bool Try(string route, object payload, out JToken result, Action<string> err = null)
        {
            var reply = Post(route, payload);
            result = reply.Result;
            Handle(reply, null, err);
            return reply.Ok;
        }

        /// <summary>Posts and waits: the result, or null after err got the message or when the result is null.</summary>
        private static JToken Fetch(string route, object payload, Action<string> err = null)
        {
            return Try(route, payload, out JToken result, err) && result?.Type != JTokenType.Null ? result : null;
        }

        /// <summary>
        /// The (bool, data) callback form: true with the whole answer (read as ["result"]...), or
        /// false with the message, or with {errorCode, errorInfo} where the caller reads that.
        /// </summary>
        private static void SendFlag(string route, object payload, Action<bool, object> callback, bool errorInfo = false)
        {
            Task.Run(() =>
            {
                var reply = Post(route, payload);
                if (reply.Ok) callback?.Invoke(true, Plain(reply.Body));
                else Handle(reply, null, msg => callback?.Invoke(false, errorInfo ? ErrorInfo(reply) : (object)msg));
            });
        }

        /// <summary>
        /// The error dictionary that publishing callers read: errorCode, errorInfo and the result's
        /// plain values (such as serialNumber).
        /// </summary>
        private static Dictionary<string, string> ErrorInfo(Reply reply)
        {
            var info = new Dictionary<string, string> { ["errorCode"] = reply.Code.ToString(), ["errorInfo"] = reply.Msg };
            if (reply.Result is JObject result)
            {
                foreach (var property in result.Properties().Where(p => p.Value is JValue))
                    info[property.Name] = (string)property.Value;
            }
            return info;
        }

        /// <summary>Async publish form whose error callback takes ErrorInfo.</summary>
        private static void SendPublish(string route, object payload, Action<JToken> ok, Action<Dictionary<string, string>> err)
        {
            Task.Run(() =>
            {
                var reply = Post(route, payload);
                if (reply.Ok) ok?.Invoke(reply.Result);
                else if (reply.Code != AuthExpiredCode) err?.Invoke(ErrorInfo(reply));
            });
        }

        /// <summary>
        /// Turns JSON into plain values for callers that read results through dynamic: objects
        /// become JsonDictionary, arrays lists, numbers int (or long) and the rest their value.
        /// </summary>
        private static object Plain(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var dictionary = new JsonDictionary();
                    foreach (var property in obj.Properties()) dictionary[property.Name] = Plain(property.Value);
                    return dictionary;
                case JArray array:
                    return array.Select(Plain).ToList();
                case JValue value when value.Type == JTokenType.Integer:
                    long number = value.Value<long>();
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                case JValue value:
                    return value.Value;
                default:
                    return null;
            }
        }

        /// <summary>A list result typed for the caller; an empty list when there is none.</summary>
        private static List<T> ListOf<T>(JToken token)
        {
            return token is JArray ? token.ToObject<List<T>>() : new List<T>();
        }

        /// <summary>
        /// Copies each value of data onto the public static member of the same name (any case) of
        /// type: properties and fields are set, nested classes and object members filled in turn.
        /// </summary>
        private static void Fill(Type type, JObject data)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            foreach (var property in data.Properties())
            {
                var member = (MemberInfo)type.GetProperty(property.Name, flags) ?? type.GetField(property.Name, flags);
                var nested = type.GetNestedType(property.Name, BindingFlags.Public | BindingFlags.IgnoreCase);
                if (member is PropertyInfo prop && prop.CanWrite)
                    prop.SetValue(null, ValueFor(prop.PropertyType, prop.GetValue(null), property.Value));
                else if (member is FieldInfo field && !field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, ValueFor(field.FieldType, field.GetValue(null), property.Value));
                else if (nested != null && property.Value is JObject inner)
                    Fill(nested, inner);
            }
        }

        private static object ValueFor(Type type, object current, JToken value)
        {
            if (current == null || !(value is JObject obj) || type == typeof(string)) return value.ToObject(type);
            using (var reader = obj.CreateReader()) JsonSerializer.CreateDefault().Populate(reader, current);
            return current;
        }
    }

    /// <summary>A JSON object read through dynamic: a missing key reads as null.</summary>
    public class JsonDictionary : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }
}
