using CaltaTo.Model;
using CaltaTo.Utils;
using System;
using System.Collections.Generic;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The pages of the standard courseware and the one shown (ActivePage). A document page
    /// (Type h5Doc) is a board of its courseware's transcoded file, which is added to the
    /// whiteboard the first time one of its pages is shown; a test page is a plain board with the
    /// test's page as background, and its H5 view is set through SetAdress. The view models hook
    /// their handlers into the Action slots.
    /// </summary>
    public static class StandardCoursewareManager
    {
        public static Action<string> ShowExamInfoCover;
        public static Action<StandardCoursewarePage> SetAdress;
        public static Action UpdateTotalPageCount;
        public static Action UpdateCurrentIndex;
        public static Action<bool> UpdateAnimationDisplay;
        public static Action<int> ScrollToIndex;
        /// <summary>Gives the document pages of a loaded file their board ids.</summary>
        public static Action<StandardCoursewarePage> SetCoursewarePageRelation;

        public static StandardCoursewarePage ActivePage { get; set; }

        /// <summary>Pages whose file is being added to the whiteboard; the file-added event finds them by FileId.</summary>
        public static List<StandardCoursewarePage> LoadingFileList { get; } = new List<StandardCoursewarePage>();

        /// <summary>Courseware id to the file its pages are on.</summary>
        private static readonly Dictionary<string, string> files = new Dictionary<string, string>();

        /// <summary>
        /// Makes page the active one and, when showBoard is set, shows it; the callback runs once
        /// it is shown. A page whose file is still being added is shown (and called back) later.
        /// </summary>
        public static void SwitchToPage(StandardCoursewarePage page, bool showBoard, Action<StandardCoursewarePage> onSwitched)
        {
            if (page == null) return;
            ActivePage = page;
            if (showBoard && page.Type == "h5Doc")
            {
                var courseware = ToCoursewareData(page.PageData).Courseware;
                if (string.IsNullOrEmpty(page.FileId) && files.TryGetValue(courseware.id ?? "", out string fileId)) page.FileId = fileId;
                if (string.IsNullOrEmpty(page.FileId))
                {
                    page.FileId = WhiteboardManager.AddTranscodeFile(courseware.h5Url, courseware.descript, courseware.resolution, courseware.maxPage);
                    files[courseware.id ?? ""] = page.FileId;
                    LoadingFileList.Add(page);
                    return;
                }
                if (string.IsNullOrEmpty(page.WhiteBoardId)) SetCoursewarePageRelation?.Invoke(page);
                WhiteboardManager.SwitchFile(page.FileId, page.WhiteBoardId, -1);
                ShowExamInfoCover?.Invoke("false");
                UpdateAnimationDisplay?.Invoke(true);
            }
            else if (showBoard)
            {
                if (string.IsNullOrEmpty(page.WhiteBoardId))
                {
                    page.WhiteBoardId = WhiteboardManager.AddWhiteboard(ToExamPageData(page.PageData).H5Url);
                    page.FileId = "#DEFAULT";
                }
                WhiteboardManager.SwitchPage(page.WhiteBoardId);
                SetAdress?.Invoke(page);
                ShowExamInfoCover?.Invoke("true");
                UpdateAnimationDisplay?.Invoke(false);
            }
            UpdateTotalPageCount?.Invoke();
            UpdateCurrentIndex?.Invoke();
            onSwitched?.Invoke(page);
        }

        /// <summary>Switches to the page after ActivePage; at the last page nothing happens.</summary>
        public static void GoToNext(IList<StandardCoursewarePage> pages, bool showBoard, Action<StandardCoursewarePage> onSwitched)
        {
            SwitchToPage(PageList.Neighbour(pages, ActivePage, 1), showBoard, onSwitched);
        }

        /// <summary>Switches to the page before ActivePage; at the first page nothing happens.</summary>
        public static void GoToPreview(IList<StandardCoursewarePage> pages, bool showBoard, Action<StandardCoursewarePage> onSwitched)
        {
            SwitchToPage(PageList.Neighbour(pages, ActivePage, -1), showBoard, onSwitched);
        }

        /// <summary>Shows ActivePage's thumbnail in the list and scrolls the list to it.</summary>
        public static void SetSelected(IList<StandardCoursewarePage> pages)
        {
            int index = pages.IndexOf(ActivePage);
            if (index < 0) return;
            ActivePage.IsDisplay = true;
            ActivePage.IsImageDisplay = true;
            ActivePage.ImageUrl = ActivePage.ThumbnailUrl;
            ScrollToIndex?.Invoke(index);
        }

        /// <summary>A test page's data {paperId, topicId, index, h5Url}.</summary>
        public static ExamPageData ToExamPageData(string pageData)
        {
            return JsonConverter.Deserialize<ExamPageData>(pageData) ?? new ExamPageData();
        }

        /// <summary>A document page's data {courseware, index} (index counts from 1).</summary>
        public static CoursewarePageData ToCoursewareData(string pageData)
        {
            return JsonConverter.Deserialize<CoursewarePageData>(pageData) ?? new CoursewarePageData();
        }

        public class ExamPageData
        {
            public string PaperId { get; set; }
            public string TopicId { get; set; }
            public int Index { get; set; }
            public string H5Url { get; set; }
        }

        public class CoursewarePageData
        {
            public Courseware Courseware { get; set; } = new Courseware();
            public int Index { get; set; }
        }
    }

    /// <summary>Paging through a list of pages.</summary>
    internal static class PageList
    {
        /// <summary>The page step places away from current in pages, or default when there is none.</summary>
        public static T Neighbour<T>(IList<T> pages, T current, int step) where T : class
        {
            int index = pages.IndexOf(current) + step;
            return current != null && index >= 0 && index < pages.Count ? pages[index] : null;
        }
    }
}
