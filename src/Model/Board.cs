using System;
using System.Collections.Generic;
using System.Linq;
using Stylet;

namespace CaltaTo.Model
{
    /// <summary>A page of the interactive whiteboard.</summary>
    public class Whiteboard
    {
        /// <summary>
        /// A page by id; a page the program already knows (WhiteboardManager.AllBoards) lends its
        /// file, page number, time and, unless a type is given, its tab type.
        /// </summary>
        public Whiteboard(string pageId = null, WhiteboardType? type = null)
        {
            PageId = pageId;
            Whiteboard known = pageId == null ? null : CaltaTo.BLL.WhiteboardManager.AllBoards.FirstOrDefault(w => w.PageId == pageId);
            if (known != null)
            {
                FileId = known.FileId;
                Index = known.Index;
                TimeStamp = known.TimeStamp;
            }
            Type = type ?? known?.Type ?? WhiteboardType.Whiteboard;
        }

        public string PageId { get; set; }
        public string Name { get; set; }
        public WhiteboardType Type { get; set; }
        /// <summary>File of the whiteboard SDK the page belongs to.</summary>
        public string FileId { get; set; }
        /// <summary>Id of the courseware the page was opened from.</summary>
        public string CoursewareId { get; set; }
        /// <summary>True when the page was closed on the board list.</summary>
        public bool Hidden { get; set; }
        /// <summary>Creation time in unix seconds.</summary>
        public long TimeStamp { get; set; }
        public int Index { get; set; }
        /// <summary>Page shown as the board's background.</summary>
        public string BackgroundUrl { get; set; }

        /// <summary>The page id; a page without one gets a new unique id first.</summary>
        public string GeneratePageId()
        {
            if (string.IsNullOrEmpty(PageId))
            {
                PageId = Guid.NewGuid().ToString("N");
            }
            return PageId;
        }
    }

