using System.Collections.Generic;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>AI study through HttpRequest, read as its view models read the answers.</summary>
    public partial class HttpRequestTests
    {
        [Fact]
        public void AiStudyStartsShowsItsPageAndSplitsTheProgress()
        {
            server.Seed(RequestUrl.AiStartStudy, 0);
            server.Seed(RequestUrl.AiTrainingProgress, JArray.Parse("[{userId: 's1', userName: 'Ann', finished: true}, {userId: 's2', userName: 'Bob'}]"));
            server.Seed(RequestUrl.AiKnowledgeCourseware, JObject.Parse("{knowledgeCoursewares: [{resourceId: 'r1', h5Url: 'k.html', whiteBoardId: 'w1'}]}"));

            // AiStudyPanelViewModel.StartAiStudy
            Assert.Equal(0, Wait<int>(done => HttpRequest.startAiStudy(done, err => done(-1))));

            // AiStudyStaticsViewModel.StartTimer
            var progress = Wait<List<KeyValue>>(done => HttpRequest.getTrainingProgress(done, err => done(null)));
            Assert.Equal("Bob", progress.Single(w => w.Data == "False").Value);
            Assert.Equal("Ann", progress.Single(w => w.Data == "True").Value);

            // AiExeriseListViewModel.RefreshAiAtlas
            string json = Wait<string>(done => HttpRequest.getKnowledgeCourseware(done, err => done(null)));
            var atlasResult = JsonConverter.Deserialize<dynamic>(json)["result"]["knowledgeCoursewares"];
            Assert.Equal(("r1", "w1"), ((string)atlasResult[0]["resourceId"], (string)atlasResult[0]["whiteBoardId"]));
        }
    }
}
