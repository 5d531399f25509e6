/*
 * Drives the teacher's classroom interactions against a test backend that each test starts and
 * seeds fresh. The tests call the same HttpRequest and view-model entry points the app uses. Most
 * tests act first, then call TeacherInit again to check that the state written into RoomInfo on
 * entry matches what the backend recorded. Student-side actions go through Student requests, and
 * Wait turns each asynchronous callback into a returned value. Expected names, counts and class
 * ids all come from the shipped seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils;
using CaltaTo.Utils.Http;
using Xunit;
using static CaltaTo.Tests.TestBackend;

namespace CaltaTo.Tests
{
    /// <summary>Roll call, red packets, coins and the small-class PK on the shipped seed.</summary>
    public class InteractionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own started, seeded
        /// backend, which Dispose stops. The static RoomInfo still carries values across tests,
        /// which is why the constructor enters the room again.
        /// </summary>
        private readonly BackendServer server = TestBackend.Start().Seeded();

        public InteractionTests()
        {
            // Entering as the teacher loads RoomInfo from the seed, and a negative result means
            // the entry failed. LoginTests show 0 for a newly created room and 1 for an already
            // activated one.
            Assert.True(TeacherInit() >= 0);
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void RollCallCountsTheSignInsAndNamesThoseMissing()
        {
            // CalloverPopViewModel.CallOver
            dynamic ret = HttpRequest.SaveUserSignInfo(30);
            // The 30-second roll call must start fresh, with no sign still running from the seed
            // or an earlier test.
            Assert.False(ret["existedSign"] == Const.SIGNING);
            // getSignResult and FinishSignInfo take no id, so the roll call id has to be kept in
            // RoomInfo for them.
            RoomInfo.UserSignId = ret["userSignId"];
            Assert.Equal(3, (int)ret["totalMember"]);

            // Student 3001, one of the three seeded students, signs in, so the result reads 1
            // signed out of 3.
            Student("sign/studentSign", new { userSignId = RoomInfo.UserSignId, userId = "3001" });
            Assert.Equal((1, 3), Wait<(int, int)>(done => HttpRequest.getSignResult((signed, total) => done((signed, total)))));
            // MainViewModel.RecoverCallOver on entering again
            RoomInfo.UserSignId = null;
            // The id was cleared first, so a matching id here proves that re-entry restored it
            // from the backend.
            TeacherInit();
            Assert.Equal((string)ret["userSignId"], RoomInfo.UserSignId);
            // The range allows up to two seconds to pass between starting the 30-second roll call
            // and entering again.
            Assert.InRange(RoomInfo.SignInfo.FindValue("leftTime").ToInt32(), 28, 30);
            dynamic count = HttpRequest.GetUserCount();
            // This tuple is ordered total then signed, the reverse of the pair from getSignResult.
            Assert.Equal((3, 1), ((int)count["students"], (int)count["studentSigns"]));

            // CallOverViewModel.SetCallOver
            string data = Wait<string>(done => HttpRequest.FinishSignInfo(done, () => done(null)));
            var names = new List<string>();
            // The finish response lists the students who did not sign. Ann (3001) is therefore
            // absent, and the other two appear in seed order.
            foreach (var not in JsonConverter.Deserialize<dynamic>(data)["result"]["studentList"]) names.Add((string)not);
            Assert.Equal(new[] { "Bob", "Cid" }, names);
        }

        [Fact]
        public void RedPacketIsSentOnlyWithoutBlockedWordsAndLowersTheRoomsCounts()
        {
            // MainViewModel: RedPacketViewModel.InitSmallClassList
            var classes = Wait<List<KeyValue>>(done => HttpRequest.getSmallClassList(done));
            // The seed's two small classes map ids to display names. SendRedPacket below takes
            // those ids joined by a comma.
            Assert.Equal(new[] { ("sc-1", "一班"), ("sc-2", "二班") }, classes.Select(c => (c.Key, c.Value)));

            // RedPacketViewModel.CheckForbbidenWord
            object blocked = Wait<object>(done => HttpRequest.CheckRedPacketSendWords("笨蛋，快来抢", (ok, info) => done(ok ? info : null)));
            // The check hands back the whole response. A suggest value other than pass blocks the
            // text, and keywords names the word that caused it.
            Assert.NotEqual("pass", Convert.ToString(((dynamic)blocked)["result"]["suggest"]));
            Assert.Equal("笨蛋", Convert.ToString(((dynamic)blocked)["result"]["keywords"]));
            object passed = Wait<object>(done => HttpRequest.CheckRedPacketSendWords("好好学习，天天向上", (ok, info) => done(ok ? info : null)));
            Assert.Equal("pass", Convert.ToString(((dynamic)passed)["result"]["suggest"]));

            // Sending to both classes returns code 1, the counts the room has left, and a flow id
            // that students use to grab the packet (the PK test grabs with it).
            dynamic sent = Wait<object>(done => HttpRequest.SendRedPacket("sc-1,sc-2", "好好学习，天天向上", false, 2, (ok, info) => done(ok ? info : null)));
            Assert.Equal("1", Convert.ToString(sent["result"]["code"]));
            Assert.Equal(("4", "3"), (Convert.ToString(sent["result"]["smallClassCnt"]), Convert.ToString(sent["result"]["fullClassCnt"])));
            Assert.Equal(2, Convert.ToInt32(sent["result"]["teacherSendCnt"]));
            Assert.False(string.IsNullOrEmpty(Convert.ToString(sent["result"]["flowId"])));

            // A later entry reads the counts left.
            TeacherInit();
            // Re-entry stores the remaining counts in RoomInfo.CydeZo as strings, the same values
            // the send returned.
            Assert.Equal(("4", "3"), (RoomInfo.CydeZo.LastSmallClassCount, RoomInfo.CydeZo.LastFullClassCount));
        }

        [Fact]
        public void ACoinAwardLowersWhatTheTeacherHasLeft()
        {
            // CommunicateViewModel.ContextMenuOpening: the coin item shows for a student.
            Assert.Equal(1, RoomInfo.CydeZo.CanSendZXCoin);
            // CommunicateViewModel.MenuClick "AddZXCoin"
            dynamic award = Wait<object>(done => HttpRequest.AwardStudentZXCoin((ok, data) => done(ok ? data : null), "3001"));
            // The award fields come back as strings. For student 3001 they are code 1, integral 5
            // and 45 left in teacherSendCnt, and the message names Ann.
            string code = award["result"]["code"];
            string text = award["result"]["msg"];
            string usedCnt = award["result"]["integral"];
            string surplus = award["result"]["teacherSendCnt"];
            Assert.Equal(("1", "5", "45"), (code, usedCnt, surplus));
            Assert.Contains("Ann", text);
        }

        /// <summary>The PK state that RecoverPraiseTab reads on entering again.</summary>
        private static SmPkStatus EnterAgain()
        {
            // Clears the PK id and re-enters, so the assertion proves the id is restored from the
            // backend. It then returns the PK status that this entry read.
            string pkId = RoomInfo.SmallClass.SmallClassPkId;
            RoomInfo.SmallClass.SmallClassPkId = null;
            TeacherInit();
            Assert.Equal(pkId, RoomInfo.SmallClass.SmallClassPkId);
            return RoomInfo.SmallClass.IsSmallClassPK;
        }

        [Fact]
        public void TheGroupMuteAndTheMicRequestsComeBackOnEnteringAgain()
        {
            // 全员禁言 and 允许要麦, as IsGroupBanSpeech and MainViewModel.InitLive read them.
            HttpRequest.SetUserShutup("GroupShutup", "1001", "");
            // toggleLinkMic gives nothing to wait on, so the backend's receipt of the request is
            // confirmed before re-entry reads it.
            HttpRequest.toggleLinkMic(true);
            server.Received(RequestUrl.LinkMic);
            TeacherInit();
            Assert.True(RoomInfo.IsRoomShutup && RoomInfo.IsAllowLinkMic);

            // Cancelling the group mute on its own turns IsRoomShutup off again on the next entry.
            HttpRequest.SetUserShutup("CancelGroupShutup", "1001", "");
            TeacherInit();
            Assert.False(RoomInfo.IsRoomShutup);
        }

        [Fact]
        public void SmallClassPkPraisesTheClassesWhoseStudentsGotCoinsOnBoardsKeptByPage()
        {
            // InteractionViewModel.CanOpenSmallClassPK
            Assert.True(RoomInfo.IsSchoolOuter && RoomInfo.SmallClass.IsContainsSmclass);

            // SmallClassPkViewModel.SmallClassPkClicked
            dynamic started = Wait<object>(done => HttpRequest.startSmclassPK((ok, data) => done(ok ? data : null)));
            // The PK id from the start response is kept in RoomInfo, because EnterAgain expects it
            // to be restored.
            RoomInfo.SmallClass.SmallClassPkId = started["result"]["pkId"];
            Assert.Equal(SmPkStatus.KaiQiZhong, EnterAgain());

            // The coin to 3003 and the grab by 3001 of a packet sent to sc-1 are the only activity
            // during the PK. Both callbacks pass the data back whether or not ok is set, since
            // only the side effect matters here.
            Wait<object>(done => HttpRequest.AwardStudentZXCoin((ok, data) => done(data), "3003"));
            dynamic packet = Wait<object>(done => HttpRequest.SendRedPacket("sc-1", "好好学习，天天向上", false, 2, (ok, info) => done(info)));
            Student("redPacket/grab", new { flowId = Convert.ToString(packet["result"]["flowId"]), userId = "3001" });

            // EndSmallClassPK
            List<string> winners = Wait<List<string>>(done => HttpRequest.getPraiseList(done, err => done(null)));
            // The praise list comes back as class display names, in the order checked here.
            Assert.Equal(new[] { "二班", "一班" }, winners);
            Assert.Equal(SmPkStatus.JieShu, EnterAgain());
            // Called before GeneratePraiseBoard so that a board controller exists when the praise
            // pages are created.
            TEuBoardWrapper.CreateBoardController();
            TabPage praise = SmallClassPkViewModel.GetInstance().GeneratePraiseBoard(winners);
            var pages = praise.BaseInfo.ToCustomCourseware().WhiteboardList;
            // Each praised class gets one page, so two winners give two pages, each with a page
            // id. The tab shows the first page.
            Assert.Equal(2, pages.Count);
            Assert.All(pages, page => Assert.False(string.IsNullOrEmpty(page.PageId)));
            Assert.Equal(praise.Whiteboard.PageId, pages[0].PageId);

            // RecoverPraiseTab: the same boards by page number.
            server.Received(RequestUrl.BoardRelationList);
            // The board relations recorded for the praise pages become name-to-id pairs. Given
            // these pairs, GeneratePraiseBoard must reuse the same page ids in the same order
            // instead of creating new pages.
            var relations = Wait<List<CoursewarePageRelation>>(done => HttpRequest.getPraiseWhiteBoardRelations(done, err => done(null)));
            var keyValues = relations.Select(r => new KeyValue { Key = r.whiteboardName, Value = r.whiteBoardId }).ToList();
            var recovered = SmallClassPkViewModel.GetInstance().GeneratePraiseBoard(winners, keyValues).BaseInfo.ToCustomCourseware().WhiteboardList;
            Assert.Equal(pages.Select(p => p.PageId), recovered.Select(p => p.PageId));
        }
    }
}
