/*
 * Handles exam and questionnaire commands that arrive as socket data. Re-publishing a question
 * finds its courseware tab in the multi-exam history, opens that tab if it is not already open,
 * and jumps to the question's page. Showing answers and moving to the next or previous question
 * use the courseware of the selected whiteboard tab. They keep the whiteboard page index and the
 * active whiteboard in step with the courseware's current index. A script callback named in the
 * socket parameters runs in the browser client only if it matches an identifier pattern.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using Stylet;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel : Screen
    {
        private static ExamViewModel _instance = null;
        private static object _Lock = new object();

        /// <summary>
        /// 重新发布答题器
        /// </summary>
        public void RePublishMultiExam(ClassQuestion classQuestion)
        {
            UserActionManager.ExamRepublish(RoomInfo.UserId, Argument.Args["courseId"], Argument.Args["lessonId"]);

            Examination examination = classQuestion.ToExamination();
            // Picks the history tab whose courseware holds a question with the same TopicId and
            // PaperId as the re-published one.
            TabPage tabPage = RoomInfo.MultiExamHistory.FirstOrDefault(w => w.BaseInfo.ToExamCourseware().ExamList.Any(p => ((ClassQuestion)p).TopicId == ((ClassQuestion)examination).TopicId && ((ClassQuestion)p).PaperId == ((ClassQuestion)examination).PaperId));

            // The courseware tab is reopened only when no open tab shares its PageName, so
            // re-publishing does not add a duplicate tab.
            if (!WhiteBoardListViewModel.GetInstance().tabList.Any(w => w.PageName == tabPage.PageName))
            {
                ShowMultiExamCourseware(tabPage);
            }
            WhiteBoardListViewModel.GetInstance().selectedItem = tabPage;

            // GetIndex gives the question's position inside the courseware, and SwitchPage shows
            // that page in the selected tab.
            SwitchPage(tabPage.BaseInfo.ToExamCourseware().GetIndex(examination), tabPage);
        }

        public void ShowQuestionnaireAnswer(SocketData socketData)
        {
            var examCourseware = WhiteBoardListViewModel.GetInstance().selectedItem.BaseInfo.ToExamCourseware();
            Examination examination = examCourseware.ExamList[examCourseware.CurrentIndex];
            int maxPage = examCourseware.MaxPage;
            // qIndex is 1-based for display. For example, CurrentIndex 0 with MaxPage 5 gives
            // qIndex "1" and qTotal "5".
            string jsonData = JsonConverter.Serialize(
                new
                {
                    name = examCourseware.Descript,
                    qIndex = (examCourseware.CurrentIndex + 1).ToString(),
                    qTotal = maxPage.ToString(),
                    paperId = ((ClassQuestion)examination).PaperId,
                    topicId = ((ClassQuestion)examination).TopicId,
                }
            );
            string action = socketData.GetParam("action");
            // If the callback name fails the identifier check, nothing is sent to the browser.
            if (!IsScriptFunctionName(action))
            {
                return;
            }
            // The JSON sits inside a single-quoted script string, so it is escaped first.
            BrowserClientManager.ExecuteScript("daldenix-测试", string.Format("{0}('{1}')", action, EscapeScriptStringContent(jsonData)));
        }

        /// <summary>
        /// Accepts identifiers joined by dots, such as "app.show_1". Any parentheses, quotes or
        /// spaces make the name fail, so "f(1)" is rejected.
        /// </summary>
        private static readonly Regex ScriptFunctionNamePattern = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$", RegexOptions.CultureInvariant);

        private static bool IsScriptFunctionName(string name)
        {
            return !string.IsNullOrEmpty(name) && ScriptFunctionNamePattern.IsMatch(name);
        }

        private static string EscapeScriptStringContent(string value)
        {
            // Backslashes are doubled first so the backslashes added by later replacements are not
            // doubled again. U+2028 and U+2029 are escaped because script parsers can treat them
            // as line breaks inside a string literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n")
                .Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }

        public void NextQuestionnaireAnswer(SocketData socketData)
        {
            TabPage tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            ExamCourseware examCourseware = tabPage.BaseInfo.ToExamCourseware();
            // NextPage reports whether the index moved. At the last question nothing is refreshed.
            if (examCourseware.NextPage())
            {
                CommonExamControlViewModel.GetInstance().ShowAnswer();
                // The whiteboard page index is 1-based, one more than the courseware's
                // CurrentIndex.
                WhiteBoardViewModel.GetInstance(null).CoursewarePageIndex = examCourseware.CurrentIndex + 1;
                tabPage.Whiteboard = examCourseware.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId, 1);
            }
        }

        public void PreviousQuestionnaireAnswer(SocketData socketData)
        {
            TabPage tabPage = WhiteBoardListViewModel.GetInstance().selectedItem;
            ExamCourseware examCourseware = tabPage.BaseInfo.ToExamCourseware();
            // Mirrors the next-question path. When PrevPage reports no move, the view stays as it
            // is.
            if (examCourseware.PrevPage())
            {
                CommonExamControlViewModel.GetInstance().ShowAnswer();
                WhiteBoardViewModel.GetInstance(null).CoursewarePageIndex = examCourseware.CurrentIndex + 1;
                tabPage.Whiteboard = examCourseware.CurrentWhiteBoard;
                WhiteboardManager.SwitchPage(tabPage.Whiteboard.PageId, 1);
            }
        }

        public void Alert(SocketData socketData)
        {
            MainViewModel.GetInstance().ShowConfirm(socketData.GetParam("text"),
            () =>
            {
                string action = socketData.GetParam("action");
                if (IsScriptFunctionName(action))
                {
                    // The callback is called with no arguments, and only after the user confirms.
                    BrowserClientManager.ExecuteScript("daldenix-测试", string.Format("{0}()", action));//执行js方法
                }
                // Confirming an alert whose text contains the end-answering phrase marks the exam
                // as ended by hand. The cancel callback does nothing.
                if (socketData.GetParam("text").Contains("结束作答"))
                {
                    IsManulEnd = true;
                }
            },
            () =>
            {

            },
            subText: socketData.GetParam("subText"), Width: 300);
        }
    }
}
