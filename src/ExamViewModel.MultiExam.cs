/*
 * Lets the teacher pick several exam questions, publish them together as one timed multi-question
 * exam, and then show and page through that exam as a single whiteboard tab. Selection state is
 * kept both on each Examination's IsMultiSelected flag and in ExamListSelected, which groups
 * TopicIds under their PaperId. PushMultiExam opens a confirmation dialog with a suggested
 * duration, and its OK callback hands the chosen times to PublishMultiExam, which posts the
 * questions to the server. GenerateMultiExamCourseware builds the tab, ShowMultiExamCourseware
 * puts it into the shared whiteboard tab list, and ActiveMultiExamTab and the page methods move
 * the courseware's CurrentIndex and swap the tab's whiteboard to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using static CaltaTo.BLL.ExamCourseware;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel : Screen
    {
        /// <summary>
        /// Branches on the current IsMultiSelectedAll value. When it is true, only unpublished or
        /// published questions that are not subjective get selected. The counter is raised before
        /// the limit check, so the 51st eligible item is still added and flagged before the loop
        /// stops, giving at most 51 selections.
        /// </summary>
        public void MultiExamSelectAll(object sender, RoutedEventArgs e)
        {
            if (IsMultiSelectedAll)
            {
                int count = 0;
                foreach (Examination item in ExaminationList)
                {
                    if (item.PublishStatus == ExamPublishStatus.UnPublish || item.PublishStatus == ExamPublishStatus.Published)
                    {
                        if (!item.IsSubject)
                        {
                            count++;
                            // Appends to the paper's existing topic list without checking for a
                            // repeat, and creates the list on the paper's first topic.
                            if (ExamListSelected.ContainsKey(item.PaperId))
                            {
                                ExamListSelected[item.PaperId].Add(item.TopicId);
                            }
                            else
                            {
                                ExamListSelected.Add(item.PaperId, new List<string> { item.TopicId });
                            }
                            item.IsMultiSelected = true;
                            item.UpdateMultiSelected();
                            if (count > 50)
                            {
                                break;
                            }
                        }
                    }
                }
                // Raised so the publish button re-evaluates whether it can run.
                NotifyOfPropertyChange(() => CanPushMultiExam);
                IsMultiSelectedAll = true;
            }
            else
            {
                // Clearing resets every item whatever its status or type, but leaves
                // ExamListSelected as it is except in the single-paper case below.
                foreach (Examination item in ExaminationList)
                {
                    item.IsMultiSelected = false;
                    item.UpdateMultiSelected();
                }
                NotifyOfPropertyChange(() => CanPushMultiExam);
                IsMultiSelectedAll = false;
                // With exactly one paper key, its topic list is emptied while the key is kept;
                // with two or more keys the dictionary is left unchanged.
                if (ExamListSelected.Count == 1)
                {
                    string key = ExamListSelected.FirstOrDefault().Key;
                    ExamListSelected[key] = new List<string>();
                }
            }
        }

        public void PushMultiExam()
        {
            MessageBoxInfo messageBoxInfo = new MessageBoxInfo()
            {
                MessageType = MessageType.MultiExamPublish,
            };
            MessageViewModel msg = new MessageViewModel(messageBoxInfo);
            // Captured before the dialog opens, so the OK callback publishes the questions that
            // were selected at this moment.
            List<Examination> selectedExams = ExaminationList.Where(w => w.IsMultiSelected).ToList();
            // Suggests 90 seconds per question, e.g. 5 questions give 450 s, shown as minutes "7"
            // and seconds 30.
            int predictCourseTime = selectedExams.Count * 90;// 预测本次课时长
            msg.ExamTotalTime = (predictCourseTime / 60).ToString() + "";
            msg.ExamSecondSelected = predictCourseTime % 60;
            msg.OkEvent = () =>
            {
                // Converts the dialog's minutes and seconds back to seconds, e.g. "7" and 30 give
                // 450.
                PublishTotalTime = msg.ExamTotalTime.ToInt32() * 60 + msg.ExamSecondSelected;
                // A blank or whitespace-only minimum time becomes 0; otherwise it is minutes times
                // 60 plus the chosen seconds, e.g. "2" and 15 give 135.
                PublishMultiExam(PublishTotalTime, string.IsNullOrEmpty(msg.ExamMinTime.Trim()) ? 0 : msg.ExamMinTime.Trim().ToInt32() * 60 + msg.ExamMinSecondSelected, selectedExams, msg.ExamType);
            };
            MainViewModel.GetInstance().ShowExamConfirm(msg);
        }

        /// <summary>
        /// Logs the action and resets the select-all state before the request is sent, so the
        /// selection is cleared whether or not publishing succeeds. On success the server result is
        /// passed to OnManualExamCountReturned with the total time narrowed to int; on failure the
        /// server message is shown in an alert.
        /// </summary>
        public void PublishMultiExam(long totalTime, long minTime, List<Examination> selectedExams, string examType)
        {
            UserActionManager.PublishMultiExam(examType, totalTime, minTime);
            IsMultiSelectedAll = false;
            if (ExamListSelected.Count == 1)
            {
                string key = ExamListSelected.FirstOrDefault().Key;
                ExamListSelected[key] = new List<string>();
            }
            HttpRequest.pushSelectedTopics(selectedExams, totalTime, minTime, examType, (obj) =>
            {
                OnManualExamCountReturned(obj, selectedExams, examType, (int)totalTime);
            },
            (errMsg) =>
            {
                MainViewModel.GetInstance().ShowAlert("发布失败:" + errMsg);
            });
        }


        /// <summary>
        /// Queues the tab-list work on the dispatcher and returns at once, so the tab may not be in
        /// tabList yet when the caller receives it.
        /// </summary>
        public TabPage ShowMultiExamCourseware(TabPage tabPage)
        {
            DispatcherManager.BeginInvoke(() =>
            {
                var tabList = WhiteBoardListViewModel.GetInstance().tabList;
                // Finds single-question exam whiteboards whose PageId matches any page of this
                // multi-question courseware.
                var examWhiteBoardList = tabList.Where(w => tabPage.BaseInfo.ToExamCourseware().ExamList.Select(p => p.PageId).Contains(w.Whiteboard.PageId) && w.Whiteboard.Type == WhiteboardType.WhiteboardExam).ToList();
                if (examWhiteBoardList.Count > 0)//移除掉与多题相同试题的单题白板
                {
                    foreach (TabPage item in examWhiteBoardList)
                    {
                        tabList.Remove(item);
                    }
                    // 由于移除了当前展示的试题的白板，要做相应的处理
                    List<CoursewarePageRelation> relationList = examWhiteBoardList.Select(p => new CoursewarePageRelation
                    {
                        resourceId = p.BaseInfo.ToExamination().PaperId + "_" + p.BaseInfo.ToExamination().TopicId,
                        whiteBoardId = p.Whiteboard.PageId,
                        whiteboardName = tabPage.PageName
                    }).ToList();
                    // The relation save runs on the thread pool and is not awaited, so its outcome
                    // does not affect the tab update. This branch saves relations only for the
                    // removed tabs, taking each resource id from that tab's own examination.
                    Task.Run(() => HttpRequest.saveWhiteBoardRelationList(relationList, ResourceType.MultiTopic));
                }
                else
                {
                    // With no matching single-question tabs, a relation is saved for every
                    // question in the courseware, using each question's own PageId.
                    List<CoursewarePageRelation> relationList = tabPage.BaseInfo.ToExamCourseware().ExamList.Select(p => new CoursewarePageRelation
                    {
                        resourceId = p.PaperId + "_" + p.TopicId,
                        whiteBoardId = p.PageId,
                        whiteboardName = tabPage.PageName
                    }).ToList();
                    Task.Run(() => HttpRequest.saveWhiteBoardRelationList(relationList, ResourceType.MultiTopic));
                }
                // The new tab is appended after any removals, and then made the selected item
                // before the width and cover are recalculated.
                tabList.Add(tabPage);
                // The first tab in the list is always marked IsRightAngle, whichever tab that now
                // is.
                tabList[0].IsRightAngle = true;
                WhiteBoardListViewModel.GetInstance().selectedItem = tabPage;
                WhiteBoardListViewModel.GetInstance().SetTabWith();
                WhiteBoardListViewModel.GetInstance().SetCover();
            }, DispatcherPriority.Normal);
            return tabPage;
        }

        /// <summary>
        /// The name is the converted exam type plus the sequence padded to two digits, e.g.
        /// sequence 3 gives "-03", while 123 stays "123". The courseware starts at index 0 with one
        /// page per question, and the tab opens on page 0's whiteboard. The WhiteboardMultiExam
        /// type keeps it apart from the single-question WhiteboardExam tabs that
        /// ShowMultiExamCourseware removes.
        /// </summary>
        public TabPage GenerateMultiExamCourseware(List<Examination> examinations, string serialNumber, string examType, int sequence, ExamPublishStatus publishStatus)
        {
            string examName = ExamTypeNameConvert(examType) + "-" + sequence.ToString().PadLeft(2, '0');
            TabPage tabPage = new TabPage() { CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now), PageName = examName };
            ExamCourseware exam = new ExamCourseware() { coursewareType = CoursewareFileType.exam, Descript = examName, MaxPage = examinations.Count, SerialNumber = serialNumber };
            exam.ExamList = examinations;
            exam.CurrentIndex = 0;
            exam.PublishStatus = publishStatus;
            exam.ExamType = examType;
            tabPage.Whiteboard = new Whiteboard(exam.GetPageId(0));
            tabPage.Whiteboard.Type = WhiteboardType.WhiteboardMultiExam;
            tabPage.BaseInfo = exam;
            return tabPage;
        }

        /// <summary>
        /// Switches the shared whiteboard and cover view models into courseware-page mode for this
        /// tab, then shows a 1-based page index against MaxPage.
        /// </summary>
        public void ActiveMultiExamTab(TabPage activePage)
        {
            LogHelper.Info("白板操作：切换到多题试题 名称：" + activePage.PageName);
            WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = true;
            WhiteBoardViewModel.GetInstance().AnimationControlDisplay = false;
            WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            CoverViewModel.GetInstance().VideoCoverDisplay = false;
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = true;
            WhiteboardManager.SwitchPage(activePage.Whiteboard.PageId, 1);
            WhiteBoardListViewModel.GetInstance().SetCover();
            RefreshExamInfo(activePage.BaseInfo.ToExamCourseware());
            WhiteBoardViewModel.GetInstance().CoursewarePageIndex = activePage.BaseInfo.ToExamCourseware().CurrentIndex + 1;
            WhiteBoardViewModel.GetInstance().CoursewarePageTotal = activePage.BaseInfo.ToExamCourseware().MaxPage;
        }

        /// <summary>
        /// Falls back to the selected tab when none is given. When NextPage reports false, nothing
        /// is changed and false is returned.
        /// </summary>
        public bool GotoNextPage(TabPage tabPage = null)
        {
            if (tabPage == null)
            {
                tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            }
            var exam = tabPage.BaseInfo.ToExamCourseware();
            if (exam.NextPage())
            {
                RefreshExamInfo(tabPage.BaseInfo.ToExamCourseware());
                WhiteBoardViewModel.GetInstance().CoursewarePageIndex = exam.CurrentIndex + 1;
                tabPage.Whiteboard = exam.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId, 1);
                // Moves a zoom scale stored under the stringified page index onto the new
                // whiteboard's PageId, e.g. an entry "2" holding 150 is re-keyed to that PageId.
                // Dictionary.Add throws if that PageId key is already present.
                if (WhiteBoardViewModel.GetInstance().TabPageScaleSizes.ContainsKey(tabPage.PageName))
                {
                    if (WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].ContainsKey((exam.CurrentIndex).ToString() + ""))
                    {
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].TryGetValue((exam.CurrentIndex).ToString() + "", out int oldScale);
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].Add(exam.CurrentWhiteBoard.PageId, oldScale);
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].Remove((exam.CurrentIndex).ToString() + "");
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same flow as GotoNextPage, but no stored scale entries are re-keyed.
        /// </summary>
        public bool GotoPrevPage(TabPage tabPage = null)
        {
            if (tabPage == null)
            {
                tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            }
            var exam = tabPage.BaseInfo.ToExamCourseware();
            if (exam.PrevPage())
            {
                RefreshExamInfo(exam);
                WhiteBoardViewModel.GetInstance().CoursewarePageIndex = exam.CurrentIndex + 1;
                tabPage.Whiteboard = exam.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId, 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Jumps straight to a zero-based index. A false result from the courseware leaves the tab
        /// untouched.
        /// </summary>
        public bool SwitchPage(int index, TabPage tabPage = null)
        {
            if (tabPage == null)
            {
                tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            }
            var exam = tabPage.BaseInfo.ToExamCourseware();
            if (exam.SwitchPage(index))
            {
                RefreshExamInfo(exam);
                if (WhiteBoardViewModel.GetInstance().TabPageScaleSizes.ContainsKey(tabPage.PageName))
                {
                    if (WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].ContainsKey((index).ToString() + ""))
                    {
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].TryGetValue((index).ToString() + "", out int oldScale);
                        // Here the new key comes from GeneratePageId() rather than the PageId
                        // property used in GotoNextPage.
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].Add(exam.CurrentWhiteBoard.GeneratePageId(), oldScale);
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].Remove((index).ToString() + "");
                    }
                }
                WhiteBoardViewModel.GetInstance().CoursewarePageIndex = exam.CurrentIndex + 1;
                tabPage.Whiteboard = exam.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId, 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The exam argument is not read; the call only asks BrowserClientManager to show a browser
        /// with a fixed caption and both flags false.
        /// </summary>
        public void RefreshExamInfo(ExamCourseware exam)
        {
            BrowserClientManager.ShowBrowser("daldenix-测试", false, false);
        }
    }
}
