using System;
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
    /// <summary>
    /// Votes, small-class PK and AI study through HttpRequest, read as their view models
    /// read the answers.
    /// </summary>
    public partial class HttpRequestTests
    {
        [Fact]
        public void AStoppedVoteThatFailsHandsTheErrorInfoToShow()
        {
            server.SeedFailure(RequestUrl.VoteStop, 500, "投票已结束");

            // MainViewModel.StopVote
            object info = Wait<object>(done => HttpRequest.StopVote((ok, data) => done(ok ? null : data), "v-1"));
            Assert.Equal("投票已结束", (string)((dynamic)info)["errorInfo"]);
            Assert.Equal("v-1", (string)server.Requests(RequestUrl.VoteStop).Single()["voteId"]);
        }

        [Fact]
        public void AFailedSmallClassPkStartHandsTheErrorInfoToShow()
        {
            server.SeedFailure(RequestUrl.PkStart, 500, "小班不足");
            dynamic failed = Wait<object>(done => HttpRequest.startSmclassPK((ok, data) => done(ok ? null : data)));
            Assert.Equal("小班不足", (string)failed["errorInfo"]);
        }

        [Fact]
        public void AiStudyStartsShowsItsPageAndSplitsTheProgress()
        {
            server.Seed(RequestUrl.AiStartStudy, 0);
            server.Seed(RequestUrl.AiTrainingProgress, JArray.Parse("[{userId: 's1', userName: 'Ann', finished: true}, {userId: 's2', userName: 'Bob'}]"));
            server.Seed(RequestUrl.AiKnowledgeCourseware, JObject.Parse("{knowledgeCoursewares: [{resourceId: 'r1', h5Url: 'k.html', whiteBoardId: 'w1'}]}"));

            // AiStudyPanelViewModel.StartAiStudy
            Assert.Equal(0, Wait<int>(done => HttpRequest.startAiStudy(done, err => done(-1))));
            // The study page is the knowledge map's.
            Assert.Equal("k.html", Wait<string>(done => HttpRequest.getAiStudyAiH5Url(done, err => done(null))));

            // AiStudyStaticsViewModel.StartTimer
            var progress = Wait<List<KeyValue>>(done => HttpRequest.getTrainingProgress(done, err => done(null)));
            Assert.Equal("Bob", progress.Single(w => w.Data == "False").Value);
            Assert.Equal("Ann", progress.Single(w => w.Data == "True").Value);

            // AiExeriseListViewModel.RefreshAiAtlas
            string json = Wait<string>(done => HttpRequest.getKnowledgeCourseware(done, err => done(null)));
            var atlasResult = JsonConverter.Deserialize<dynamic>(json)["result"]["knowledgeCoursewares"];
            var courseware = new Courseware();
            courseware.id = atlasResult[0]["resourceId"];
            Assert.False(string.IsNullOrEmpty((string)atlasResult[0]["whiteBoardId"]));
            courseware.whiteboardList = new List<string> { (string)atlasResult[0]["whiteBoardId"] };
            Assert.Equal(("r1", "w1"), (courseware.id, courseware.whiteboardList.Single()));
        }
    }
}
