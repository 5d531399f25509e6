/*
 * Checks role permissions, the class state read on entry, and the log upload, each against a fresh
 * test backend. The permission checks work on plain dictionaries through PermissionExtend and
 * never touch the backend. The entry tests seed or change the room on the backend, call
 * TeacherInit, and read what it writes into RoomInfo and AppStatus. The upload test points the
 * upload at the test backend through an environment variable, which Dispose clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Backend;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils.Http;
using CaltaTo.Utils.Logger;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The roles' rights, the class and lock-screen state on entry and the log upload.</summary>
    public class RightsAndStartTests : IDisposable
    {
        private readonly BackendServer server = TestBackend.Start();

        public void Dispose()
        {
            server.Stop();
            // Cleared here so the address set by the upload test does not reach later tests.
            Environment.SetEnvironmentVariable("CALTATO_SERVER_ADRESS", null);
        }

        [Fact]
        public void TheTeachersFullModeHoldsEveryRightAndTheAssistantOnlyItsGrants()
        {
            // The grants of App.SetClientInfo: the teacher's with FullMode, the assistant's Speak.
            var teacher = new Dictionary<PermissionType, bool>();
            // With FullMode set, HasPermission answers true for every PermissionType, including
            // rights that were never added.
            foreach (var right in new[] { PermissionType.Laser, PermissionType.Speak, PermissionType.FullMode })
                PermissionExtend.AddPermission(teacher, right, true);
            var assistant = new Dictionary<PermissionType, bool>();
            PermissionExtend.AddPermission(assistant, PermissionType.Speak, true);

            Assert.All(Enum.GetValues<PermissionType>(), right => Assert.True(PermissionExtend.HasPermission(teacher, right)));
            Assert.True(PermissionExtend.HasPermission(assistant, PermissionType.Speak));
            Assert.False(PermissionExtend.HasPermission(assistant, PermissionType.CanForbidSpeak));

            // A withdrawn FullMode grants nothing more.
            PermissionExtend.AddPermission(teacher, PermissionType.FullMode, false);
            // Once FullMode is false the blanket grant is gone, and WhiteboardTool was never added
            // on its own, so it reads false.
            Assert.False(PermissionExtend.HasPermission(teacher, PermissionType.WhiteboardTool));
        }

        [Fact]
        public void ReenteringAStartedClassFindsItStartedAndTheTimeBeforeClassComesFromTheRoom()
        {
            // A begin time 600 s ahead with roomStatus 0 should give a remaining time of 595 to
            // 600. The range allows a few seconds between seeding and entry.
            long beginTime = DateTimeOffset.Now.ToUnixTimeSeconds() + 600;
            server.Seed(RequestUrl.TeacherInit, JObject.FromObject(new { roomStatus = 0, beginTime }));
            // Starting from WaitingClass shows that entering a room that has not started leaves
            // the status unchanged.
            AppStatus.RecordStatus = RecordStatus.WaitingClass;
            TestBackend.TeacherInit();
            Assert.InRange(RoomInfo.BeginClassRemainTime, 595, 600);
            Assert.Equal(RecordStatus.WaitingClass, AppStatus.RecordStatus);

            // WhiteBoardViewModel.StartClass; the teacher enters again.
            Assert.True(TestBackend.Wait<bool>(done => HttpRequest.onlineRecordStart("TEACHER", done)));
            // The status is reset so that only the re-entry after the record start can set
            // BeginClassed.
            AppStatus.RecordStatus = RecordStatus.WaitingClass;
            TestBackend.TeacherInit();
            Assert.Equal(RecordStatus.BeginClassed, AppStatus.RecordStatus);
        }

        [Fact]
        public void TheAssistantEnteringFindsTheScreensLockedAfterTheTeacherLockedThem()
        {
            // InteractionViewModel.IsLockScreen, then MainViewModel.InitLivingRoomStatus.
            HttpRequest.LockScreenAll(true);
            server.Received(RequestUrl.LockScreen);
            // After the lock, the living-room status holds 1101 under key 11.
            Assert.Equal(1101, TestBackend.Wait<Dictionary<string, int>>(HttpRequest.getLivingRoomStatus)["11"]);
        }

        [Fact]
        public void UploadLogsDeliversTheLogFolderThroughTheUploadTool()
        {
            string marker = "log upload " + Guid.NewGuid();
            // A unique marker line lets the check find this run's log among any other uploads.
            LogHelper.Info(marker);
            RoomInfo.UserId = "1001";
            Environment.SetEnvironmentVariable("CALTATO_SERVER_ADRESS", RequestUrl.adress);

            // The settings page's "upload logs" button.
            SettingInfoViewModel.GetInstance().UploadLog();

            // The upload finishes in the background, so the test polls the backend's log/upload
            // requests for up to 30 s for one whose content holds the marker.
            Func<JToken> upload = () => server.Requests("log/upload").FirstOrDefault(r => ((string)r["content"]).Contains(marker));
            Assert.True(SpinWait.SpinUntil(() => upload() != null, 30000), "no log upload within 30 s");
            Assert.Equal(("1001", "CaltaTo.log", "1"), ((string)upload()["userId"], (string)upload()["fileName"], (string)upload()["isFromLauncher"]));
        }
    }
}
