/*
 * Sends each teacher action to the statistics server as one JSON UserActionReport per call, in the
 * background. Each public method is a one-line front that passes an event name to Report, usually
 * its own name through nameof, and sometimes an anonymous object of extra values. Report fills the
 * room fields from RoomInfo, copies the anonymous object's properties into the report's values,
 * serializes it on the caller's thread and then posts it on a pool thread through one shared
 * HttpClient. The caller never waits and never sees a failure; bad status codes and exceptions
 * only reach the log.
 */
using CaltaTo.Model;
using CaltaTo.Model.UserActions;
using CaltaTo.Utils.Logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Reports the teacher's actions to the statistics server at posturl, one UserActionReport
    /// each, without waiting; a failed report is only logged.
    /// </summary>
    public static class UserActionManager
    {
        /// <summary>Address of the statistics server (App.config UserActionLogUrl or TestUserActionLogUrl).</summary>
        public static string posturl = "";

        /// <summary>
        /// One client is shared by every report, so connections are reused; a post that runs past
        /// 10 seconds is cancelled and ends in the catch below as a logged warning.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// userId falls back to RoomInfo.UserId; courseId and lessonId stay null unless given, as
        /// with the right-menu and room methods below.
        /// </summary>
        private static void Report(string eventType, object values = null, string userId = null, string courseId = null, string lessonId = null)
        {
            // The time is taken here, when the action is reported, not when the post is finally
            // sent.
            var report = new UserActionReport
            {
                eventType = eventType,
                userId = userId ?? RoomInfo.UserId,
                roomNo = RoomInfo.RoomNo,
                courseId = courseId,
                lessonId = lessonId,
                time = DateTimeOffset.Now.ToUnixTimeMilliseconds()
            };
            if (values != null)
            {
                // Each public property of the anonymous object becomes one entry under its own
                // name: new { memberId, type } gives values["memberId"] and values["type"].
                foreach (var property in values.GetType().GetProperties()) report.values[property.Name] = property.GetValue(values);
            }
            // Serializing before Task.Run fixes the report's content at the moment of the call.
            string json = JsonConvert.SerializeObject(report);
            // Not awaited: the caller goes on at once, and reports may reach the server in any
            // order.
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await client.PostAsync(posturl, new StringContent(json, Encoding.UTF8, "application/json")))
                    {
                        // A non-success answer, e.g. 500, is logged with its numeric status code
                        // and the report is dropped without a retry.
                        if (!response.IsSuccessStatusCode) LogHelper.Warn($"行为上报 {eventType} 失败：{(int)response.StatusCode}");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Warn($"行为上报 {eventType} 失败：{ex.Message}");
                }
            });
        }

        /// <summary>
        /// state arrives as values["state"] under the eventType "ChangeWindowState".
        /// </summary>
        public static void ChangeWindowState(string userId, string courseId, string lessonId, int state) => Report(nameof(ChangeWindowState), new { state }, userId, courseId, lessonId);
        public static void ExamPublishCount(string userId, string courseId, string lessonId) => Report(nameof(ExamPublishCount), null, userId, courseId, lessonId);
        public static void ExamRepublish(string userId, string courseId, string lessonId) => Report(nameof(ExamRepublish), null, userId, courseId, lessonId);
        public static void StartExam(string userId, string courseId, string lessonId) => Report(nameof(StartExam), null, userId, courseId, lessonId);
        public static void RollCall(string userId, string courseId, string lessonId) => Report(nameof(RollCall), null, userId, courseId, lessonId);
        public static void StopAnswerQuestionTwiceDisplay(string userId, string courseId, string lessonId) => Report(nameof(StopAnswerQuestionTwiceDisplay), null, userId, courseId, lessonId);

        /// <summary>A quiz card published with question type qType and option set optType.</summary>
        public static void StartAnswerSheet(string userId, string courseId, string lessonId, int qType, int optType) => Report(nameof(StartAnswerSheet), new { qType, optType }, userId, courseId, lessonId);

        /// <summary>A standard-courseware test (eventType names its kind) ended by its timer.</summary>
        public static void StartAutoStopAnswerQuestionTimer(string eventType, string userId, string courseId, string lessonId) => Report(eventType, new { stop = "auto" }, userId, courseId, lessonId);

        /// <summary>A standard-courseware test (eventType names its kind) ended by the teacher.</summary>
        public static void StopAnswerQuestion(string eventType, string userId, string courseId, string lessonId) => Report(eventType, new { stop = "manual" }, userId, courseId, lessonId);

        // Right-menu mic actions on a member; type tells which of the two menus was used.
        public static void RightMenuInviteAudioConnectAction(string memberId, int type) => Report(nameof(RightMenuInviteAudioConnectAction), new { memberId, type });
        public static void RightMenuInviteVideoConnectAction(string memberId, int type) => Report(nameof(RightMenuInviteVideoConnectAction), new { memberId, type });
        public static void RightMenuAllowAudioConnectAction(string memberId, int type) => Report(nameof(RightMenuAllowAudioConnectAction), new { memberId, type });
        public static void RightMenuAllowVideoConnectAction(string memberId, int type) => Report(nameof(RightMenuAllowVideoConnectAction), new { memberId, type });
        public static void RightMenuStopMicConnectAction(string memberId, int type) => Report(nameof(RightMenuStopMicConnectAction), new { memberId, type });

        public static void AwardZXCoinAction(string memberId) => Report(nameof(AwardZXCoinAction), new { memberId });
        public static void PublishMultiExam(string examType, long totalTime, long minTime) => Report(nameof(PublishMultiExam), new { examType, totalTime, minTime });
        public static void EnterRoomSuccess() => Report(nameof(EnterRoomSuccess));
        public static void EnterRoomTimeout() => Report(nameof(EnterRoomTimeout));
        public static void AllowMicConnectAction(int isAllow) => Report(nameof(AllowMicConnectAction), new { isAllow });
        /// <summary>
        /// The tool goes as the enum member's name, not its number.
        /// </summary>
        public static void ClickInteractTools(InteractType tool) => Report(nameof(ClickInteractTools), new { tool = tool.ToString() });
        public static void LookupExcellentStudentListAction() => Report(nameof(LookupExcellentStudentListAction));

        /// <summary>A red packet sent: type 1001 whole class, 1002 chosen small classes.</summary>
        public static void SendRedPacketStatistics(string type, string smallClassCodes, string count) => Report(nameof(SendRedPacketStatistics), new { type, smallClassCodes, count });

        public static void StartSmallClassPKAction() => Report(nameof(StartSmallClassPKAction));
        public static void SwitchMicConnectTypeAction(int connectType) => Report(nameof(SwitchMicConnectTypeAction), new { connectType });
        public static void AddMicLinkStudentCountAction(string memberId) => Report(nameof(AddMicLinkStudentCountAction), new { memberId });
        public static void StopMicConnectInLinkSmallDialogAction(string memberId) => Report(nameof(StopMicConnectInLinkSmallDialogAction), new { memberId });

        /// <summary>All mic links ended: source 1 from the interaction panel, 0 from the link window.</summary>
        public static void StopAllMicConnectAction(int source = 0) => Report(nameof(StopAllMicConnectAction), new { source });
    }
}
