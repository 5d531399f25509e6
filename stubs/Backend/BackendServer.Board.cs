// Board area of the backend stand-in: the transcoding of uploaded courseware and the courseware
// list, the restore of a room's boards, and the AI study page, progress and knowledge map. Each answer is
// computed from what the program sent before (courseware/add, the whiteboard saves) and the seeds.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>The size the stand-in's transcoder renders every page at.</summary>
        private const string TranscodeResolution = "1280x720";

        partial void BoardRoutes()
        {
            handlers["courseware/transcode"] = body => Transcode(Items("courseware").FirstOrDefault(c => (string)c["id"] == (string)body?["id"]));
            handlers["courseware/list"] = body => new JArray(Items("courseware").Select(Listed));
            handlers["whiteboard/restore"] = body => new JObject
            {
                // The page each courseware board was last left on, and the boards the questions
                // were shown on (relations of resourceId "paperId_topicId").
                ["coursewares"] = new JArray(Requests("whiteboard/saveCourseware").OfType<JObject>().GroupBy(r => (string)r["pageId"])
                    .Select(g => new JObject { ["whiteBoardId"] = g.Key, ["currentIndex"] = g.Last()["currentIndex"] })),
                ["topics"] = new JArray(Requests("whiteboard/saveRelationList").OfType<JObject>()
                    .Where(r => (string)r["type"] == "Topic" || (string)r["type"] == "MultiTopic")
                    .SelectMany(r => r["relations"] as JArray ?? new JArray())
                    .Select(Topic))
            };
            handlers["ai/knowledgeCourseware"] = body => KnowledgeAtlas();
            // The AI study page is the page of the (first) knowledge map.
            handlers["ai/h5Url"] = body => new JObject { ["h5Url"] = KnowledgeAtlas()?["knowledgeCoursewares"]?.FirstOrDefault()?["h5Url"] };
            // Once AI study started, the room's students (member/onlinePage), each finished once the
            // far side reported it as the student's client would (ai/finish {userId}).
            handlers["ai/trainingProgress"] = body => new JArray(Requests("ai/startStudy").Count == 0 ? new JObject[0] : OnlineSeed().Select(s => new JObject
            {
                ["userId"] = s["userId"],
                ["userName"] = s["userName"],
                ["finished"] = Requests("ai/finish").Any(f => (string)f?["userId"] == (string)s["userId"])
            }));
        }

        private static JObject Topic(JToken relation)
        {
            string[] ids = ((string)relation["resourceId"] ?? "").Split(new[] { '_' }, 2);
            return new JObject { ["paperId"] = ids[0], ["topicId"] = ids.Length > 1 ? ids[1] : null, ["whiteBoardId"] = relation["whiteBoardId"] };
        }

        /// <summary>
        /// The transcoding of a stored courseware: finished, its pages read from the uploaded object
        /// (a file:// address), the H5 address being the object's.
        /// </summary>
        private static JObject Transcode(JObject courseware)
        {
            if (courseware == null) return null;
            string address = (string)courseware["remoteAddress"];
            return new JObject { ["status"] = "finished", ["h5Url"] = address, ["pages"] = PageCount(address), ["resolution"] = TranscodeResolution };
        }

        /// <summary>A stored courseware as the list gives it: the add body's fields under the list's names, and what transcoding made.</summary>
        private static JObject Listed(JObject courseware)
        {
            var transcoded = Transcode(courseware);
            return new JObject
            {
                ["id"] = courseware["id"],
                ["descript"] = courseware["name"],
                ["url"] = courseware["remoteAddress"],
                ["type"] = courseware["type"],
                ["roomID"] = courseware["roomNo"],
                ["h5Url"] = transcoded["h5Url"],
                ["maxPage"] = transcoded["pages"],
                ["extraData"] = new JObject { ["resolution"] = transcoded["resolution"] }.ToString(Formatting.None)
            };
        }

        /// <summary>
        /// Pages of the document at a file:// address: the slide or page count an Office file keeps
        /// in docProps/app.xml, the page objects of a PDF; 1 when it can't be read.
        /// </summary>
        private static int PageCount(string address)
        {
            try
            {
                string path = new Uri(address).LocalPath;
                byte[] bytes = File.ReadAllBytes(path);
                int count;
                if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K')
                {
                    using (var zip = new ZipArchive(new MemoryStream(bytes)))
                    using (var app = zip.GetEntry("docProps/app.xml")?.Open())
                    {
                        var properties = XDocument.Load(app).Root.Elements();
                        count = (int?)properties.FirstOrDefault(e => e.Name.LocalName == "Slides" || e.Name.LocalName == "Pages") ?? 0;
                    }
                }
                else
                {
                    count = Regex.Matches(Encoding.Latin1.GetString(bytes), @"/Type\s*/Page(?![a-zA-Z])").Count;
                }
                return Math.Max(count, 1);
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// The seeded knowledge map {knowledgeCoursewares: [{resourceId, h5Url}]}; an entry whose
        /// board was saved (whiteboard/saveRelation of type Analyses) names it as whiteBoardId.
        /// </summary>
        private JObject KnowledgeAtlas()
        {
            var atlas = Seeded("ai/knowledgeCourseware")?.DeepClone() as JObject;
            foreach (var entry in (atlas?["knowledgeCoursewares"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var saved = Requests("whiteboard/saveRelation").OfType<JObject>().LastOrDefault(r => (string)r["type"] == "Analyses" && (string)r["resourceId"] == (string)entry["resourceId"]);
                if (saved != null) entry["whiteBoardId"] = saved["whiteBoardId"];
            }
            return atlas;
        }
    }
}
