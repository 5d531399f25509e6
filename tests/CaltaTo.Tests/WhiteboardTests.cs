/*
 * Checks whiteboard state across a restart and a cancelled upload. After the board controller is
 * created and synced again for the same room, the current page, the file list, each file's page
 * boards and the blank boards come back. A cancelled COS upload must leave no stored object and
 * must never call the completion callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Xunit;

namespace CaltaTo.Tests
{
    public class WhiteboardTests
    {
        [Fact]
        public void ASecondStartSyncsTheRoomsFilesBoardsAndPageBack()
        {
            // Board data goes to a new temp folder through CALTATO_BOARD_DIR. The variable is
            // cleared and the folder deleted at the end.
            string folder = Path.Combine(Path.GetTempPath(), "caltato-board-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("CALTATO_BOARD_DIR", folder);
            TestBackend.JoinRoom(json => { });
            TEuBoardWrapper.CreateBoardController();
            SdkManager.InitBoardSdk(0);
            // The file's page boards, in order, are what the restored state must reproduce.
            string fileId = WhiteboardManager.AddTranscodeFile("doc/index.html", "lesson.pptx", "1024x768", 3);
            List<string> pages = WhiteboardManager.GetFileBoardList(fileId);
            string blank = WhiteboardManager.AddWhiteboard(string.Empty);
            // The second page is made current so the restart can be checked to return to it rather
            // than to the first page.
            WhiteboardManager.SwitchFile(fileId, pages[1], -1);

            // The next start: a new controller, synced for the room.
            WhiteboardManager.AllBoards.Clear();
            // Clearing AllBoards and creating the controller again acts as a new start that must
            // reload everything from the saved room state.
            TEuBoardWrapper.CreateBoardController();
            SdkManager.InitBoardSdk(0);
            Assert.Equal(pages[1], WhiteboardManager.GetCurrentPage());
            var files = JsonConverter.Deserialize<List<BoardFileInfo>>(WhiteboardManager.GetFileInfoList());
            Assert.Equal(fileId, files.Single(f => f.DownloadUrl == "doc/index.html").FileId);
            WhiteboardManager.UpdateBoards();
            // Ordered by TimeStamp, the restored boards of the file must equal the original page
            // list.
            Assert.Equal(pages, WhiteboardManager.CoursewareBoards.Where(w => w.FileId == fileId).OrderBy(w => w.TimeStamp).Select(w => w.PageId));
            // A new blank board must get a new id, not the restored blank's.
            Assert.NotEqual(blank, WhiteboardManager.AddWhiteboard(string.Empty));
            // Closing the restored blank tab; a second close finds no board.
            string error = null;
            // Deleting the current blank board returns to #DEFAULT, and the error callback is not
            // called.
            WhiteboardManager.DeleteWhiteboard("#DEFAULT", blank, () => { }, e => error = e);
            Assert.Equal(("#DEFAULT", null), (WhiteboardManager.GetCurrentPage(), error));
            // The board is already gone, so only the error callback may run.
            WhiteboardManager.DeleteWhiteboard("#DEFAULT", blank, () => Assert.Fail("deleted twice"), e => error = e);
            Assert.NotNull(error);

            WhiteboardManager.RemoveFile(fileId);
            Assert.DoesNotContain(WhiteboardManager.AllBoards, w => w.FileId == fileId);
            Environment.SetEnvironmentVariable("CALTATO_BOARD_DIR", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ACancelledUploadLeavesNoObjectAndReportsNoResult()
        {
            // 1 MiB of random bytes. The generator is seeded with the size, so the content is the
            // same each run.
            string localPath = WriteFile(1024 * 1024);
            string key = Path.GetFileNameWithoutExtension(localPath);
            bool completed = false;
            using (var started = new ManualResetEventSlim())
            {
                CosUpload.onUploadProgress = (k, percent) =>
                {
                    // The IsSet guard makes the cancel happen only once, at the first progress
                    // above zero.
                    if (percent > 0 && !started.IsSet)
                    {
                        CosUpload.CancelUpload();
                        started.Set();
                    }
                };
                CosUpload.onUploadComplete = (k, succ, msg) => completed = true;
                CosUpload.Upload(localPath, key);
                Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
            }

            // The stored object's path is the storage folder plus the local file name.
            string stored = Path.Combine(CosStorage.ObjectStorage.FromSetting().Folder, Path.GetFileName(localPath));
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(stored), TimeSpan.FromSeconds(10)));
            // Gives a late completion callback time to run before the check that it never did.
            Thread.Sleep(200);
            Assert.False(completed);
            File.Delete(localPath);
        }

        private static string WriteFile(int size)
        {
            string path = Path.Combine(Path.GetTempPath(), "caltato-upload-" + Guid.NewGuid() + ".pdf");
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
