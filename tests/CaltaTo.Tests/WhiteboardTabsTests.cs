using System.Collections.Generic;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>Board-list tabs as the board list and the courseware list make and find them.</summary>
    public class WhiteboardTabsTests
    {
        [Fact]
        public void ACoursewareTabMadeFromItsFirstPageIsFoundAgainByItsFile()
        {
            // As OpenNormalCourseware: the file's pages are known, the tab takes the first page,
            // and opening the courseware again finds the tab by the file (no second tab).
            TEuBoardWrapper.CreateBoardController();
            string fileId = WhiteboardManager.AddTranscodeFile("http://127.0.0.1:5080/doc/b.html", "b.pptx", "1024x768", 2);
            WhiteboardManager.UpdateBoards();
            List<string> pages = WhiteboardManager.GetFileBoardList(fileId);
            var tabs = new List<TabPage> { new TabPage { PageName = "b.pptx", Whiteboard = new Whiteboard(pages[0]) { Name = "b.pptx" } } };

            Assert.Same(tabs[0], tabs.FirstOrDefault(w => w.Whiteboard.FileId == fileId && w.Whiteboard.Type == WhiteboardType.Courseware));
            // RecoverTabSelect: the second page of a deck restores to page 2 of its open tab.
            Whiteboard saved = new Whiteboard(pages[1]);
            Assert.Equal((2, fileId), (saved.Index, saved.FileId));
            // A page the program does not know stays a plain board of no file.
            Assert.Equal((WhiteboardType.Whiteboard, null), (new Whiteboard("unknown").Type, new Whiteboard("unknown").FileId));
        }
    }
}
