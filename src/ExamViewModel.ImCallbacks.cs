/*
 * Handles the server's reply to publishing several selected questions at once. It marks the
 * matching questions in ExaminationList with the returned serial number and page URL. Then, on the
 * dispatcher, it builds and shows a new exam tab, sends the IM start command and starts the
 * countdown. For the "exam" type, when the group is not yet muted, it mutes everyone through the
 * HTTP service and then sends the mute over IM. OnGroupShutupImMsgSent updates the chat once that
 * IM message has gone out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;

namespace CaltaTo.Pages
{
  public partial class ExamViewModel : Screen
  {
    private void OnManualExamCountReturned(dynamic retData, List<Examination> selectedExams, string examType, int totalTime)
    {
      string serialNumber = retData["result"]["serialNumber"];
      int sequence = (int) retData["result"]["sequence"];
      foreach (var current in retData["result"]["h5Urls"])
      {
        // A returned entry counts only when both PaperId and TopicId match; entries with no local
        // question are skipped without error.
        Examination examination = this.ExaminationList.FirstOrDefault<Examination>((Func<Examination, bool>) (w => w.PaperId == current["paperId"] && w.TopicId == current["topicId"]));
        if (examination != null)
        {
          examination.IsMultiSelected = false;
          examination.SerialNumber = serialNumber;
          examination.H5imgstr = current["h5Url"];
          examination.WhiteboardType = WhiteboardType.Questionnaire;
          examination.PublishStatus = ExamPublishStatus.\u76EE\u524D\u6B63\u5728\u8BD5\u9898\u4E2D;
        }
      }
      // The question fields above are already set before this queued work runs, so
      // CanPushMultiExam is re-read against the updated list.
      DispatcherManager.BeginInvoke((Action) (async () =>
      {
        this.NotifyOfPropertyChange<bool>(() => this.CanPushMultiExam);
        TabPage newExamTab = this.GenerateMultiExamCourseware(selectedExams, serialNumber, examType, sequence, ExamPublishStatus.\u76EE\u524D\u6B63\u5728\u8BD5\u9898\u4E2D);
        RoomInfo.MultiExamHistory.Add(newExamTab);
        this.ShowMultiExamCourseware(newExamTab);
        ExamCourseware examCourseware = newExamTab.BaseInfo.ToExamCourseware();
        examCourseware.PublishTime = TimeConversion.ToUnixDateTime(DateTime.Now);
        examCourseware.LimitTime = totalTime;
        IMManager.SendMultiExamCmd(true, serialNumber, examType, totalTime);
        CommonExamControlViewModel.GetInstance().PublishingTab = newExamTab;
        CommonExamControlViewModel.GetInstance().StartExamTimer(totalTime);
        bool isGroupBanSpeech = CommunicateViewModel.GetInstance().IsGroupBanSpeech;
        // The mute runs only for "exam" and only when the group isn't muted already, so a later
        // publish won't send it again.
        if (!isGroupBanSpeech && examType == "exam")
        {
          Task.Run((Action) (() =>
          {
            HttpRequest.SetUserShutup("GroupShutup", RoomInfo.TeacherId, "", (Action<string>) null);
            LogHelper.Info("发布题目后调用服务接口：全员禁言已开启");
          }));
          // The 1.5 s wait gives the background HTTP mute call a head start before the IM notice;
          // nothing else orders the two.
          await Task.Delay(1500);
          // isGroupBanSpeech is false on this path, so the message always carries true.
          IMManager.SendGroupShutupImMsg(!isGroupBanSpeech, new Action(() => this.OnGroupShutupImMsgSent(isGroupBanSpeech)));
        }
      }), DispatcherPriority.Normal);
    }

    private void OnGroupShutupImMsgSent(bool isGroupBanSpeech)
    {
      // Once the group is told, the chat shows the notice and takes the new state, as the chat's
      // own mute switch does.
      DispatcherManager.BeginInvoke((Action) (() =>
      {
        CommunicateViewModel chat = CommunicateViewModel.GetInstance();
        chat.AddMessage(new Message() { MsgType = MsgType.System, UserId = RoomInfo.UserId, SubText = "全员禁言已开启" });
        // The captured false is inverted, so the chat ends up muted.
        chat.IsGroupBanSpeech = !isGroupBanSpeech;
        chat.MessegeSourceUpdated(true);
      }), DispatcherPriority.Normal);
    }
  }
}
