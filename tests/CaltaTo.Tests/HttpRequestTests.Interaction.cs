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
    /// Roll call, small-class PK and AI study through HttpRequest, read as their view models
    /// read the answers.
    /// </summary>
    public partial class HttpRequestTests
    {
        [Fact]
        public void RollCallStartsCountsAndEndsWithTheMissingNames()
        {
            server.Seed(RequestUrl.SignSave, JObject.Parse("{existedSign: 0, userSignId: 'sign-4', totalMember: 3}"));
            server.Seed(RequestUrl.SignResult, JObject.Parse("{signs: 2, total: 3}"));
            server.Seed(RequestUrl.SignFinish, JObject.Parse("{studentList: ['Ann']}"));

            // CalloverPopViewModel.CallOver
            dynamic ret = HttpRequest.SaveUserSignInfo(30);
            Assert.False(ret["existedSign"] == Const.SIGNING);
            RoomInfo.UserSignId = ret["userSignId"];
            Assert.Equal(3, (int)ret["totalMember"]);
            Assert.Equal(30, (int)server.Requests(RequestUrl.SignSave).Single()["seconds"]);

            Assert.Equal((2, 3), Wait<(int, int)>(done => HttpRequest.getSignResult((signed, total) => done((signed, total)))));
            Assert.Equal("sign-4", (string)server.Requests(RequestUrl.SignResult).Single()["userSignId"]);

            // CallOverViewModel.SetCallOver
            string data = Wait<string>(done => HttpRequest.FinishSignInfo(done, () => done(null)));
            var names = new List<string>();
            foreach (var not in JsonConverter.Deserialize<dynamic>(data)["result"]["studentList"])
            {
                names.Add((string)not);
            }
            Assert.Equal(new[] { "Ann" }, names);

            server.SeedFailure(RequestUrl.SignFinish, 500, "busy");
            Assert.Null(Wait<string>(done => HttpRequest.FinishSignInfo(done, () => done(null))));
        }

        [Fact]
        public void SmallClassPkStartsAndItsPraiseBoardsAreReadByPage()
        {
            // SmallClassPkViewModel.SmallClassPkClicked, then EndSmallClassPK and RecoverPraiseTab
            server.Seed(RequestUrl.PkStart, JObject.Parse("{pkId: 'pk-7'}"));
            server.Seed(RequestUrl.PraiseList, JArray.Parse("['一班', '二班']"));
            server.Seed(RequestUrl.PraiseRelations, JArray.Parse("[{whiteboardName: '1', whiteBoardId: 'b1'}]"));
            dynamic started = Wait<object>(done => HttpRequest.startSmclassPK((ok, data) => done(ok ? data : null)));
            RoomInfo.SmallClass.SmallClassPkId = started["result"]["pkId"];

            Assert.Equal(new[] { "一班", "二班" }, Wait<List<string>>(done => HttpRequest.getPraiseList(done, err => done(null))));
            Assert.Equal("pk-7", (string)server.Requests(RequestUrl.PraiseList).Single()["pkId"]);
            var relation = Wait<List<CoursewarePageRelation>>(done => HttpRequest.getPraiseWhiteBoardRelations(done, err => done(null))).Single();
            Assert.Equal(("1", "b1"), (relation.whiteboardName, relation.whiteBoardId));
        }

        [Fact]
        public void AiStudyStartsShowsItsPageAndSplitsTheProgress()
        {
            server.Seed(RequestUrl.AiStartStudy, 0);
            server.Seed(RequestUrl.AiH5Url, JObject.Parse("{h5Url: 'http://127.0.0.1/ai.html'}"));
            server.Seed(RequestUrl.AiTrainingProgress, JArray.Parse("[{userId: 's1', userName: 'Ann', finished: true}, {userId: 's2', userName: 'Bob'}]"));
            server.Seed(RequestUrl.AiKnowledgeCourseware, JObject.Parse("{knowledgeCoursewares: [{resourceId: 'r1', h5Url: 'k.html', whiteBoardId: 'w1'}]}"));

            // AiStudyPanelViewModel.StartAiStudy
            Assert.Equal(0, Wait<int>(done => HttpRequest.startAiStudy(done, err => done(-1))));
            Assert.Equal("http://127.0.0.1/ai.html", Wait<string>(done => HttpRequest.getAiStudyAiH5Url(done, err => done(null))));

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
