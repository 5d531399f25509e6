/*
 * Tests the courseware round trip: a small PDF is uploaded, registered and transcoded, then listed
 * and shown as board pages. The page and question boards saved during a lesson are then restored
 * on entering again. AI study's atlas board and its progress are checked the same way. These tests
 * use the server, the Wait helper and the per-test setup of the other HttpRequestTests part, so
 * each runs against a fresh backend. Tests that call WhiteboardManager create the board controller
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Http;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>Courseware upload and list, the restore of the tabs, AI study and its atlas tab.</summary>
    public partial class HttpRequestTests
    {
        /// <summary>A two-page PDF uploaded as UploadCourseware and OnFileUploadResult do; its id.</summary>
        private static string Upload(string name)
        {
            // Ticks keep each temporary file name distinct. The PDF text declares a page tree of
            // two page objects, which the transcode test expects back as two pages.
            string local = Path.Combine(Path.GetTempPath(), DateTime.Now.Ticks + ".pdf");
            File.WriteAllText(local, "%PDF-1.4\n1 0 obj << /Type /Pages /Kids [2 0 R 3 0 R] >> endobj\n2 0 obj << /Type /Page >> endobj\n3 0 obj << /Type/Page >> endobj\n");
            string address = Wait<string>(done =>
            {
                // The upload result arrives through the static onUploadComplete hook; on success
                // msg carries the uploaded address, and on failure Wait gets null.
                CosUpload.onUploadComplete = (key, ok, msg) => done(ok ? msg : null);
                CosUpload.Upload(local, "1");
            });
            // The local copy is needed only for the upload itself.
            File.Delete(local);
            dynamic cosFile = HttpRequest.AddCourseware(JsonConverter.Serialize(new
            {
                name,
                roomNo = "2001",
                remoteAddress = $"{address.Substring(0, address.LastIndexOf("/") + 1)}{System.Web.HttpUtility.UrlEncode(Path.GetFileName(local))}",
                suffix = "pdf",
                type = 0
            }));
            // The new courseware's id, which is then used to ask for its transcode result.
            return cosFile["id"];
        }

        [Fact]
        public void AnUploadIsTranscodedIntoABoardFileOfItsPages()
        {
            string id = Upload("lesson.pdf");

            // GetCoursewareTransferResult, then OnFileTransfereResult adds the file to the board.
            string transferMsg = Wait<string>(done => HttpRequest.GetCoursewareTransferResult(id, (ok, msg) => done(ok ? msg : "failed: " + msg)));
            // The transfer result is JSON carrying the h5Url, resolution and page count that
            // AddTranscodeFile takes.
            dynamic tsfRet = JsonConverter.ToDictionary(transferMsg);
            TEuBoardWrapper.CreateBoardController();
            string fileId = WhiteboardManager.AddTranscodeFile(tsfRet["h5Url"], "lesson.pdf", tsfRet["resolution"], (int)tsfRet["pages"]);
            // Two boards, one for each page of the uploaded PDF.
            Assert.Equal(2, WhiteboardManager.GetFileBoardList(fileId).Count);

            // A courseware the server no longer has: no result, but the callback runs.
            Assert.Equal("", Wait<string>(done => HttpRequest.GetCoursewareTransferResult("gone", (ok, msg) => done(ok ? msg : null))));
        }

        [Fact]
        public void TheListShowsATranscodedCoursewareWithWhatTranscodingMade()
        {
            string id = Upload("lesson.pdf");

            // CoursewareListViewModel.RefreshList: an item is listed once its extraData is read.
            var coursewareList = new ObservableCollection<Courseware>();
            // Only items whose extraData deserializes to something are listed; resolution comes
            // from extraData, and the file type is set before the item is added.
            foreach (var item in HttpRequest.RequestCoursewareInfo().result)
            {
                var extraData = JsonConverter.Deserialize<dynamic>(item.extraData);
                if (extraData != null)
                {
                    item.resolution = extraData["resolution"];
                    item.SetCoursewareFileType();
                    coursewareList.AddCourseware(item);
                }
            }

            Courseware listed = coursewareList.Single();
            // Exactly one courseware is listed. Its roomID is the number 2001 from the roomNo
            // string sent at registration, and maxPage equals the PDF's two pages.
            Assert.Equal((id, "lesson.pdf", 2, 2001, CoursewareFileType.PDF), (listed.id, listed.descript, listed.maxPage, listed.roomID, listed.coursewareType));
            Assert.False(string.IsNullOrEmpty(listed.h5Url) || string.IsNullOrEmpty(listed.resolution));
        }

        [Fact]
        public void EnteringAgainRestoresTheCoursewarePageAndTheQuestionBoard()
        {
            // UpdatePage saves a deck's page (twice), AddExamItem a question's board.
            HttpRequest.saveWhiteBoardCourseware("1_deck", 1, err => { });
            server.Received(RequestUrl.BoardCourseware);
            HttpRequest.saveWhiteBoardCourseware("1_deck", 2, err => { });
            // The count of 2 checks that both saves reached the backend.
            server.Received(RequestUrl.BoardCourseware, 2);
            // resourceId joins paper and topic with an underscore; the restore is expected to give
            // them back as separate paperId and topicId.
            HttpRequest.saveWhiteBoardRelationList(new List<CoursewarePageRelation> { new CoursewarePageRelation { whiteBoardId = "5_#DEFAULT", resourceId = "p1_t1" } }, ResourceType.Topic);
            server.Received(RequestUrl.BoardRelationList);

            // UpdatePageInfo: RecoverCourseware, RecoverExamTab.
            RecoverData recoverData = Wait<RecoverData>(done => HttpRequest.restoreWhiteBoardDataList(done, err => done(null)));
            var deck = new Courseware { whiteboardList = new List<string> { "1_deck", "2_deck", "3_deck" } };
            // Every restored courseware whose board belongs to the deck writes its index; the
            // expected 2 means the last save wins.
            foreach (CoursewareData item in recoverData.result.coursewares.Where(w => deck.whiteboardList.Contains(w.whiteBoardId)))
                deck.currentIndex = item.currentIndex;
            Assert.Equal(2, deck.currentIndex);
            Assert.Equal("5_#DEFAULT", recoverData.result.topics.Single(w => w.paperId == "p1" && w.topicId == "t1").whiteBoardId);
        }

        [Fact]
        public void AiStudyOpensItsAtlasTabOnTheStudyPageAndKeepsItForTheNextEntry()
        {
            server.Seeded();
            TEuBoardWrapper.CreateBoardController();

            // WhiteBoardListViewModel.OpenAiStudyAtlas
            string h5Url = Wait<string>(done => HttpRequest.getAiStudyAiH5Url(done, err => done(null)));
            // The atlas page goes onto the default file, so its id must appear in the #DEFAULT
            // board list.
            string pageId = WhiteboardManager.AddWhiteboard(h5Url);
            Assert.False(string.IsNullOrEmpty(h5Url) || string.IsNullOrEmpty(pageId));
            Assert.Contains(pageId, WhiteboardManager.GetFileBoardList("#DEFAULT"));
            var wb = new Whiteboard(pageId) { Type = WhiteboardType.AiStudy, Name = "图谱课件" };
            // Stores the board with its type and name so that a later entry can find it.
            Assert.True(Wait<bool>(done => HttpRequest.addWhiteBoard(wb.PageId, wb.Name, wb.Type, "", () => done(true), err => done(false))));

            // RecoverAiStudeyAtlas reopens the room's AiStudy board.
            List<Whiteboard> boards = Wait<List<Whiteboard>>(done => HttpRequest.getWhiteBoardList(done, err => done(null)));
            // boards.Single() also requires the AiStudy board to be the room's only saved board.
            Assert.Equal((pageId, "图谱课件"), (boards.Single(w => w.Type == WhiteboardType.AiStudy).PageId, boards.Single().Name));
        }

        [Fact]
        public void AiStudyStartsShowsItsPageAndSplitsTheProgress()
        {
            server.Seeded();

            // AiStudyPanelViewModel.StartAiStudy
            Wait<int>(done => HttpRequest.startAiStudy(done, err => done(-1)));
            // One student reports finishing, so the progress splits into finished entries (Data
            // "True") and unfinished ones ("False"), with names in Value.
            TestBackend.Student("ai/finish", new { userId = "3001" });

            // AiStudyStaticsViewModel.StartTimer
            var progress = Wait<List<KeyValue>>(done => HttpRequest.getTrainingProgress(done, err => done(null)));
            Assert.Equal(new[] { "Bob", "Cid" }, progress.Where(w => w.Data == "False").Select(w => w.Value));
            Assert.Equal("Ann", progress.Single(w => w.Data == "True").Value);

            // The atlas board that CoursewareListViewModel saves, as RefreshAiAtlas reads it.
            HttpRequest.saveWhiteBoardRelation("7_#DEFAULT", "atlas-1", ResourceType.Analyses);
            server.Received("whiteboard/saveRelation");
            // The saved Analyses relation is read back as the first knowledge courseware's
            // whiteBoardId.
            string json = Wait<string>(done => HttpRequest.getKnowledgeCourseware(done, err => done(null)));
            Assert.Equal("7_#DEFAULT", (string)JsonConverter.Deserialize<dynamic>(json)["result"]["knowledgeCoursewares"][0]["whiteBoardId"]);
        }
    }
}