    /// <summary>A tab of the board list.</summary>
    public class TabPage : PropertyChangedBase
    {
        private string pageName;
        public string PageName
        {
            get { return pageName; }
            set { if (pageName != value) { pageName = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>Creation time in unix milliseconds; an uploading file is known by it.</summary>
        public long CreateTime { get; set; }

        private Whiteboard whiteboard;
        public Whiteboard Whiteboard
        {
            get { return whiteboard; }
            set { whiteboard = value; NotifyOfPropertyChange(); }
        }

        public BaseInfo BaseInfo { get; set; }

        private bool isRightAngle;
        public bool IsRightAngle
        {
            get { return isRightAngle; }
            set { if (isRightAngle != value) { isRightAngle = value; NotifyOfPropertyChange(); } }
        }

        private bool isSeparatorDisplay = true;
        public bool IsSeparatorDisplay
        {
            get { return isSeparatorDisplay; }
            set { if (isSeparatorDisplay != value) { isSeparatorDisplay = value; NotifyOfPropertyChange(); } }
        }

        private bool isEnable = true;
        public bool IsEnable
        {
            get { return isEnable; }
            set { if (isEnable != value) { isEnable = value; NotifyOfPropertyChange(); } }
        }

        private double width;
        public double Width
        {
            get { return width; }
            set { if (width != value) { width = value; NotifyOfPropertyChange(); } }
        }

        private CoursewareUploadStatus uploadStatus = CoursewareUploadStatus.UploadReady;
        /// <summary>Upload state of a file tab; a tab not uploaded in this class is ready (closing it hides, not deletes, its courseware).</summary>
        public CoursewareUploadStatus UploadStatus
        {
            get { return uploadStatus; }
            set { if (uploadStatus != value) { uploadStatus = value; NotifyOfPropertyChange(); } }
        }

        private int uploadProgress;
        /// <summary>Upload progress in percent.</summary>
        public int UploadProgress
        {
            get { return uploadProgress; }
            set { if (uploadProgress != value) { uploadProgress = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>The text the board shows for the tab's upload state.</summary>
        public string UpdateUploadText()
        {
            switch (UploadStatus)
            {
                case CoursewareUploadStatus.WaitUpload:
                    return "等待上传";
                case CoursewareUploadStatus.Uploading:
                    return "上传中 " + UploadProgress + "%";
                case CoursewareUploadStatus.Transfering:
                    return "转码中";
                case CoursewareUploadStatus.Loading:
                    return "加载中";
                case CoursewareUploadStatus.UploadFailed:
                case CoursewareUploadStatus.Faild:
                    return "上传失败";
                case CoursewareUploadStatus.ConvertFailed:
                    return "转码失败";
                case CoursewareUploadStatus.PreviewCreateFailed:
                    return "预览生成失败";
                case CoursewareUploadStatus.UnsupportedFileType:
                    return "不支持的文件类型";
                case CoursewareUploadStatus.ContainBlock:
                    return "文件包含不支持的内容";
                default:
                    return "";
            }
        }
    }

    /// <summary>A courseware of the room, as the server and the local cache hold it.</summary>
    public class Courseware : BaseInfo
    {
        public Courseware()
        {
            InfoType = WhiteboardType.Courseware;
        }

        public string id { get; set; }
        /// <summary>File of the whiteboard SDK once the courseware is loaded.</summary>
        public string fileId { get; set; }
        public string descript { get; set; }
        public string h5Url { get; set; }
        public string url { get; set; }
        public string previewUrl { get; set; }
        /// <summary>JSON with more data, e.g. the resolution.</summary>
        public string extraData { get; set; }
        public string resolution { get; set; }
        public int maxPage { get; set; }
        public int currentIndex { get; set; }
        /// <summary>Kind from the server: 1 standard, 2 knowledge atlas, 3 stu, 4 aty, 5 e_document; 0 an uploaded file.</summary>
        public int type { get; set; }
        public int roomID { get; set; }
        public long createTime { get; set; }
        public CoursewareFileType coursewareType { get; set; }
        /// <summary>Board pages of the loaded file.</summary>
        public List<string> whiteboardList { get; set; } = new List<string>();
        public bool isLoaded { get; set; }
        public bool isActive { get; set; }
        public bool isDisplay { get; set; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { if (isSelected != value) { isSelected = value; NotifyOfPropertyChange(); } }
        }

        /// <summary>
        /// Sets coursewareType from the server's type; an uploaded file (type 0) is typed by the
        /// extension of its url: images, web pages, and documents (shown as PDF pages).
        /// </summary>
        public void SetCoursewareFileType()
        {
            switch (type)
            {
                case 1:
                    coursewareType = CoursewareFileType.standard;
                    return;
                case 2:
                    coursewareType = CoursewareFileType.Kit;
                    return;
                case 3:
                    coursewareType = CoursewareFileType.stu;
                    return;
                case 4:
                    coursewareType = CoursewareFileType.aty;
                    return;
                case 5:
                    coursewareType = CoursewareFileType.e_document;
                    return;
            }
            string path = url ?? "";
            int query = path.IndexOf('?');
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            switch (extension)
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".gif":
                    coursewareType = CoursewareFileType.Img;
                    break;
                case ".htm":
                case ".html":
                    coursewareType = CoursewareFileType.HTML;
                    break;
                default:
                    coursewareType = CoursewareFileType.PDF;
                    break;
            }
        }

        /// <summary>Board page of the given page index, or null past the loaded pages.</summary>
        public string GetPageId(int index)
        {
            if (whiteboardList == null || index < 0 || index >= whiteboardList.Count)
            {
                return null;
            }
            return whiteboardList[index];
        }
    }

    /// <summary>A courseware built by the client from its own boards (e.g. the praise board).</summary>
    public class CustomCourseware : BaseInfo
    {
        public string Descript { get; set; }
        public CoursewareFileType coursewareType { get; set; }
        public ResourceType ResourceType { get; set; }
        public int CurrentIndex { get; set; }
        public int MaxPage { get; set; }
        public List<Whiteboard> WhiteboardList { get; set; } = new List<Whiteboard>();

        public Whiteboard CurrentWhiteBoard
        {
            get { return CurrentIndex >= 0 && CurrentIndex < WhiteboardList.Count ? WhiteboardList[CurrentIndex] : null; }
        }

        public string GetPageId(int index)
        {
            return index >= 0 && index < WhiteboardList.Count ? WhiteboardList[index].PageId : null;
        }

        /// <summary>Goes to the next page; false on the last one.</summary>
        public bool NextPage()
        {
            return SwitchPage(CurrentIndex + 1);
        }

        /// <summary>Goes to the previous page; false on the first one.</summary>
        public bool PrevPage()
        {
            return SwitchPage(CurrentIndex - 1);
        }

        /// <summary>Goes to the page; false when it doesn't exist or is the current one.</summary>
        public bool SwitchPage(int index)
        {
            if (index < 0 || index >= MaxPage || index >= WhiteboardList.Count || index == CurrentIndex)
            {
                return false;
            }
            CurrentIndex = index;
            return true;
        }
    }

    /// <summary>A page of a standard courseware.</summary>
    public class StandardCoursewarePage : PropertyChangedBase
    {
        public string PageId { get; set; }
        public int PageNo { get; set; }
        /// <summary>JSON of the page's content (a question or a courseware page).</summary>
        public string PageData { get; set; }
        public string FileId { get; set; }
        public string WhiteBoardId { get; set; }
        public string Title { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>Publish time in unix milliseconds.</summary>
        public long PublishTime { get; set; }
        /// <summary>Answer time in seconds.</summary>
        public int LimitTime { get; set; }

        private bool isDisplay;
        public bool IsDisplay
        {
            get { return isDisplay; }
            set { if (isDisplay != value) { isDisplay = value; NotifyOfPropertyChange(); } }
        }

        private bool isImageDisplay;
        public bool IsImageDisplay
        {
            get { return isImageDisplay; }
            set { if (isImageDisplay != value) { isImageDisplay = value; NotifyOfPropertyChange(); } }
        }

        private string imageUrl;
        public string ImageUrl
        {
            get { return imageUrl; }
            set { if (imageUrl != value) { imageUrl = value; NotifyOfPropertyChange(); } }
        }

        public string ThumbnailUrl { get; set; }
        public PageAnimation AnimationData { get; set; } = new PageAnimation();
        /// <summary>h5Doc, entry_test, class_in_test or last_test.</summary>
        public string Type { get; set; }
        /// <summary>"1" while published, "2" once ended.</summary>
        public string PublishStatus { get; set; }
    }

    /// <summary>Animation steps of a courseware page.</summary>
    public class PageAnimation
    {
        public int CurrentIndex { get; set; }
        public int TotalIndex { get; set; }
    }

    /// <summary>A page of the AI exercise list.</summary>
    public class AiExercise : PropertyChangedBase
    {
        public int PageNo { get; set; }
        public string PaperId { get; set; }

        private AiExerisePublishStatus publishStatus;
        public AiExerisePublishStatus PublishStatus
        {
            get { return publishStatus; }
            set { if (publishStatus != value) { publishStatus = value; NotifyOfPropertyChange(); } }
        }

        public string SerialNumber { get; set; }
        /// <summary>Publish time in unix milliseconds.</summary>
        public long PublishTime { get; set; }
        /// <summary>Answer time in seconds.</summary>
        public int LimitTime { get; set; }
    }

    /// <summary>A file of the whiteboard SDK.</summary>
    public class BoardFileInfo
    {
        public string DownloadUrl { get; set; }
        public string FileId { get; set; }
    }

    /// <summary>The boards of the room the server restores after a re-entry.</summary>
    public class RecoverData
    {
        public RecoverResult result { get; set; } = new RecoverResult();
    }

    public class RecoverResult
    {
        public List<CoursewareData> coursewares { get; set; } = new List<CoursewareData>();
        public List<TopicData> topics { get; set; } = new List<TopicData>();
    }

    /// <summary>The page a courseware was left on.</summary>
    public class CoursewareData
    {
        public string whiteBoardId { get; set; }
        public int currentIndex { get; set; }
    }

    /// <summary>The board a question was shown on.</summary>
    public class TopicData
    {
        public string paperId { get; set; }
        public string topicId { get; set; }
        public string whiteBoardId { get; set; }
    }
}
