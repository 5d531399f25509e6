/*
 * Drives the small-class PK activity on the teacher side and the praise board that follows it. A
 * click moves through the PK states: it starts a PK over HTTP, opens the PK web page in a browser
 * window, or shows the praise selection window. WebSocket messages tagged "SmallClassPK" are
 * routed by their action name to the public handlers here, and EndSmallClassPK ends the PK and
 * builds the praise board. The board is a tab of whiteboards, one per page, whose page ids are
 * saved so that RecoverPraiseTab can rebuild the same boards later. Handlers reach the shared view
 * models through their GetInstance singletons, and PraiseTab holds the board tab between calls.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using SocketData = CaltaTo.BLL.SocketData;

namespace CaltaTo.Pages
{
    public class SmallClassPkViewModel : Screen
    {
        #region 单例

        /// <summary>
        /// Shared instance; both GetInstance and the constructor write it, so the most recently
        /// constructed view model is the one socket messages reach.
        /// </summary>
        private static SmallClassPkViewModel _instance = null;
        private static Object _Lock = new Object();
        public static SmallClassPkViewModel GetInstance()
        {
            if (_instance == null)
            {
                lock (_Lock)
                {
                    // The null test sits outside the lock, so two threads that both see null can
                    // each construct an instance; the last one stored wins.
                    _instance = new SmallClassPkViewModel();
                }
            }
            return _instance;
        }
        #endregion

        #region 属性

        /// <summary>
        /// Tab holding the praise board; it is rebuilt by EndSmallClassPK and RecoverPraiseTab, and
        /// replaced by the open tab in ShowCustomCourseware.
        /// </summary>
        private TabPage praiseTab;
        public TabPage PraiseTab
        {
            get { return praiseTab; }
            set
            {
                // Raises PropertyChanged only when the value differs under Object.Equals.
                if (Object.Equals(this.praiseTab, value))
                {
                    return;
                }

                this.praiseTab = value;
                this.OnPropertyChanged("PraiseTab");
            }
        }
        private string _groupCount;
        public string groupCount
        {
            get { return _groupCount; }
            set
            {
                // Ordinal comparison, so values that differ only in case still count as a change.
                if (String.Equals(_groupCount, value, StringComparison.Ordinal))
                {
                    return;
                }
                _groupCount = value;
                this.OnPropertyChanged("groupCount");
            }
        }

        #endregion
        public SmallClassPkViewModel()
        {
            // Setting _instance here makes a container-created instance the one that GetInstance
            // and OnMessage use.
            _instance = this;
            //监听小班PK消息
            if (RoomInfo.SmallClass.IsSmallClassPK == SmPkStatus.KaiQiZhong)
            {
                // Only a PK already in progress (KaiQiZhong) needs its handlers at startup;
                // otherwise they are registered when a PK starts.
                RegistSmallClassPKSocket();
            }
        }

        public void RegistSmallClassPKSocket()
        {
            //注册小班PK
            if (!WebSocketManager.ActionList.Any(w => w.Key == "SmallClassPK"))
            {
                // The Any check keeps registration to one entry, even though both the constructor
                // and the start callback call this method.
                WebSocketManager.ActionList.Add("SmallClassPK", OnMessage);
            }
        }

        /// <summary>
        /// 小班PK直接消息方法
        /// </summary>
        /// <param name="socketData"></param>
        public void OnMessage(SocketData socketData)
        {
            // The action name selects the handler, e.g. action "EndSmallClassPK" calls
            // EndSmallClassPK(socketData); only public instance methods taking exactly one
            // SocketData match.
            string methodName = socketData.action;
            // An action with no matching method leaves method null; the Invoke below then throws
            // inside the try, so the message is only logged as a warning.
            MethodInfo method = typeof(SmallClassPkViewModel).GetMethod(methodName, new[] { typeof(SocketData) });
            object[] parameters = new object[] { socketData };
            try
            {
                // Runs the handler on the shared instance rather than on this; exceptions thrown
                // by the handler arrive wrapped in a TargetInvocationException and are logged too.
                method.Invoke(SmallClassPkViewModel.GetInstance(), parameters);
            }
            catch (Exception ex)
            {
                LogHelper.Warn("未处理的Websocket消息 信息：" + JsonConverter.Serialize(socketData) + "异常信息：" + ex.ToString());
            }
        }
        #region 小班PK
        /// <summary>
        /// Time of the last accepted click; its default, DateTime.MinValue, lets the first click
        /// pass the 3-second check.
        /// </summary>
        private DateTime _lastExecTime;
        private DateTime lastExecTime
        {
            get { return _lastExecTime; }
            set
            {
                if (DateTime.Equals(_lastExecTime, value))
                {
                    return;
                }
                _lastExecTime = value;
                this.OnPropertyChanged("lastExecTime");
            }
        }
        /// <summary>
        /// Static flag set while a start request is pending, so a second start cannot be sent
        /// before the first callback runs.
        /// </summary>
        private static bool blInterval = false;

        /// <summary>
        /// 点击小班PK按钮事件
        /// </summary>
        public void SmallClassPkClicked()
        {
            // Debounce: a click 2.5 s after an accepted one returns here, while one 3 s later is
            // handled.
            if ((DateTime.Now - lastExecTime).TotalSeconds < 3)
            {
                return;
            }

            // Recorded before the state switch, so any accepted click, whatever the state, starts
            // the next 3-second wait.
            lastExecTime = DateTime.Now;

            //发送Action Log
            switch (RoomInfo.SmallClass.IsSmallClassPK)
            {
                case SmPkStatus.WeiKaiQi:
                    //开启
                    if (blInterval) return;
                    blInterval = true;
                    UserActionManager.StartSmallClassPKAction();

                    // The flag is cleared at the top of the callback, so a failed start can be
                    // retried at once.
                    HttpRequest.startSmclassPK((isSucc, retData) =>
                    {
                        blInterval = false;
                        if (!isSucc)
                        {
                            MainViewModel.GetInstance().ShowAlert(retData["errorInfo"]);
                            return;
                        }
                        //监听小班PK
                        RegistSmallClassPKSocket();
                        // The new PK id must be stored before the IM command and any later page
                        // URL, since both read it.
                        RoomInfo.SmallClass.SmallClassPkId = retData["result"]["pkId"];

                        //开启在线互动弹框
                        InteractionViewModel.GetInstance().IsSmallClassPK = SmPkStatus.KaiQiZhong;

                        //发送开启/结束小班PK活动命令
                        IMManager.SendSmallClassPKCmd(true, RoomInfo.SmallClass.SmallClassPkId);
                        MainViewModel.GetInstance().ShowToast("小班PK开始");
                    });

                    break;

                // The PK page gets the teacher role, the PK id and the current Unix time;
                // SetAdress adds the room and session parameters.
                case SmPkStatus.KaiQiZhong:
                    //打开小班PK
                    SetAdress(H5Resources.SmallClassPK + "?role=teacher&classcode=[]&pkid=" + RoomInfo.SmallClass.SmallClassPkId + "&datetime=" + TimeConversion.ToUnixDateTime(DateTime.Now));
                    break;

                // After a PK has ended, a click opens the window for choosing praise instead of
                // starting a new PK.
                case SmPkStatus.JieShu:
                    MainViewModel.GetInstance().windowManager.ShowWindow(SelectSmallClassPraiseViewModel.GetInstance());
                    break;

                default:
                    LogHelper.Error("不支持的小班pk状态");
                    break;
            }
        }

        /// <summary>
        /// Prefixes the resource path with the application root directory and appends the port,
        /// token, room, user and production flag, e.g. "a.html?role=teacher" becomes
        /// "&lt;root&gt;a.html?role=teacher&amp;port=…".
        /// </summary>
        public void SetAdress(string url)
        {
            url = EnvironmentHelper.GetRootDir() + url;
            string parms = "port=" + WebSocketManager.Port +
                "&token=" + RoomInfo.Token +
                "&roomId=" + RoomInfo.RoomNo +
                "&userId=" + RoomInfo.UserId +
                "&isProduction=" + (RoomInfo.IsProduction ? 1 : 0);
            //检查url里有没有这些参数了，如果有，拼接时就不用加问号，直接加&
            if (url.Contains("?"))
            {
                url = url + "&" + parms;
            }
            else
            {
                url = url + "?" + parms;
            }
            // One browser window per name: an open window is re-pointed and shown instead of a
            // second one being created.
            if (BrowserClientManager.IsBrowserWindowExist("daldenix-小班PK"))
            {
                BrowserClientManager.ChangeAdress("daldenix-小班PK", url);
                BrowserClientManager.ShowBrowser("daldenix-小班PK", true);
            }
            else
            {
                // A new window is an 800×600 child of the main window, found by the main view's
                // window handle.
                WhiteBoardView.GetInstance().GetWhiteboardInfo();
                //创建新窗体
                BrowserClientManager.CreateBrowserWindow(new BrowserControlInfo()
                {
                    ParentHandle = new WindowInteropHelper(MainView.GetInstance()).Handle,
                    Height = 600,
                    Width = 800,
                    Name = "daldenix-小班PK",
                    Url = url
                });
            }
        }

        /// <summary>
        /// Socket handler: an isDisplay value other than "1" closes the PK window; "1" leaves it as
        /// it is.
        /// </summary>
        public void HideFrame(SocketData socketData)
        {
            if (socketData.GetParam("isDisplay") != "1")
            {
                //关闭小班PK
                BrowserClientManager.CloseWindow("daldenix-小班PK");
            }
        }

        /// <summary>
        /// 结束小班pk
        /// </summary>
        public void EndSmallClassPK(SocketData socketData)
        {
            //发送开启/结束小班PK活动命令
            IMManager.SendSmallClassPKCmd(false, RoomInfo.SmallClass.SmallClassPkId);

            // The window is closed before the praise list request, so it is gone even if that
            // request fails and only an alert is shown.
            BrowserClientManager.CloseWindow("daldenix-小班PK");
            ////显示小班PK结果
            HttpRequest.getPraiseList(winners =>
            {
                ////请求完设置为已结束,可再次开启
                InteractionViewModel.GetInstance().IsSmallClassPK = SmPkStatus.JieShu;

                // The board is built inside the callback because its page count depends on the
                // returned winners.
                PraiseTab = GeneratePraiseBoard(winners);
                ShowCustomCourseware();
            }, errMsg =>
            {
                MainViewModel.GetInstance().ShowAlert(errMsg);
            });
        }

        /// <summary>
        /// 显示定制课件
        /// </summary>
        public void ShowCustomCourseware()
        {
            // Tab list changes are queued on the dispatcher, so callers on socket or HTTP threads
            // can call this.
            DispatcherManager.BeginInvoke(() =>
            {
                var vm = WhiteBoardListViewModel.GetInstance();
                // If a praise tab is already open it is only selected, and it becomes PraiseTab,
                // so the open tab keeps its earlier pages and GotoPraiseList selects a listed tab.
                TabPage myTabPage = vm.tabList.FirstOrDefault(w => w.PageName == "表扬榜");
                if (myTabPage != null)
                {
                    PraiseTab = myTabPage;
                    vm.selectedItem = myTabPage;
                    return;
                }
                // Adds the tab last, selects it, and has the list recompute tab widths and the
                // cover.
                TabPage customTabPage = PraiseTab;
                vm.tabList.Add(customTabPage);
                // The first tab in the list, not the new one, gets IsRightAngle.
                vm.tabList[0].IsRightAngle = true;
                vm.selectedItem = customTabPage;
                vm.SetTabWith();
                vm.SetCover();
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// 生成表扬榜
        /// </summary>
        public TabPage GeneratePraiseBoard(List<string> praiseList, List<KeyValue> keyValues = null)
        {
            string pageName = "表扬榜";
            // Builds a tab whose BaseInfo is a CustomCourseware with one board per page, and whose
            // Whiteboard is the first page.
            TabPage praiseBoardTab = new TabPage { CreateTime = TimeConversion.ToUnixDateTime(DateTime.Now), PageName = pageName };

            int studentListPageCount = RoomInfo.SmallClass.PraiseStudentListPageCount;//单榜页数
            int pageSize = RoomInfo.SmallClass.PraiseListPageCount;//每页单数
            // Board pages for the winners plus the extra list pages, e.g. 7 winners with pageSize
            // 3 gives ceil(7/3)=3, plus 2 gives 5 pages; a zero pageSize makes the quotient
            // infinite or NaN, and Convert.ToInt32 throws OverflowException.
            int pageNum = Convert.ToInt32(Math.Ceiling(praiseList.Count * 1.0 / pageSize)) + studentListPageCount;//总榜页数

            CustomCourseware customCourseware = new CustomCourseware
            {
                Descript = "表扬榜",
                coursewareType = CoursewareFileType.P0,
                CurrentIndex = 0,
                MaxPage = pageNum,
                ResourceType = ResourceType.表扬榜
            };

            //添加白板
            customCourseware.WhiteboardList = new List<Whiteboard>();
            List<CoursewarePageRelation> relations = new List<CoursewarePageRelation>();
            // Page numbers run from 1, matching the names under which board ids are saved and
            // looked up.
            for (int i = 1; i <= pageNum; i++)
            {
                string coursewarePageId = string.Empty;
                if (keyValues != null && keyValues.Count > 0)
                {
                    // Reuses the board id saved under this page number, so a recovered board keeps
                    // its earlier content; with no match, the id stays empty and a new board is
                    // made below.
                    coursewarePageId = keyValues.FindValue(i.ToString());
                }
                // The first PraiseSmallClassListPageCount pages show the small-class list at page
                // i; later pages show the excellent-student list from 1, e.g. with 2 small-class
                // pages, page 4 shows student page 2.
                if (i <= RoomInfo.SmallClass.PraiseSmallClassListPageCount)
                {
                    Whiteboard board = new Whiteboard(coursewarePageId);

                    //小班pk的图片放在前面，优秀学员放后面
                    board.BackgroundUrl = string.Format(RoomInfo.IsProduction ? H5Resources.SmallClassPraiseListProduction : H5Resources.SmallClassPraiseList,
                        //小班pk图片
                        RoomInfo.SmallClass.SmallClassPkId,
                        i,
                        pageSize,
                        RoomInfo.Token);
                    board.Type = WhiteboardType.PlayQuestionBank;
                    Whiteboard w = board;
                    customCourseware.WhiteboardList.Add(w);
                }
                else
                {
                    Whiteboard board = new Whiteboard(coursewarePageId);
                    board.BackgroundUrl = string.Format(RoomInfo.IsProduction ? H5Resources.ExcellentStudentPraiseListProduction : H5Resources.ExcellentStudentPraiseList,
                        RoomInfo.SmallClass.SmallClassPkId,
                        //优秀学员图片
                        i - RoomInfo.SmallClass.PraiseSmallClassListPageCount,
                        pageSize,
                        RoomInfo.Token,
                        RoomInfo.RoomNo);
                    board.Type = WhiteboardType.PlayQuestionBank;
                    Whiteboard w = board;
                    customCourseware.WhiteboardList.Add(w);
                }
                // A page without a saved board gets one with its image, and the board is saved
                // under its page number for RecoverPraiseTab.
                Whiteboard page = customCourseware.WhiteboardList.Last();
                if (string.IsNullOrEmpty(page.PageId))
                {
                    page.PageId = WhiteboardManager.AddWhiteboard(page.BackgroundUrl);
                    relations.Add(new CoursewarePageRelation { resourceId = RoomInfo.SmallClass.SmallClassPkId, whiteBoardId = page.PageId, whiteboardName = i.ToString() });
                }
            }
            // Only newly created boards are saved, in one request; a fully recovered board sends
            // nothing.
            if (relations.Count > 0)
            {
                HttpRequest.saveWhiteBoardRelationList(relations, ResourceType.表扬榜);
            }
            // The tab always opens on the first page, whatever index the caller switches to
            // afterwards.
            customCourseware.CurrentIndex = 0;
            praiseBoardTab.Whiteboard = new Whiteboard(customCourseware.GetPageId(0));
            praiseBoardTab.Whiteboard.Type = WhiteboardType.PlayQuestionBank;
            praiseBoardTab.BaseInfo = customCourseware;
            return praiseBoardTab;
        }

        /// <summary>
        /// Prepares the whiteboard area for a custom courseware tab: page info shown, animation,
        /// upload and video covers hidden, then the view moves to the tab's current board.
        /// </summary>
        public void ActiveCustomCoursewareTab(TabPage activePage)
        {
            LogHelper.Info("白板操作：自定义白板 名称：" + activePage.PageName);
            WhiteBoardViewModel.GetInstance().CoursewarePageInfoDisplay = true;
            WhiteBoardViewModel.GetInstance().AnimationControlDisplay = false;
            WhiteBoardViewModel.GetInstance().UploadingDisplay = false;
            WhiteBoardView.GetInstance().SwitchWhiteBoardArea(false);
            CoverViewModel.GetInstance().VideoCoverDisplay = false;
            CoverViewModel.GetInstance().StandardCoursewareExamInfoDisplay = false;
            WhiteboardManager.SwitchPage(activePage.Whiteboard.PageId);
            WhiteBoardListViewModel.GetInstance().SetCover();
            // CurrentIndex counts from zero, so the display shows it plus one, e.g. index 0 is
            // shown as page 1 of MaxPage.
            WhiteBoardViewModel.GetInstance().CoursewarePageIndex = activePage.BaseInfo.ToCustomCourseware().CurrentIndex + 1;
            WhiteBoardViewModel.GetInstance().CoursewarePageTotal = activePage.BaseInfo.ToCustomCourseware().MaxPage;
        }

        /// <summary>
        /// 定制课件下一页
        /// </summary>
        /// <returns></returns>
        public bool GotoNextPage(TabPage tabPage = null)
        {
            // Without an argument, the page turns on the tab currently selected in the whiteboard
            // list.
            if (tabPage == null)
            {
                tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            }

            CustomCourseware CustomCourseware = tabPage.BaseInfo.ToCustomCourseware();
            // When NextPage returns false, nothing changes and the caller gets false.
            if (CustomCourseware.NextPage())
            {
                WhiteBoardViewModel.GetInstance().CoursewarePageIndex = CustomCourseware.CurrentIndex + 1;
                tabPage.Whiteboard = CustomCourseware.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId);
                // A zoom saved for this tab under the new page's index is moved to be keyed by the
                // board's page id; Add throws ArgumentException if that id is already a key.
                if (WhiteBoardViewModel.GetInstance().TabPageScaleSizes.ContainsKey(tabPage.PageName))
                {
                    if (WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].ContainsKey((CustomCourseware.CurrentIndex).ToString() ?? ""))
                    {
                        int x;
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].TryGetValue((CustomCourseware.CurrentIndex).ToString() ?? "", out x);
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].Add(tabPage.Whiteboard.PageId, x);
                        WhiteBoardViewModel.GetInstance().TabPageScaleSizes[tabPage.PageName].Remove((CustomCourseware.CurrentIndex).ToString() ?? "");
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
        /// 定制课件上一页
        /// </summary>
        /// <returns></returns>
        public bool GotoPrevPage(TabPage tabPage = null)
        {
            if (tabPage == null)
            {
                tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            }

            CustomCourseware CustomCourseware = tabPage.BaseInfo.ToCustomCourseware();
            // Same flow as GotoNextPage, without moving any saved zoom.
            if (CustomCourseware.PrevPage())
            {
                WhiteBoardViewModel.GetInstance().CoursewarePageIndex = CustomCourseware.CurrentIndex + 1;
                tabPage.Whiteboard = CustomCourseware.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 指定页数
        /// </summary>
        /// <returns></returns>
        public bool SwitchPage(int index, TabPage tabPage = null)
        {
            if (tabPage == null)
            {
                tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            }

            CustomCourseware CustomCourseware = tabPage.BaseInfo.ToCustomCourseware();
            // The index counts from zero, as CurrentIndex does; false means the courseware
            // rejected it and nothing was switched.
            if (CustomCourseware.SwitchPage(index))
            {
                WhiteBoardViewModel.GetInstance().CoursewarePageIndex = CustomCourseware.CurrentIndex + 1;
                tabPage.Whiteboard = CustomCourseware.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 实现课件停留效果或恢复课件
        /// </summary>
        public void RecoverPraiseTab(string praiseType)
        {
            // Rebuilding only makes sense after a PK has ended; in any other state the call does
            // nothing.
            if (RoomInfo.SmallClass.IsSmallClassPK != SmPkStatus.JieShu) return;
            HttpRequest.getPraiseList(winners =>
            {
                // The saved relations map page numbers to board ids; they are fetched after the
                // winners so both feed one GeneratePraiseBoard call.
                HttpRequest.getPraiseWhiteBoardRelations(relationList =>
                {
                    List<KeyValue> keyValues = new List<KeyValue>();
                    foreach (var item in relationList)
                    {
                        keyValues.Add(new KeyValue { Key = item.whiteboardName, Value = item.whiteBoardId });
                    }
                    PraiseTab = GeneratePraiseBoard(winners, keyValues);
                    if (praiseType.Equals("PraiseExcellentStudent"))
                    {
                        // Boards 0 to PraiseSmallClassListPageCount-1 are small-class pages, so
                        // this index is the first excellent-student board, e.g. count 2 selects
                        // the third board.
                        SwitchPage(RoomInfo.SmallClass.PraiseSmallClassListPageCount, PraiseTab);
                    }

                    // ShowCustomCourseware queues its own dispatcher work, so the tab is added on
                    // a later dispatcher pass.
                    DispatcherManager.BeginInvoke(ShowCustomCourseware, System.Windows.Threading.DispatcherPriority.Normal);
                }, errMsg =>
                {
                    MainViewModel.GetInstance().ShowAlert(errMsg);
                });

            }, errMsg =>
            {
                MainViewModel.GetInstance().ShowAlert(errMsg);
            });
        }

        /// <summary>
        /// 显示人员
        /// </summary>
        public void GotoPraiseList(string praiseType)
        {
            //获取表扬榜TabPage
            if (WhiteBoardListViewModel.GetInstance().tabList.Any(w => w.PageName == "表扬榜"))
            {
                // With the tab open, PraiseTab is selected and moved to the requested list;
                // ShowCustomCourseware keeps PraiseTab pointing at the listed tab.
                switch (praiseType)
                {
                    case "PraiseExcellentStudent":
                        WhiteBoardListViewModel.GetInstance().selectedItem = PraiseTab;
                        SwitchPage(RoomInfo.SmallClass.PraiseSmallClassListPageCount, PraiseTab);
                        break;
                    case "PraiseSmallClass":
                        WhiteBoardListViewModel.GetInstance().selectedItem = PraiseTab;
                        SwitchPage(0, PraiseTab);
                        break;
                    default:
                        LogHelper.Error("表扬榜不存在时，跳转失败：" + praiseType);
                        break;
                }
            }
            else
            {
                // Without the tab, the board is rebuilt from saved data; an empty type to
                // RecoverPraiseTab skips the page switch, so the small-class list shows its first
                // page.
                switch (praiseType)
                {
                    case "PraiseExcellentStudent":
                        RecoverPraiseTab(praiseType);
                        break;
                    case "PraiseSmallClass":
                        // This selects whatever PraiseTab holds before the rebuild; the rebuilt
                        // tab is selected later by ShowCustomCourseware.
                        WhiteBoardListViewModel.GetInstance().selectedItem = PraiseTab;
                        RecoverPraiseTab("");
                        break;
                    default:
                        LogHelper.Error("表扬榜不存在时，跳转失败：" + praiseType);
                        break;
                }
            }
        }
        #endregion
    }
}
