/*
 * Drives HttpRequest and the static managers the way the view models call them, against a backend
 * that each test starts and stops. The tests check what the backend received or returned. Calls
 * that report through callbacks are turned into return values by Wait. Some managers take their UI
 * hooks as static delegates, which the tests replace. The auth-expired hook given at start-up only
 * counts, so one test can check that it fires once, and tests that rely on static state such as
 * RoomInfo reset it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>HttpRequest and the managers as the view models call them.</summary>
    public partial class HttpRequestTests : IDisposable
    {
        private readonly BackendServer server;
        private int authExpired;

        public HttpRequestTests()
        {
            // The count rises each time the backend reports an expired session.
            server = TestBackend.Start(() => authExpired++);
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Passes the call a done callback and returns the value given to it.
        /// </summary>
        private static T Wait<T>(Action<Action<T>> call) => TestBackend.Wait(call);

        [Fact]
        public void OnlineMembersAndNickNamesAreReadAsTheCommunicationPanelReadsThem()
        {
            // Seeds the online list with one tagged iOS user and one untagged PC user.
            server.Seed(RequestUrl.OnlineUsers, JArray.Parse("[{userId: 's1', userName: 'Ann', containsTag: 1, plat: 'ios'}, {userId: 's3', userName: 'Cy', containsTag: 0, plat: 'pc'}]"));

            List<MemberData> online = Wait<List<MemberData>>(done => HttpRequest.getOnlineUsersPage(done, () => done(null)));
            Assert.Equal(("s1", 1, "ios"), (online[0].userId, online[0].containsTag, online[0].plat));
            List<KeyValue> users = null;
            // There is no Wait here: users is read right after the call, so the callback must
            // already have run.
            HttpRequest.getUserNickNames(new List<string> { "s3" }, found => users = found);
            Assert.Equal(("s3", "Cy"), (users.Single().Key, users.Single().Value));
            // Data keeps the user's raw record, which includes plat.
            Assert.Contains("\"plat\":\"pc\"", users.Single().Data);
        }

        [Fact]
        public void QuestionsAreListedPublishedAndCounted()
        {
            server.Seed(RequestUrl.Papers, JObject.Parse("{totalPages: 3, topPaperList: [], paperList: [{paperId: 'p1', paperName: 'Unit 1'}]}"));
            server.Seed("paper/topics", JArray.Parse("[{topicId: 't1', standardAnswer: 'A'}]"));
            // Three hand-ins for a topic whose standard answer is A: one with no answer, one
            // correct and one wrong.
            HandIn(new { paperId = "p1", topicId = "t1", userId = "s1", userName = "Ann" });
            HandIn(new { paperId = "p1", topicId = "t1", userId = "s2", userName = "Bob", answer = "A" });
            HandIn(new { paperId = "p1", topicId = "t1", userId = "s3", userName = "Cid", answer = "B" });
            // The push is made to fail with TopicAnsweringCode, a message and extra data carrying
            // a serialNumber.
            server.SeedFailure(RequestUrl.TopicPush, HttpRequest.TopicAnsweringCode, "已有题目作答中", JObject.Parse("{serialNumber: 'S-5'}"));

            dynamic papers = HttpRequest.GetPapers(10, 1, err => { });
            Assert.Equal(3, (int)papers["totalPages"]);
            // Every listed paper must be p1 and must carry no "missing" field.
            foreach (var item in papers["paperList"]) Assert.True(item["paperId"] == "p1" && item["missing"] == null);

            var question = new Examination { PaperId = "p1", TopicId = "t1" };
            HttpRequest.getTopicCourseResult("p1", "t1", question, err => { });
            // MemberJoin 3 counts every hand-in, SubmitedCount 2 only those with an answer, and
            // CorrectCount 1 only the one matching A.
            Assert.Equal((3, 2, 1), (question.Static.MemberJoin, question.Static.SubmitedCount, question.Static.CorrectCount));
            // Answers are counted per answer text, in the order A then B.
            Assert.Equal(new[] { ("A", 1), ("B", 1) }, question.Static.AnswersheetStaticsItems.Select(i => (i.AnswerText, i.Count)));

            var error = Wait<Dictionary<string, string>>(done => HttpRequest.pushTopic("p1", "t1", 20, 60, "Unit 1", 1, false, () => done(null), done));
            // The error dictionary merges the failure's code and message with the fields of its
            // extra data.
            Assert.Equal(("7509", "已有题目作答中", "S-5"), (error["errorCode"], error["errorInfo"], error["serialNumber"]));
        }

        [Fact]
        public void UploadedCoursewareIsListedUntilRemoved()
        {
            dynamic added = HttpRequest.AddCourseware("{\"name\": \"lesson.pptx\", \"roomNo\": \"2001\", \"type\": 1}");
            string id = added["id"];
            Assert.False(string.IsNullOrEmpty(id));

            // The removal must report success, after which the list is empty.
            Assert.True(Wait<bool>(done => HttpRequest.RemoveCourseware(id, () => done(true), err => done(false))));
            Assert.Empty(HttpRequest.RequestCoursewareInfo().result);
        }

        [Fact]
        public void AiExercisesAreLoadedAndPagedThroughTheManager()
        {
            server.Seed(RequestUrl.AiWorkTopics, JArray.Parse("[{paperId: 'a1', serialNumber: 'n1', publishStatus: 1}, {paperId: 'a2'}]"));

            var exercises = new ObservableCollection<AiExercise>(Wait<List<AiExercise>>(done => HttpRequest.getWorkTopicList(done, err => done(null))));
            // publishStatus 1 reads as Publish; the second item has no status and isn't checked.
            Assert.Equal(AiExerisePublishStatus.Publish, exercises[0].PublishStatus);

            var shown = new List<string>();
            int scrolledTo = -1;
            AiExerciseManager.SetAdress = page => shown.Add(page.PaperId);
            AiExerciseManager.ScrollToIndex = index => scrolledTo = index;
            Action<AiExercise> select = page => AiExerciseManager.SetSelected(exercises);
            // SwitchToPage shows a1 through SetAdress; the GoToNext that follows moves to a2.
            AiExerciseManager.SwitchToPage(exercises[0], true, select);
            AiExerciseManager.GoToNext(exercises, true, select);
            // At the last exercise GoToNext goes nowhere: neither SetAdress nor this callback
            // runs, so shown stays a1, a2.
            AiExerciseManager.GoToNext(exercises, true, page => shown.Add("past the end"));

            Assert.Equal(new[] { "a1", "a2" }, shown);
            // The active page is the last one reached, and ScrollToIndex received its index 1.
            Assert.Equal((exercises[1], 1), (AiExerciseManager.ActivePage, scrolledTo));
        }

        [Fact]
        public void StandardCoursewarePagesLoadTheirFileThenShowTheirBoards()
        {
            TEuBoardWrapper.CreateBoardController();
            var doc = new StandardCoursewarePage { PageNo = 1, Type = "h5Doc", PageData = "{courseware: {id: 'c1', h5Url: 'doc/doc', resolution: '1024x768', maxPage: 2}, index: 1}" };
            var test = new StandardCoursewarePage { PageNo = 2, Type = "class_in_test", PageData = "{paperId: 'p1', h5Url: 'doc/test'}" };
            var pages = new ObservableCollection<StandardCoursewarePage> { doc, test };
            StandardCoursewarePage shown = null, addressed = null;
            StandardCoursewareManager.SetAdress = page => addressed = page;
            // Plays the view model's relation step: a page's board is the first board of its
            // loaded file.
            StandardCoursewareManager.SetCoursewarePageRelation = page => page.WhiteBoardId = WhiteboardManager.GetFileBoardList(page.FileId)[0];

            // The first show adds the file; its file-added event shows the page again.
            StandardCoursewareManager.SwitchToPage(doc, true, page => shown = page);
            // Nothing is shown yet; the page waits in LoadingFileList under its FileId.
            Assert.Null(shown);
            Assert.Same(doc, StandardCoursewareManager.LoadingFileList.Single(p => p.FileId == doc.FileId));
            // Removing it by hand lets the second SwitchToPage take the path of a loaded file,
            // which shows the page and makes its board current.
            StandardCoursewareManager.LoadingFileList.Remove(doc);
            StandardCoursewareManager.SwitchToPage(doc, true, page => shown = page);
            Assert.Equal((doc, doc.WhiteBoardId), (shown, WhiteboardManager.GetCurrentPage()));

            StandardCoursewareManager.GoToNext(pages, true, page => shown = page);
            // The test page passes through both SetAdress and the callback, and its PageData
            // parses into exam data with PaperId p1.
            Assert.Equal((test, test, "p1"), (shown, addressed, StandardCoursewareManager.ToExamPageData(test.PageData).PaperId));
            Assert.Equal(test.WhiteBoardId, WhiteboardManager.GetCurrentPage());
        }

        [Fact]
        public void AFailureCodeReachesTheErrorCallbackWithItsMessage()
        {
            // 500 stands for an ordinary failure; VotingCode is the code that also triggers
            // StopVoteAction below.
            server.SeedFailure(RequestUrl.VoteStop, 500, "投票已结束");
            server.SeedFailure(RequestUrl.PkStart, HttpRequest.VotingCode, "当前已有投票进行中", JObject.Parse("{voteId: 'v-3'}"));

            object info = Wait<object>(done => HttpRequest.StopVote((ok, data) => done(ok ? null : data), "v-1"));
            // On failure StopVote passes the failure data, whose errorInfo is the seeded message.
            Assert.Equal("投票已结束", ((dynamic)info)["errorInfo"]);
            // The request body carries the vote id that was given to StopVote.
            Assert.Equal("v-1", (string)server.Requests(RequestUrl.VoteStop).Single()["voteId"]);

            // A running vote also asks the UI to stop it.
            var stopped = Wait<string>(done =>
            {
                // StopVoteAction receives the vote id from the failure data together with the
                // message.
                CommonBLL.GetInstance().StopVoteAction = (voteId, msg) => done(voteId + ":" + msg);
                HttpRequest.startSmclassPK((ok, data) => { });
            });
            Assert.Equal("v-3:当前已有投票进行中", stopped);
        }

        [Fact]
        public void AnExpiredSessionCallsTheAuthExpiredCallbackOnceAndNoErrorCallback()
        {
            int errors = 0;
            server.SeedFailure(RequestUrl.AppConfig, HttpRequest.AuthExpiredCode, "鉴权已过期");
            // Both calls return null; the expired session is reported only through the auth hook,
            // never through the error callback.
            Assert.Null(HttpRequest.getAppConfig(err => errors++));
            Assert.Null(HttpRequest.getAppConfig(err => errors++));

            // Two expired responses give one auth-expired call, so the hook fires once.
            Assert.Equal((1, 0), (authExpired, errors));
        }

        [Fact]
        public void UserActionsArePostedToPosturl()
        {
            UserActionManager.posturl = RequestUrl.adress + "useraction/report";
            // The second argument arrives as courseId and the last as values.optType.
            UserActionManager.StartAnswerSheet("1001", "c-1", "l-1", 1, 2);

            server.Received("useraction/report");
            var report = server.Requests("useraction/report").Single();
            Assert.Equal(("StartAnswerSheet", "c-1", 2), ((string)report["eventType"], (string)report["courseId"], (int)report["values"]["optType"]));
        }

        [Fact]
        public void MembersAreCountedOnceAndPaged()
        {
            // RoomInfo is static, so the test clears it before counting.
            RoomInfo.MemberDictionary.Clear();
            RoomInfo.OnlineCount = 0;
            for (int i = 0; i < MemberOperation.PageSize + 2; i++)
                Assert.True(MemberOperation.UpdateMember(new Member { ID = "m" + i, Role = MemberRoles.Student, EnterClassTime = DateTime.Now.AddSeconds(i) }));
            // A second m0 is rejected as a duplicate.
            Assert.False(MemberOperation.UpdateMember(new Member { ID = "m0" }));
            // OfflineMember returns the stored member. Calling it a second time for m1 must not
            // lower the count again, which leaves (PageSize + 2) - 1.
            Assert.Same(RoomInfo.MemberDictionary["m1"], MemberOperation.OfflineMember("m1"));
            MemberOperation.OfflineMember("m1");
            Assert.Equal(MemberOperation.PageSize + 1, RoomInfo.OnlineCount);

            // The pages hold the online members only: m1 is left out.
            var list = new ObservableCollection<Member>();
            MemberOperation.RefreshCurrentPage(list);
            // With PageSize + 1 online members the first page is full and ends in a NextPage item.
            Assert.Equal(ListItemType.NextPage, list.Last().ListItemType);
            bool switched = false;
            MemberOperation.ShowNextPage(list, s => switched = s);
            Assert.True(switched);
            // The second page holds a PrevPage item and the one remaining member, whose
            // ListItemType is the default 0.
            Assert.Equal(new ListItemType[] { ListItemType.PrevPage, 0 }, list.Select(m => m.ListItemType));

            // A member who leaves twice is dropped and uncounted once.
            var last = list[1];
            MemberOperation.RemoveMember(last, list);
            MemberOperation.RemoveMember(last, list);
            // After the double remove the page keeps only PrevPage, and the count has fallen just
            // once, to PageSize.
            Assert.Equal((1, MemberOperation.PageSize), (list.Count, RoomInfo.OnlineCount));
        }

        [Fact]
        public void VolumeAndRoundTripBecomeLevels()
        {
            var common = CommonBLL.GetInstance();
            // Volume levels: 0 gives 0, 1 and 20 give 1, 21 gives 2, 100 gives 5, and an empty
            // string gives 0.
            Assert.Equal(new[] { 0, 1, 1, 2, 5, 0 }, new[] { "0", "1", "20", "21", "100", "" }.Select(common.CalVoliceVolume));
            // Round-trip levels: 50 gives 0, 51 gives 1, 300 gives 3, 500 gives 4, 501 gives 5,
            // and a non-number also gives 5.
            Assert.Equal(new[] { 0, 1, 3, 4, 5, 5 }, new[] { "50", "51", "300", "500", "501", "x" }.Select(common.CalTestNetWorkNum));
        }
    }
}
