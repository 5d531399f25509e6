// Stand-in for the classroom backend server that HttpRequest and UserActionManager talk to. It
// keeps in memory what each request sent and answers in the envelope {code, msg, result} with
// data an earlier request or a seeding put there; it never makes answers up.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    /// <summary>
    /// Answers POST /{route}. Every body is recorded under its route. The answer's result is, in
    /// this order: a failure seeded for the route ({code, msg, result}), what the route's handler
    /// computes (the area files BackendServer.*.cs), a result seeded for it,
    /// the route's collection (courseware and whiteboards: add/modify store the body, remove drops
    /// it; the whiteboards' list returns them), the server's clock for common/timestamp, else null.
    /// Test routes: __seed {route, result} or {route, code, msg, result}; __requests?route=.
    /// </summary>
    public partial class BackendServer
    {
        private static readonly Dictionary<string, (string Kind, string Collection, string Key)> collectionRoutes =
            new Dictionary<string, (string, string, string)>
            {
                ["courseware/add"] = ("add", "courseware", "id"),
                ["courseware/remove"] = ("remove", "courseware", "id"),
                ["whiteboard/add"] = ("add", "whiteboard", "pageId"),
                ["whiteboard/modify"] = ("add", "whiteboard", "pageId"),
                ["whiteboard/list"] = ("list", "whiteboard", "pageId"),
            };

        private readonly object gate = new object();
        private readonly Dictionary<string, List<JToken>> requests = new Dictionary<string, List<JToken>>();
        private readonly Dictionary<string, JToken> results = new Dictionary<string, JToken>();
        private readonly Dictionary<string, JObject> failures = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<JObject>> collections = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, Func<JObject, JToken>> handlers = new Dictionary<string, Func<JObject, JToken>>();
        private int nextId = 1;
        private HttpListener listener;

        public BackendServer()
        {
            BoardRoutes();
            ChatRoutes();
            ExamRoutes();
            InteractionRoutes();
            RoomRoutes();
        }

        // Each area's file registers its routes in handlers: a handler computes the route's result
        // from what the server holds (the seeds, see Seeded, and earlier requests).
        partial void BoardRoutes();
        partial void ChatRoutes();
        partial void ExamRoutes();
        partial void InteractionRoutes();
        partial void RoomRoutes();

        /// <summary>What the route was seeded with, or null.</summary>
        private JToken Seeded(string route)
        {
            return results.TryGetValue(route, out JToken result) ? result : null;
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>The route answers result from now on.</summary>
        public void Seed(string route, JToken result)
        {
            lock (gate)
            {
                failures.Remove(route);
                results[route] = result;
            }
        }

        /// <summary>Seeds every route of a JSON file {route: result, ...}.</summary>
        public void SeedFile(string path)
        {
            foreach (var route in JObject.Parse(File.ReadAllText(path)).Properties())
                Seed(route.Name, route.Value);
        }

        /// <summary>The route answers code and msg (and result) from now on.</summary>
        public void SeedFailure(string route, int code, string msg, JToken result = null)
        {
            lock (gate) failures[route] = new JObject { ["code"] = code, ["msg"] = msg, ["result"] = result };
        }

        /// <summary>The bodies the route received, oldest first.</summary>
        public List<JToken> Requests(string route)
        {
            lock (gate) return requests.TryGetValue(route, out var list) ? list.ToList() : new List<JToken>();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string route = context.Request.Url.AbsolutePath.Trim('/');
            string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JToken body = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
            JObject answer = Answer(route, body, context.Request.QueryString["route"]);
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JObject Answer(string route, JToken body, string queriedRoute)
        {
            switch (route)
            {
                case "__seed":
                    if (body["code"] != null) SeedFailure((string)body["route"], (int)body["code"], (string)body["msg"], body["result"]);
                    else Seed((string)body["route"], body["result"]);
                    return Envelope(null);
                case "__requests":
                    return Envelope(new JArray(Requests(queriedRoute)));
            }
            lock (gate)
            {
                if (!requests.ContainsKey(route)) requests[route] = new List<JToken>();
                requests[route].Add(body);
                if (failures.TryGetValue(route, out JObject failure)) return (JObject)failure.DeepClone();
                if (handlers.TryGetValue(route, out var handler)) return Envelope(handler(body as JObject));
                if (results.TryGetValue(route, out JToken result)) return Envelope(result?.DeepClone());
                if (collectionRoutes.TryGetValue(route, out var target)) return Envelope(Collection(target.Kind, target.Collection, target.Key, body as JObject));
                if (route == "common/timestamp") return Envelope(DateTimeOffset.Now.ToUnixTimeMilliseconds());
                return Envelope(null);
            }
        }

        /// <summary>The kept collection of that name, made empty at first use.</summary>
        private List<JObject> Items(string name)
        {
            if (!collections.ContainsKey(name)) collections[name] = new List<JObject>();
            return collections[name];
        }

        private JToken Collection(string kind, string name, string key, JObject body)
        {
            var items = Items(name);
            string id = (string)body?.GetValue(key, StringComparison.OrdinalIgnoreCase);
            Func<JObject, bool> same = item => (string)item.GetValue(key, StringComparison.OrdinalIgnoreCase) == id;
            switch (kind)
            {
                case "add":
                    var item = (JObject)body.DeepClone();
                    if (id == null) item[key] = (nextId++).ToString();
                    items.RemoveAll(i => id != null && same(i));
                    items.Add(item);
                    return item;
                case "remove":
                    items.RemoveAll(i => same(i));
                    return null;
                default:
                    return new JArray(items.Select(i => i.DeepClone()));
            }
        }

        private static JObject Envelope(JToken result)
        {
            return new JObject { ["code"] = 0, ["msg"] = "", ["result"] = result };
        }
    }
}
