/*
 * Opens, reuses or restores the special tabs of the whiteboard tab strip: exam questions, the
 * multimedia video page, standardized courseware, AI exercises and the AI study atlas. Each method
 * looks for an existing tab in tabList, by whiteboard page id for exams and by fixed page name for
 * the others, and only creates and appends a TabPage when none matches. It then selects that tab,
 * marks the first tab with IsRightAngle and calls SetTabWith, and most paths also call SetCover.
 * Server updates are sent through HttpRequest, some of them inside Task.Run, and UI changes that
 * follow asynchronous callbacks or timers go through DispatcherManager.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CaltaTo.Utils;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 白板列表
    /// </summary>
    public partial class WhiteBoardListViewModel : Screen
    {
        /// <summary>
        /// Both fields are static, so every instance of this view model shares them.
        /// </summary>
        private static WhiteBoardListViewModel _whiteBoardListViewModel = null;
        private static object _Lock = new Object();

        /// <summary>
        /// 添加题目
        /// </summary>
        public void AddExamItem(ClassQuestion examination, ExamPackage package)
        {
            // The displayed tab and whiteboard name is built from the package's paper name.
            var examName = examination.GenerateTopicName(package.PaperName);
            LogHelper.Info($"题目名称 {examName}");
            string pageId = string.Empty, resourceId = string.Empty;
            LogHelper.Info($"发题状态 {examination.PublishStatus}");
            // The publish status decides which whiteboard page the question is shown on; Paused
            // and Stopped leave pageId empty, so the tab lookup below then matches by an empty
            // PageId.
            switch (examination.PublishStatus)
            {
                case ExamPublishStatus.UnPublish: //未发题
                    // An unpublished question gets a new exam whiteboard. Its server relation uses
                    // resourceId "PaperId_TopicId", so paper 12 with topic 5 gives "12_5".
                    pageId = WhiteboardManager.AddExamWhiteboard(examination, package);
                    LogHelper.Info($"添加课件成功 {pageId}");
                    //把白板和题目的关系传给服务器
                    List<CoursewarePageRelation> liCoursewarePageRelations = new List<CoursewarePageRelation>
                    {
                        new CoursewarePageRelation
                        {
                            whiteBoardId = pageId,
                            resourceId = $"{examination.PaperId}_{examination.TopicId}"
                        }
                    };

                    // The task is not awaited, so the tab is shown before the server has recorded
                    // the relation.
                    Task.Run(() =>
                    {
                        HttpRequest.saveWhiteBoardRelationList(liCoursewarePageRelations, ResourceType.Topic);
                    });

                    break;

                // End, Subject and Published reuse the page already held in the published list. It
                // is unhidden, and the change is sent to the server on the calling thread.
                case ExamPublishStatus.End:
                case ExamPublishStatus.Subject:
                case ExamPublishStatus.Published: //已发题
                                                  //找到发布列表白板
                    var whiteboard = Const.ExaminationPublishedList
                        .FindExamPage(examination)
                        .Whiteboard;
                    pageId = whiteboard.PageId;
                    whiteboard.Hidden = false;
                    HttpRequest.modifyWhiteBoard(whiteboard); break;
                case ExamPublishStatus.Paused:  //发题暂停(切页)
                case ExamPublishStatus.Stopped: //发题停止
                    break;
            }
            //找到并显示
            examination.PageId = pageId;
            var tabinfo = new TabPage();
            // Deduplicates by page id. A new tab is appended and selected by index, which is Count
            // - 1 after the Add. An existing tab is selected by item.
            if (tabList.Where(w => w.Whiteboard.PageId == pageId).Count() == 0)
            {
                tabinfo = new TabPage
                {
                    PageName = examName,
                    CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now),
                    Whiteboard =
                        new Whiteboard(pageId, examination.WhiteboardType)
                        {
                            Name = examName
                        }
                    ,
                    BaseInfo = examination
                };
                tabList.Add(tabinfo);
                selectedIndex = tabList.Count - 1;
            }
            else
            {
                tabinfo = tabList.Where(w => w.Whiteboard.PageId == pageId)
                    .FirstOrDefault();
                selectedItem = tabinfo;
            }
            // For a reused tab, BaseInfo is the question stored when that tab was first created,
            // not the examination passed in this call.
            ExamInfoDialogViewModel.GetInstance().UpdateExamStatics(tabinfo.BaseInfo.ToClassQuestion());
            // tabList cannot be empty here, because a tab was either added or found.
            tabList[0].IsRightAngle = true;
            SetTabWith();
            ExamViewModel.GetInstance().ActiveExamTab(tabinfo);
        }

        public void ActiveVideoPage()
        {
            var tabinfo = new TabPage();
            // Only one video tab exists, identified by its page name. It uses the fixed PageId
            // "Video" rather than a whiteboard created by WhiteboardManager.
            if (tabList.Where(w => w.PageName == "多媒体视频").Count() == 0)
            {
                tabinfo = new TabPage
                {
                    PageName = "多媒体视频",
                    CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now),
                    Whiteboard =
                        new Whiteboard()
                        {
                            PageId = "Video",
                            Name = "多媒体视频",
                            Type = WhiteboardType.Video
                        }
                };
                tabList.Add(tabinfo);
            }
            else
            {
                tabinfo = tabList.Where(w => w.PageName == "多媒体视频")
                    .FirstOrDefault();
            }
            selectedItem = tabinfo;

            tabList[0].IsRightAngle = true;
            SetTabWith();
            SetCover();
            // After the TimerHelper delay, the focus change is queued back onto the dispatcher,
            // where the main window is activated and the player button focused.
            TimerHelper.SetTimeOut(2, () =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    MainView.GetInstance().Activate();
                    MediaPlayerView.GetInstance().btnPlayer.Focus();
                }, DispatcherPriority.Normal);
            });
        }

        public void ActiveStandardCourseware()
        {
            var tabinfo = new TabPage();

            // IsCodeAutoChangeIndex is raised only when a new tab is added, so the add and the
            // selection that follow count as code-driven. A timer clears the flag after the same
            // delay of 2.
            if (!tabList.Any(w => w.PageName == "标准化课件"))
            {
                IsCodeAutoChangeIndex = true;
                tabinfo = new TabPage
                {
                    PageName = "标准化课件",
                    CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now),
                    Whiteboard =
                        new Whiteboard()
                        {
                            PageId = "StandardCourseware",
                            Name = "标准化课件",
                            Type = WhiteboardType.StandardCourseware
                        },

                };
                tabList.Add(tabinfo);
                TimerHelper.SetTimeOut(2, () => IsCodeAutoChangeIndex = false);
            }
            else
            {
                tabinfo = tabList.FirstOrDefault(w => w.PageName == "标准化课件");
            }
            selectedItem = tabinfo;

            // The courseware panel's page count and current index are refreshed after the tab is
            // selected.
            StandardCoursewareInfoViewModel.GetInstance().UpdateTotalPageCount();
            StandardCoursewareInfoViewModel.GetInstance().UpdateCurrentIndex();
            tabList[0].IsRightAngle = true;
            SetTabWith();
            SetCover();
        }

        /// <summary>
        /// 添加AI刷题
        /// </summary>
        public void ActiveAiExerciseTab()
        {
            var tabinfo = new TabPage();
            if (!tabList.Any(w => w.PageName == "AI刷题"))
            {
                IsCodeAutoChangeIndex = true;
                tabinfo = new TabPage
                {
                    PageName = "AI刷题",
                    CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now),
                    Whiteboard =
                        new Whiteboard()
                        {
                            PageId = "AiExercise",
                            Name = "AI刷题",
                            Type = WhiteboardType.AiExercise
                        }
                };
                tabList.Add(tabinfo);
                TimerHelper.SetTimeOut(2, () => IsCodeAutoChangeIndex = false);
            }
            else
            {
                tabinfo = tabList.FirstOrDefault(w => w.PageName == "AI刷题");
            }
            selectedItem = tabinfo;

            // Before its counters are refreshed, the AI exercise tab hides the whiteboard area and
            // the video cover.
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            CoverViewModel.GetInstance().VideoCoverDisplay = false;
            StandardCoursewareInfoViewModel.GetInstance().UpdateAiExerciseTotalPageCount();
            StandardCoursewareInfoViewModel.GetInstance().UpdateAiExerciseCurrentIndex();
            tabList[0].IsRightAngle = true;
            SetTabWith();
            SetCover();
        }
        /// <summary>
        /// 恢复ai个性学图谱
        /// </summary>
        public void RecoverAiStudeyAtlas()
        {
            // Only AI study rooms restore the atlas. Boards of type AiStudy in the room's
            // whiteboard list are rebuilt as tabs, and if there are none a new atlas is requested.
            if (RoomInfo.IsAiStudy)
            {
                var list = RoomInfo.WhiteboardList.Where(w => w.Type == WhiteboardType.AiStudy).ToList();
                if (list.Count > 0)
                {
                    var tabinfo = new TabPage();
                    // The rebuild is queued on the dispatcher and the method returns at once, so
                    // the tabs exist only after the queued work runs.
                    DispatcherManager.BeginInvoke(() =>
                    {
                        // The rebuild is skipped when a tab named "图谱课件" already exists.
                        if (!tabList.Any(w => w.PageName == "图谱课件"))
                        {
                            foreach (var item in list)
                            {
                                // The board's TimeStamp is multiplied by 1000 for CreateTime; for
                                // example, 12 becomes 12000.
                                tabinfo = new TabPage
                                {
                                    PageName = item.Name,
                                    CreateTime = item.TimeStamp * 1000,
                                    Whiteboard = item
                                };
                                tabList.Add(tabinfo);
                                // Boards in AllBoards that share this page id take the restored
                                // name, which keeps them consistent with the tab.
                                WhiteboardManager.AllBoards.Where(w => w.PageId == item.PageId).ToList().ForEach(p =>
                                {
                                    p.Name = item.Name;
                                });
                                SetTabWith();
                                // Each iteration selects its tab, so the last restored board ends
                                // up selected and is passed to the AI study panel.
                                selectedItem = tabinfo;
                            }
                        }
                        AiStudyPanelViewModel.GetInstance().ActiveAiStudyAtlasTab(tabinfo);
                    }, DispatcherPriority.Normal);
                    return;
                }
                OpenAiStudyAtlas();
            }
        }
        //打开AI个性学图谱
        public void OpenAiStudyAtlas()
        {
            // An atlas tab that is already open is reactivated instead of requesting a new H5
            // page.
            var info = tabList.FirstOrDefault(w => w.PageName == "图谱课件");
            if (info != null)
            {
                AiStudyPanelViewModel.GetInstance().ActiveAiStudyAtlasTab(info);
                return;
            }
            // The URL is fetched asynchronously. The success callback switches to the dispatcher
            // before touching tabs, and a failure only shows an alert.
            HttpRequest.getAiStudyAiH5Url(h5Url =>
            {
                DispatcherManager.BeginInvoke(() =>
                {
                    string pageId = WhiteboardManager.AddWhiteboard(h5Url);
                    // An empty page id means the whiteboard could not be created. An alert is
                    // shown and no tab is added.
                    if (string.IsNullOrEmpty(pageId))
                    {
                        MainViewModel.GetInstance().ShowAlert("白板初始化失败，请重新进入教室");
                        return;
                    }
                    var wb = new Whiteboard(pageId);
                    wb.Type = WhiteboardType.AiStudy;
                    wb.Name = "图谱课件";
                    var tabinfo = new TabPage()
                    {
                        PageName = "图谱课件",
                        BaseInfo = null,
                        Whiteboard = wb
                    };
                    selectedItem = tabinfo;
                    tabList.Add(tabinfo);
                    tabList[0].IsRightAngle = true;
                    SetTabWith();
                    SetCover();
                    //保存白板
                    WhiteboardManager.AllBoards.Add(wb);
                    AiStudyPanelViewModel.GetInstance().ActiveAiStudyAtlasTab(tabinfo);
                    //同步到其他客户端
                    Task.Run(() =>
                    {
                        // The new board is announced to the server in the background with an empty
                        // fourth argument. Success is only logged, and an error is shown as an
                        // alert.
                        HttpRequest.addWhiteBoard(wb.PageId, wb.Name, wb.Type, "", () =>
                        {
                            LogHelper.Info("AI个性学图谱白板已同步");
                        }, (err) =>
                        {
                            MainViewModel.GetInstance().ShowAlert(err);
                        });
                    });
                }, DispatcherPriority.Normal);
            }, (errMsg) => { MainViewModel.GetInstance().ShowAlert("知识图谱生成失败"); });
        }
    }
}
