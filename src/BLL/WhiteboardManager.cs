using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTo.Model;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using WhiteboardSdk;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The program's side of the whiteboard: drives the board controller that
    /// TEuBoardWrapper.CreateBoardController made, and keeps the boards the program knows in
    /// AllBoards. The board's answers to these calls arrive as OnTEB* events in MainViewModel.
    /// </summary>
    public static class WhiteboardManager
    {
        private const string NormalBoardName = "白板";

        private static BoardController Board
        {
            get { return TEuBoardWrapper.Controller; }
        }

        /// <summary>The boards the program knows, with their names and tab types; UpdateBoards syncs it with the SDK.</summary>
        public static List<Whiteboard> AllBoards { get; } = new List<Whiteboard>();

        /// <summary>The known boards that are pages of an added file.</summary>
        public static IEnumerable<Whiteboard> CoursewareBoards
        {
            get { return AllBoards.Where(w => w.FileId != BoardController.DefaultFile); }
        }

        /// <summary>Sets the current board's web-page background.</summary>
        public static readonly Action<string> OnSetBackground = url => Board.SetBackground(url);

        public static void ShowWhiteboard(int hwnd)
        {
            Board.Show(hwnd);
        }

        public static void SetWhiteBoardSize(int width, int height, int left, int top)
        {
            Board.SetWindowRect(width, height, left, top);
        }

        public static void SetToolType(int toolType)
        {
            Board.ToolType = toolType;
        }

        public static void SetDrawEnable(bool enable)
        {
            Board.DrawEnable = enable;
        }

        public static void SetBrushWidth(int width)
        {
            Board.BrushWidth = width;
        }

        public static void SetBrushColor(int colorId)
        {
            Board.BrushColor = colorId;
        }

        public static void SetTextColor(int colorId)
        {
            Board.TextColor = colorId;
        }

        public static void SetTextSize(int size)
        {
            Board.TextSize = size;
        }

        public static void SetScale(int scale)
        {
            Board.Scale = scale;
        }

        /// <summary>Applies a remembered zoom to the board and returns the zoom the board now has.</summary>
        public static int GetScale(int scale)
        {
            Board.Scale = scale;
            return Board.Scale;
        }

        public static void Undo()
        {
            Board.Undo();
        }

        public static void Redo()
        {
            Board.Redo();
        }

        /// <summary>Drops every drawing and the undo/redo history.</summary>
        public static void Reset()
        {
            Board.Reset();
        }

        /// <summary>Clears the current page's drawings: all of them, or only the rectangle-selected ones; with clearBackground also its background.</summary>
        public static void ClearDraws(bool clearBackground = false, bool selectedOnly = false)
        {
            Board.Clear(clearBackground, selectedOnly);
        }

        public static void NextStep()
        {
            Board.NextStep();
        }

        public static void PrevStep()
        {
            Board.PrevStep();
        }

        public static string GetCurrentPage()
        {
            return Board.CurrentBoard;
        }

        public static string GetCurrentFile()
        {
            return Board.CurrentFile;
        }

        /// <summary>The 1-based page number of a board within its file; 0 for an unknown board.</summary>
        public static int GetPageIndex(string boardId)
        {
            return Board.GetBoardIndex(boardId);
        }

        /// <summary>"白板" and the next number after those of the plain boards already named so.</summary>
        public static string GenerateNoramlBoardName()
        {
            int last = 0;
            foreach (var board in AllBoards.Where(w => w.Name != null && w.Name.StartsWith(NormalBoardName)))
            {
                int number;
                if (int.TryParse(board.Name.Substring(NormalBoardName.Length), out number))
                {
                    last = Math.Max(last, number);
                }
            }
            return NormalBoardName + (last + 1);
        }

        /// <summary>Goes to a board; resetStep 1 starts a courseware page from its first animation step.</summary>
        public static void SwitchPage(string pageId, int resetStep = 0)
        {
            Board.GotoBoard(pageId, resetStep);
        }

        public static void SwitchPage(string pageId, DirectionEnum direction)
        {
            SwitchPage(pageId, (int)direction);
        }

        /// <summary>Shows a page of a file; step -1 keeps the page's animation step.</summary>
        public static void SwitchFile(string fileId, string pageId, int step)
        {
            Board.SwitchFile(fileId, pageId, step);
        }

        /// <summary>The files on the board as a JSON list of BoardFileInfo.</summary>
        public static string GetFileInfoList()
        {
            return JsonConverter.Serialize(Board.Files.Select(f => new BoardFileInfo { FileId = f.Id, DownloadUrl = f.DownloadUrl }).ToList());
        }

        public static List<string> GetFileBoardList(string fileId)
        {
            return Board.GetFileBoards(fileId).ToList();
        }

        /// <summary>Adds a transcoded document as a file with one board per page; OnTEBAddTranscodeFile follows.</summary>
        public static string AddTranscodeFile(string h5Url, string name, string resolution, int pages)
        {
            return Board.AddTranscodeFile(h5Url, name, resolution, pages);
        }

        public static void RemoveFile(string fileId)
        {
            if (!Board.DeleteFile(fileId))
            {
                LogHelper.Warn("白板操作：删除文件失败 文件ID:" + fileId);
            }
            AllBoards.RemoveAll(w => w.FileId == fileId);
        }

        /// <summary>
        /// Brings AllBoards in line with the SDK's boards: known boards keep their entries, new
        /// ones get one (file pages as Courseware with their page number, others as NormalWhiteboard),
        /// gone ones leave.
        /// </summary>
        public static void UpdateBoards()
        {
            var known = AllBoards.ToList();
            AllBoards.Clear();
            foreach (var board in Board.Boards)
            {
                var whiteboard = known.FirstOrDefault(w => w.PageId == board.Id);
                if (whiteboard == null)
                {
                    bool isFilePage = board.FileId != BoardController.DefaultFile;
                    whiteboard = new Whiteboard(board.Id)
                    {
                        FileId = board.FileId,
                        TimeStamp = board.Created,
                        Index = isFilePage ? Board.GetBoardIndex(board.Id) : 0,
                        Type = isFilePage ? WhiteboardType.Courseware : WhiteboardType.NormalWhiteboard
                    };
                }
                AllBoards.Add(whiteboard);
            }
        }

        /// <summary>Adds a plain board, with the web page at url as its background if given; returns its id.</summary>
        public static string AddWhiteboard(string url)
        {
            return Board.AddBoard(url);
        }

        /// <summary>
        /// Adds the board of a published question, its generated page (or else its image) as
        /// background, and registers it.
        /// </summary>
        public static string AddExamWhiteboard(ClassQuestion examination, ExamPackage package)
        {
            string pageId = Board.AddBoard(examination.H5imgstr ?? examination.ExhibitImg);
            AllBoards.Add(new Whiteboard(pageId, examination.WhiteboardType)
            {
                FileId = BoardController.DefaultFile,
                TimeStamp = Board.GetBoard(pageId).Created,
                Name = examination.GenerateTopicName(package.PaperName)
            });
            return pageId;
        }

        /// <summary>Goes to switchToId, then deletes deleteId; ok on success, err with the reason otherwise.</summary>
        public static void DeleteWhiteboard(string switchToId, string deleteId, Action ok, Action<string> err)
        {
            if (Board.GetBoard(deleteId) == null)
            {
                err("白板不存在：" + deleteId);
                return;
            }
            if (!Board.GotoBoard(switchToId, 0))
            {
                err("切换白板失败：" + switchToId);
                return;
            }
            if (!Board.DeleteBoard(deleteId))
            {
                err("默认白板不能删除");
                return;
            }
            AllBoards.RemoveAll(w => w.PageId == deleteId);
            ok();
        }
    }
}
