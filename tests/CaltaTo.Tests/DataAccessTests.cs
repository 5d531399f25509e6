/*
 * Checks the courseware, media file and test paper accessers against a fresh copy of the cache
 * database for each test. Failed statements are collected through OnDBError. Each test runs the
 * same sequence of accesser calls that a view model makes, then reads the rows back by filter.
 * Success is reported to the callbacks as empty text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The cache database through the accessers, on a copy made as App.SetDatabase makes it.</summary>
    public class DataAccessTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own copy of the
        /// database under a unique name.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "CaltaToCache-" + Guid.NewGuid() + ".db");
        private readonly List<string> dbErrors = new List<string>();

        public DataAccessTests()
        {
            // The error hook is set before any statement runs, so every failure in the test is
            // captured.
            DataAccessManager.OnDBError = msg => dbErrors.Add(msg);
            File.Copy(Path.Combine(EnvironmentHelper.GetRootDir(), "CaltaToCache.db"), file);
            DataAccessManager.DatabaseFile = file;
        }

        public void Dispose()
        {
            DataAccessManager.OnDBError = null;
            // Pooled SQLite connections can keep the file open; clearing the pools lets
            // File.Delete succeed.
            SqliteConnection.ClearAllPools();
            File.Delete(file);
        }

        [Fact]
        public void AnUploadedCoursewareIsRecoveredOnceLoadedUntilHiddenOrRemoved()
        {
            var courseware = new Courseware { id = "11", roomID = 7, fileId = "f11", descript = "lesson.pptx", h5Url = "doc/h5", maxPage = 12, type = 2 };
            var errors = new List<string>();
            // CoursewareListViewModel.AddToCoursewareList
            courseware.isActive = true;
            courseware.isDisplay = true;
            CoursewareAccesser.SetCourseware(courseware, errors.Add);
            // The filter's set fields select rows: room 7, shown and loaded. Only coursewares that
            // are both shown and loaded are recovered.
            Func<List<Courseware>> recovered = () => CoursewareAccesser.GetCoursewareFiles(new Courseware { roomID = 7, isDisplay = true, isLoaded = true });
            // The row is shown but not yet loaded, so it is not recovered.
            Assert.Empty(recovered());

            // WhiteBoardListViewModel.OnAddFileResult
            Assert.False(CoursewareAccesser.GetCoursewareFiles(new Courseware { fileId = "f11" }).Single().isLoaded);
            CoursewareAccesser.SetIsLoad("f11", true, errors.Add);
            var read = recovered().Single();
            // The recovered row keeps the id, name, H5 address, page count and type that were
            // stored.
            Assert.Equal(new object[] { "11", "lesson.pptx", "doc/h5", 12, 2 }, new object[] { read.id, read.descript, read.h5Url, read.maxPage, read.type });

            // Closing a ready courseware hides it; deleting it removes the row.
            CoursewareAccesser.SetIsDisplay("f11", false, errors.Add);
            Assert.Empty(recovered());
            // RemoveCourseware returns the number of rows deleted: one here.
            Assert.Equal(1, CoursewareAccesser.RemoveCourseware(courseware, errors.Add));
            Assert.Empty(CoursewareAccesser.GetCoursewareFiles(new Courseware { roomID = 7 }));
            Assert.Empty(errors);
        }

        [Fact]
        public void TheCoursewareListIsKeptPerRoomAndReportsSuccessWithAnEmptyText()
        {
            var messages = new List<string>();
            var a = new Courseware { id = "1", roomID = 7 };
            var b = new Courseware { id = "2", roomID = 7 };
            CoursewareAccesser.AddCoursewareList(new List<Courseware> { a, b }, messages.Add);
            // Id "1" in room 8 is stored beside id "1" in room 7, because rows are told apart by
            // room as well as by id.
            CoursewareAccesser.AddCoursewareList(new List<Courseware> { new Courseware { id = "1", roomID = 8 } }, messages.Add);
            Assert.Equal(new[] { "1", "2" }, CoursewareAccesser.GetCoursewareFiles(new Courseware { roomID = 7 }).Select(w => w.id));

            // OpenNormalCourseware rereads the row and stores the file id it found.
            var cached = CoursewareAccesser.GetCoursewareFiles(new Courseware { id = "2", roomID = 7 }).Single();
            // A courseware added through the list has no file id until SetCoursewareId stores it.
            Assert.Null(cached.fileId);
            cached.fileId = "f2";
            CoursewareAccesser.SetCoursewareId(cached, messages.Add);
            Assert.Equal("f2", CoursewareAccesser.GetCoursewareFiles(new Courseware { id = "2", roomID = 7 }).Single().fileId);

            // Removing a by its list deletes only room 7's id "1"; room 8's row of the same id
            // stays.
            CoursewareAccesser.RemoveCourseware(new List<Courseware> { a }, messages.Add);
            Assert.Equal(new[] { "2" }, CoursewareAccesser.GetCoursewareFiles(new Courseware { roomID = 7 }).Select(w => w.id));
            Assert.Single(CoursewareAccesser.GetCoursewareFiles(new Courseware { roomID = 8 }));
            // Each success reports empty text, not a message.
            Assert.Equal(new[] { "", "", "" }, messages);
        }

        [Fact]
        public void AddedMediaFilesAreListedForTheirRoomAndRemovedById()
        {
            var messages = new List<string>();
            var video = new MediaFile { RoomId = 7, Name = "a.mp4", Path = @"C:\media\a.mp4", Extension = "mp4", Type = 1 };
            var audio = new MediaFile { RoomId = 7, Name = "b.mp3", Path = @"C:\media\b.mp3", Extension = "mp3", Type = 2 };
            MediaFileAccesser.AddMediaList(new List<MediaFile> { video, audio }, messages.Add);
            Assert.Equal(new[] { @"C:\media\a.mp4", @"C:\media\b.mp3" }, MediaFileAccesser.GetMediaFiles(7).Select(w => w.Path));
            // Listing is per room, so room 8 has nothing.
            Assert.Empty(MediaFileAccesser.GetMediaFiles(8));

            Assert.Equal(1, MediaFileAccesser.RemoveMediaList(new List<MediaFile> { video }, messages.Add));
            var left = MediaFileAccesser.GetMediaFiles(7).Single();
            // The Type read back is a long, so 2L is compared.
            Assert.Equal(new object[] { audio.Id, "b.mp3", "mp3", 2L }, new object[] { left.Id, left.Name, left.Extension, left.Type });
            Assert.Equal(new[] { "", "" }, messages);
        }

        [Fact]
        public void TheRoomsLastTestPaperCarriesTheTimeAddedWhenItEnded()
        {
            // A room with no test paper gives null.
            Assert.Null(TestPaperAccesser.GetTestPaperInfo(7));
            TestPaperAccesser.AddTestPaper(new TestPaper { RoomId = 7, Url = "doc/s?serialNumber=1" }, dbErrors.Add);
            TestPaperAccesser.AddTestPaper(new TestPaper { RoomId = 7, Url = "doc/s?serialNumber=2" }, dbErrors.Add);
            TestPaperAccesser.AddTestPaper(new TestPaper { RoomId = 8, Url = "doc/s?serialNumber=3" }, dbErrors.Add);

            // The update's Url is appended to the room's latest paper: "doc/s?serialNumber=2"
            // becomes "doc/s?serialNumber=2&time=90", and room 8's paper is left as it was.
            TestPaperAccesser.UpdateTestPaper(new TestPaper { RoomId = 7, Url = "&time=90" }, dbErrors.Add);

            Assert.Equal("doc/s?serialNumber=2&time=90", TestPaperAccesser.GetTestPaperInfo(7));
            Assert.Equal("doc/s?serialNumber=3", TestPaperAccesser.GetTestPaperInfo(8));
            Assert.Empty(dbErrors);
        }

        [Fact]
        public void AFailingStatementGoesToOnDBErrorAndTheCallback()
        {
            // Opening a file that does not exist creates an empty database, so every statement
            // fails with "no such table".
            DataAccessManager.DatabaseFile = file + ".empty";
            var messages = new List<string>();
            try
            {
                // A failed removal returns 0 rows.
                Assert.Equal(0, CoursewareAccesser.RemoveCourseware(new Courseware { id = "1", roomID = 7 }, messages.Add));
                // A failed read gives an empty list.
                Assert.Empty(MediaFileAccesser.GetMediaFiles(7));
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(file + ".empty");
            }

            // Both failures reach OnDBError, in the order they happened.
            Assert.Equal(2, dbErrors.Count);
            Assert.Contains("no such table: Courseware", dbErrors[0]);
            Assert.Contains("no such table: MediaFile", dbErrors[1]);
            // Only RemoveCourseware has a callback, and it receives the same text as OnDBError.
            Assert.Equal(new[] { dbErrors[0] }, messages);
        }
    }
}
