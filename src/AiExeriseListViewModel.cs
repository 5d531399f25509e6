/*
 * Keeps the AI exercise list behind the AI exercise tab, drives navigation through it, and
 * refreshes the knowledge-atlas (Kit) entry in the courseware list. The list is filled once from
 * HttpRequest.getWorkTopicList when the single shared instance is built. Each item gets a PageNo
 * in arrival order before it is added on the dispatcher. The navigation methods hand a target or
 * the whole list to AiExerciseManager. In the completion callback they re-mark the selected item
 * in AiExerciseList. RefreshAiAtlas writes the first atlas result returned by the server into a
 * Kit entry of CoursewareListViewModel's list.
 */
using CaltaTo.BLL;
using CaltaTo.DAL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaltaTo.Pages
{
    public class AiExeriseListViewModel : Screen
    {
        private static AiExeriseListViewModel _instance = null;
        private static object _Lock = new object();
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static AiExeriseListViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new AiExeriseListViewModel();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Starts as an empty collection, so LoadAiExerciseList can append to it without any prior
        /// assignment.
        /// </summary>
        private ObservableCollection<AiExercise> _AiExerciseList = new ObservableCollection<AiExercise>();
        public ObservableCollection<AiExercise> AiExerciseList
        {
            get { return _AiExerciseList; }
            set
            {
                // Assigning the same collection again raises no change notification.
                if (Equals(AiExerciseList, value))
                {
                    return;
                }

                _AiExerciseList = value;
                OnPropertyChanged("AiExerciseList");
            }
        }


        public AiExeriseListViewModel()
        {
            // The list fills only when the request's success callback runs, not necessarily before
            // the constructor returns.
            LoadAiExerciseList();
            //预加载信息
            AiExerciseInfoViewModel vm = AiExerciseInfoViewModel.GetInstance();
        }

        #region AtlasTab
        public void RefreshAiAtlas()
        {

            // Ordinary and class rooms have no atlas, so no request is sent for them.
            if(RoomInfo.RoomType == RoomType.ORDINARY || RoomInfo.RoomType == RoomType.CLASS)
            {
                return;
            }

            HttpRequest.getKnowledgeCourseware(new Action<string>(retJson =>
            {
                try
                {
                    var atlasResult = JsonConverter.Deserialize<dynamic>(retJson)["result"]["knowledgeCoursewares"];
                    //空图谱
                    if (atlasResult == null)
                    {
                        return;
                    }
                    //将图谱信息添加到列表中
                    Courseware courseware = CoursewareListViewModel.GetInstance().CoursewareList.FirstOrDefault(w => w.coursewareType == CoursewareFileType.Kit);
                    // An existing Kit entry is reused, so repeated refreshes update one entry
                    // instead of adding duplicates.
                    if (courseware == null)
                    {
                        courseware = new Courseware
                        {
                            coursewareType = CoursewareFileType.Kit,
                            descript = "图谱课件"
                        };
                        // A new atlas entry goes to the top of the courseware list, on the UI
                        // thread that the bound list belongs to.
                        DispatcherManager.Invoke(() => CoursewareListViewModel.GetInstance().CoursewareList.Insert(0, courseware));
                    }
                    // Only the first element of knowledgeCoursewares is used, and both fileId and
                    // id take its resourceId.
                    courseware.fileId = atlasResult[0]["resourceId"];
                    courseware.id = atlasResult[0]["resourceId"];
                    courseware.h5Url = atlasResult[0]["h5Url"];
                    // The whiteboard list is replaced only when whiteBoardId is non-empty;
                    // otherwise the entry keeps whatever list it already had.
                    if (!string.IsNullOrEmpty((string)atlasResult[0]["whiteBoardId"])) {
                        List<string> tmpWhiteBoardIdList = new List<string>();
                        tmpWhiteBoardIdList.Add((string)atlasResult[0]["whiteBoardId"]);
                        courseware.whiteboardList = tmpWhiteBoardIdList;
                    }
                }
                catch (Exception e)
                {
                    // Any failure while reading the response is reported to the user and logged
                    // here, so no exception escapes the callback.
                    MainViewModel.GetInstance().ShowAlert("知识图谱解析失败，请重试");
                    LogHelper.Error("解析知识图谱失败：" + e.ToString());
                }
            }), new Action<string>(errMsg =>
            {
                // The server's error text is not shown; the user sees only a generic retry
                // message.
                MainViewModel.GetInstance().ShowAlert("知识图谱获取失败，请重试");
            }));

        }
        #endregion

        #region AIExeriseTab
        public void LoadAiExerciseList()
        {
            HttpRequest.getWorkTopicList(new Action<List<AiExercise>>(exerciseList =>
            {
                // Additions are posted to the dispatcher because the collection is bound to the
                // UI.
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    // Numbering restarts at 1 on each call, so three returned exercises get PageNo
                    // 1, 2 and 3 and are appended after any existing items.
                    int pageNo = 0;
                    foreach (AiExercise exercise in exerciseList)
                    {
                        exercise.PageNo = ++pageNo;
                        AiExerciseList.Add(exercise);
                    }

                }), System.Windows.Threading.DispatcherPriority.Normal);
            }), new Action<String>(errMsg =>
            {
                MainViewModel.GetInstance().ShowAlert("获取AI刷题列表失败：" + errMsg);
            }));
        }

        /// <summary>
        /// Re-shows the manager's current ActivePage and refreshes the page counters without
        /// changing which exercise is active.
        /// </summary>
        public void ActiveAiExerciseTab(TabPage activePage)
        {
            //切换白板区域
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);

            //出题详情显示
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = true;

            //切换白板区域
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);

            //刷新标准课件页码信息
            StandardCoursewareInfoViewModel.GetInstance().UpdateAiExerciseTotalPageCount();
            StandardCoursewareInfoViewModel.GetInstance().UpdateAiExerciseCurrentIndex();

            //设置选中的题目
            AiExerciseManager.SwitchToPage(AiExerciseManager.ActivePage, true, new Action<AiExercise>(page =>
            {
                AiExerciseManager.SetSelected(AiExerciseList);
            }));

        }


        public void PreviewPage(AiExercise aiExercise)
        {
            //切换AI刷题到当前输出的题目
            AiExerciseManager.SwitchToPage(aiExercise, true, new Action<AiExercise>(ret =>
            {
                // The selection is updated only after the switch completes, so the list highlights
                // the newly shown exercise.
                AiExerciseManager.SetSelected(AiExerciseList);
            }));

            //跳转到AI刷题选项下面
            WhiteBoardListViewModel.GetInstance().ActiveAiExerciseTab();
        }

        public void GoToAiExerciseNextPage()
        {
            AiExerciseManager.GoToNext(AiExerciseList, true, new Action<AiExercise>(page =>
            {
                // The current index is refreshed before selection so both reflect the page the
                // manager moved to.
                AiExerciseManager.UpdateCurrentIndex();
                AiExerciseManager.SetSelected(AiExerciseList);
            }));
        }



        public void GoToAiExercisePrevPage()
        {
            AiExerciseManager.GoToPreview(AiExerciseList, true, new Action<AiExercise>(page =>
            {
                AiExerciseManager.UpdateCurrentIndex();
                AiExerciseManager.SetSelected(AiExerciseList);
            }));
        }

        public void SwitchPage(int index)
        {
            // The index is zero-based while PageNo starts at 1, so index 0 selects PageNo 1; if no
            // item matches, null is passed to SwitchToPage.
            AiExerciseManager.SwitchToPage(AiExerciseList.FirstOrDefault(w => w.PageNo == index + 1), true, new Action<AiExercise>(ret =>
            {
                AiExerciseManager.SetSelected(AiExerciseList);
            }));
        }
        #endregion
    }
}
